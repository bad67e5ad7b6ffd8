using System.Linq;
using System.Threading.Tasks;
using Talvora.Core.Player;
using Xunit;

namespace Conductor.Tests
{
    [Collection(Network.Name)]
    public class PlaylistTests
    {
        private static string[] QueuePaths(IPlayerController controller) =>
            Enumerable.Range(0, controller.Queue.Count).Select(i => controller.Queue[i].ItemPath).ToArray();

        [Fact]
        public async Task TheQueueSavedAsAPlaylistLoadsBackAndIsRemoved()
        {
            using var player = await TestPlayer.ConnectAsync();
            var controller = player.Talvora.Controller;
            var saved = new[] { 4, 5, 6 }.Select(id => player.Device.FindSong(id).Path).ToArray();
            await controller.AddRangeAsync(saved);

            await controller.AddToPlaylistAsync("Evening", QueuePaths(controller));
            await controller.AddToPlaylistAsync("Morning", new[] { player.Device.FindSong(17).Path });
            await controller.ClearAsync();
            await controller.LoadPlaylistNamesAsync();
            Assert.Equal(new[] { "Evening", "Morning" }, controller.PlaylistNames);

            await controller.ReplaceQueueWithPlaylistAsync("Evening");
            Assert.Equal(saved, QueuePaths(controller));
            Assert.Equal(PlayState.Playing, player.Talvora.Status.State);

            await controller.RemovePlaylistAsync("Evening");
            Assert.Equal(new[] { "Morning" }, controller.PlaylistNames);
            await Assert.ThrowsAsync<TalvoraRequestException>(() => controller.ReplaceQueueWithPlaylistAsync("Evening"));
        }

        [Fact]
        public async Task RecentlyPlayedHoldsEachSongOnceTheLatestFirst()
        {
            using var player = await TestPlayer.ConnectAsync();
            var controller = player.Talvora.Controller;
            var paths = new[] { 17, 18, 19 }.Select(id => player.Device.FindSong(id).Path).ToArray();
            await controller.AddRangeAsync(paths, OptionForAddPosition.ReplaceQueue);
            await controller.Next();
            await controller.Next();
            await controller.Play(controller.Queue[0]);

            await controller.LoadRecentPlayedSongsPlaylistAsync();

            Assert.Equal(new[] { paths[0], paths[2], paths[1] }, QueuePaths(controller));
        }
    }
}
