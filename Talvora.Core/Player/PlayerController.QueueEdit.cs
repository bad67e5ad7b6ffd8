using System.Threading.Tasks;

namespace Talvora.Core.Player
{
    /// <summary>Reordering and removing entries of the queue (the queue screen's drag and swipe).</summary>
    internal sealed partial class PlayerController
    {
        public Task MoveAsync(int fromIndex, int toIndex) =>
            _talvora.RequestAsync("queue.move", new { entry = _entries[fromIndex].Id, to = toIndex });

        public Task RemoveAtAsync(int index) =>
            _talvora.RequestAsync("queue.remove", new { entry = _entries[index].Id });
    }
}
