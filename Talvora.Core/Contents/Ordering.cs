using System.Collections.Generic;

namespace Talvora.Core.Contents
{
    /// <summary>A list that can be put in another order.</summary>
    public interface ISortable
    {
        IEnumerable<Ordering> SupportedOrderings { get; }
        Ordering CurrentOrder { get; }
        /// <summary>Sorts the list in place.</summary>
        void OrderBy(Ordering ordering);
    }

    /// <summary>The orders a list can be in; the values are the sort menu's item ids.</summary>
    public enum Ordering
    {
        /// <summary>The list's own order, which can't be changed.</summary>
        Default,
        Title,
        Artist,
        Album,
        Year,
        /// <summary>Newest first.</summary>
        DateAdded,
        /// <summary>Most first.</summary>
        NumberOfSongs,
    }

    public static class OrderingExtensions
    {
        /// <summary>
        /// The sort menu's label of an ordering of a list of this kind; the same for the library
        /// (isLocal) and for a service.
        /// </summary>
        public static string ToString(this Ordering ordering, bool isLocal, EViewType viewType) => ordering switch
        {
            Ordering.Title when viewType != EViewType.Song && viewType != EViewType.Album && viewType != EViewType.Playlist => "Name",
            Ordering.DateAdded => "Date added",
            Ordering.NumberOfSongs => "Number of songs",
            _ => ordering.ToString(),
        };
    }
}
