/*
 * Pairs a song and album with an optional section label; a non-null Section makes the item a
 * header row, and IsVisible starts true.
 */
namespace Conductor
{
    class SongWithSection
    {
        public string Section { get; set; }

        public Talvora.Core.ISongFromDB Song { get; set; }

        public Talvora.Core.IAlbumFromDB Album { get; set; }

        public bool IsHeader => Section != null;

        public override string ToString()
        {
            return "Section : " + Section + ", Song : " + Song?.Title;
        }
        public bool IsVisible { get; set; } = true;
    }
}
