using System;
using System.Collections.Generic;

namespace Talvora.Core.Contents
{
    /// <summary>
    /// What a list is narrowed to: one value per FilterTypes, set with the indexer or a collection
    /// initializer. An item passes when it passes every criterion.
    /// </summary>
    public class DataFilter : Dictionary<FilterTypes, object>, ICloneable
    {
        public DataFilter()
        {
        }

        private DataFilter(DataFilter other) : base(other)
        {
        }

        /// <summary>Days back from today a song was added in; -1 when not set.</summary>
        public int AddedDateFilter => TryGetValue(FilterTypes.Recent, out var days) ? (int)days : -1;

        /// <summary>0 when not set.</summary>
        public AudioPropertyFilter AudioPropertyFilter => TryGetValue(FilterTypes.AudioProperty, out var value) ? (AudioPropertyFilter)value : 0;

        /// <summary>RatingFilterRange.All when not set.</summary>
        public RatingFilterRange RatingFilter => TryGetValue(FilterTypes.Rating, out var value) ? (RatingFilterRange)value : RatingFilterRange.All;

        /// <summary>A copy: changing it leaves this one as it is.</summary>
        public object Clone() => new DataFilter(this);
    }

    public enum FilterTypes
    {
        /// <summary>Words the item's name or title contains (string).</summary>
        QueryString,
        /// <summary>The folder filter tab (int): 1 is Database.FolderFilters[0], and so on.</summary>
        Folder,
        /// <summary>Songs added in the last N days (int).</summary>
        Recent,
        /// <summary>AudioPropertyFilter.</summary>
        AudioProperty,
        /// <summary>RatingFilterRange.</summary>
        Rating,
    }

    /// <summary>
    /// Formats, rates and bit widths. A song passes when it matches one of the set format and rate
    /// flags (if any is set) and one of the set bit widths (if any is set).
    /// </summary>
    [Flags]
    public enum AudioPropertyFilter
    {
        Dsd64 = 1 << 0,
        Dsd128 = 1 << 1,
        Dsd256 = 1 << 2,
        Dsd512 = 1 << 3,
        /// <summary>Any song that is not DSD.</summary>
        DsdNon = 1 << 4,
        Pcm_44k = 1 << 5,
        Pcm_88k = 1 << 6,
        Pcm_176k = 1 << 7,
        Pcm_352k = 1 << 8,
        Pcm_48k = 1 << 9,
        Pcm_96k = 1 << 10,
        Pcm_192k = 1 << 11,
        Pcm_384k = 1 << 12,
        Mqa_44k = 1 << 13,
        Mqa_88k = 1 << 14,
        Mqa_176k = 1 << 15,
        Mqa_352k = 1 << 16,
        Mqa_48k = 1 << 17,
        Mqa_96k = 1 << 18,
        Mqa_192k = 1 << 19,
        Mqa_384k = 1 << 20,
        Bit16 = 1 << 21,
        Bit24 = 1 << 22,
        All_Pcm = Pcm_44k | Pcm_88k | Pcm_176k | Pcm_352k | Pcm_48k | Pcm_96k | Pcm_192k | Pcm_384k,
        All_Mqa = Mqa_44k | Mqa_88k | Mqa_176k | Mqa_352k | Mqa_48k | Mqa_96k | Mqa_192k | Mqa_384k,
    }

    /// <summary>The rating slider's stops, in its order: 1 to 5 stars, then not rated.</summary>
    public enum RatingFilter
    {
        OneStar,
        TwoStar,
        ThreeStar,
        FourStar,
        FiveStar,
        NotRated,
    }

    /// <summary>The span of the rating slider a song's rating must lie in, both ends included.</summary>
    public class RatingFilterRange : Tuple<RatingFilter, RatingFilter>
    {
        public RatingFilterRange(RatingFilter low, RatingFilter high) : base(low, high)
        {
        }

        /// <summary>The whole slider: no rating filter.</summary>
        public static RatingFilterRange All { get; } = new RatingFilterRange(RatingFilter.OneStar, RatingFilter.NotRated);
    }
}
