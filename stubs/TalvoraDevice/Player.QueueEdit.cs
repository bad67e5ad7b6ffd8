// Stand-in for the player device: its part for reordering and removing queue entries (the phone's
// drag and swipe on the queue). The current song stays current where it moves; removing it stops
// playback, and the entry that takes its place becomes current.
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        /// <summary>Moves an entry to the place "to" of the queue.</summary>
        [Request("queue.move")]
        private object QueueMove(Session session, JObject p)
        {
            lock (Gate)
            {
                var index = QueueIndexOf(p);
                var current = Current;
                var entry = _queue[index];
                _queue.RemoveAt(index);
                _queue.Insert((int)p["to"], entry);
                _current = current == null ? -1 : _queue.IndexOf(current);
                PushQueue();
            }
            return null;
        }

        [Request("queue.remove")]
        private object QueueRemove(Session session, JObject p)
        {
            lock (Gate)
            {
                var index = QueueIndexOf(p);
                var entry = _queue[index];
                _queue.RemoveAt(index);
                _history.RemoveAll(e => e == entry);
                _playedInRound.Remove(entry);
                if (index == _current)
                {
                    _current = System.Math.Min(index, _queue.Count - 1);
                    RunClock(false, "stop");
                }
                else if (index < _current)
                    _current--;
                PushQueue();
            }
            return null;
        }

        private int QueueIndexOf(JObject p)
        {
            var index = _queue.FindIndex(e => e.Id == (int)p["entry"]);
            if (index < 0)
                throw new DeviceException("no such queue entry");
            return index;
        }
    }
}
