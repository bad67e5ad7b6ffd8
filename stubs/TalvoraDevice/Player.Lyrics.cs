// Stand-in for the player device: its part for lyrics. GET /lyrics/PATH gives the lyrics of the
// library's song at that path (UTF-8 text), as its data gives them; none (404) for a song without.
using System.Linq;
using System.Text;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        [Http("lyrics")]
        private byte[] Lyrics(string path)
        {
            string lyrics;
            lock (Gate)
                lyrics = Songs.FirstOrDefault(s => s.Path == "/" + path.TrimStart('/'))?.Lyrics;
            return lyrics == null ? null : Encoding.UTF8.GetBytes(lyrics);
        }
    }
}
