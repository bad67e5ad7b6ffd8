using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Contents.Streaming;
using Talvora.Core.Data.Services;

namespace Talvora.Core.Utility
{
    public static partial class ArtistUtility
    {
        private static readonly Regex BioLink = new Regex(@"\[(artist|album)=([^\]]+)\](.*?)\[/\1\]");

        /// <summary>
        /// The artist page's tabs: its albums (always), its tracks and similar artists (null when
        /// the service has none), each with a first page loading.
        /// </summary>
        public static (Task<IStreamingObjectCollection<IStreamingAlbum>>, Task<IStreamingObjectCollection<IStreamingTrack>>, Task<IStreamingObjectCollection<IStreamingArtist>>) GetTasks(IStreamingArtist artist)
        {
            var a = (StreamingArtist)artist;
            var albums = a.Service.LoadListAsync<IStreamingAlbum>("artist-albums", a.Id);
            var tracks = a.TrackCount > 0 ? LoadTracksAsync(a) : null;
            var similar = a.SimilarCount > 0 ? a.Service.LoadListAsync<IStreamingArtist>("similar-artists", a.Id) : null;
            return (albums, tracks, similar);
        }

        private static async Task<IStreamingObjectCollection<IStreamingTrack>> LoadTracksAsync(StreamingArtist artist)
        {
            var tracks = new TracksForArtist(artist.Service, StreamingService.List("artist-tracks", artist.Id), artist.ArtistName);
            await tracks.LoadNextAsync().ConfigureAwait(false);
            return tracks;
        }

        /// <summary>
        /// The artist's biography as HTML, empty when the service has none. The service marks
        /// other artists and albums as [artist=ID]Name[/artist]; they become artist://ID and
        /// album://ID links.
        /// </summary>
        public static async Task<string> LoadBio(IStreamingArtist artist)
        {
            var a = (StreamingArtist)artist;
            var bio = (string)await a.Service.RequestAsync("streaming.bio", new JObject { ["id"] = a.Id }).ConfigureAwait(false);
            if (string.IsNullOrEmpty(bio))
                return string.Empty;
            var html = BioLink.Replace(WebUtility.HtmlEncode(bio), m => $"<a href=\"{m.Groups[1].Value}://{m.Groups[2].Value}\">{m.Groups[3].Value}</a>");
            return html.Replace("\n", "<br>");
        }
    }
}
