/*
 * Checks that a queued song gets its lyrics from the player and that a song without lyrics gives
 * null. It waits for the database first, since lyrics are looked up through the song manager.
 */
using System.Threading.Tasks;
using Talvora.Core.Utility;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class LyricsTests
    {
        [Fact]
        public async Task ASongHasTheLyricsThePlayerGivesItAndAnotherNone()
        {
            using var player = await TestPlayer.ConnectAsync();
            // Polls for about five seconds but does not assert afterwards.
            for (var i = 0; i < 250 && !player.Talvora.Database.IsOpen(); i++)
                await Task.Delay(20);
            var queue = player.Talvora.Controller.Queue;
            await player.Talvora.Controller.AddRangeAsync(new[] { player.Device.FindSong(4).Path, player.Device.FindSong(5).Path });

            Assert.Equal("The city turns to blue\nand I am thinking of you", await queue[0].GetLyricsAsync(player.Talvora.SongManager));
            // The second song has no lyrics, and the utility returns null for it.
            Assert.Null(await LyricsUtility.GetLyricsAsync(queue[1], player.Talvora.SongManager));
        }
    }
}
