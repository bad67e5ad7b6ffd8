using Newtonsoft.Json.Linq;
using Talvora.Core.Contents;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Player;

namespace Talvora.Core.Data.DB
{
    /// <summary>A queue entry that is a song of the player's library, as the player describes it.</summary>
    public class PlayingTrackFromDB : IPlayingTrack, IDatabaseItem, IRatableDBItem
    {
        private readonly TalvoraClient _talvora;
        private byte _rating;

        internal PlayingTrackFromDB(TalvoraClient talvora, JObject song)
        {
            _talvora = talvora;
            dbID = (int)song["dbId"];
            ItemPath = (string)song["path"];
            Title = (string)song["title"];
            ArtistName = (string)song["artist"];
            AlbumTitle = (string)song["album"];
            ContainerFormat = (string)song["format"];
            BitWidth = (int)song["bitWidth"];
            Bitrate = (int)song["bitrate"];
            FileSize = (long)song["size"];
            _rating = (byte)song["rating"];
        }

        public int dbID { get; }
        public string ItemPath { get; }
        public ContentType ServiceType => ContentType.Music;
        public string Title { get; }
        /// <summary>Null when the song names no artist.</summary>
        public string ArtistName { get; }
        public string AlbumTitle { get; }
        public string ContainerFormat { get; }
        public int BitWidth { get; }
        public int Bitrate { get; }
        public long FileSize { get; }
        /// <summary>Null: the album manager gives a library song's cover.</summary>
        public object FrontCover => null;

        /// <summary>0 to 5 stars; setting it sends it to the player, which keeps it.</summary>
        public byte Rating
        {
            get => _rating;
            set
            {
                _rating = value;
                _ = _talvora.RequestAsync("library.rate", new { song = dbID, rating = value });
            }
        }
    }
}
