using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talvora.Core.Player;

namespace Talvora.Core.Utility.SmartCopier
{
    /// <summary>
    /// The player's copy server, which copies files and folders between the player's own folders,
    /// one task after another. The state here is the one last read from the player.
    /// </summary>
    public class CopyClient
    {
        private readonly TalvoraClient _talvora;

        public CopyClient(ITalvora talvora)
        {
            _talvora = (TalvoraClient)talvora;
        }

        /// <summary>NotReady until the copy server runs, Idle while it has nothing to copy.</summary>
        public CopyStatus Status { get; private set; } = CopyStatus.NotReady;

        /// <summary>The copy server's progress; null until read.</summary>
        public CopyProgress? Progress { get; private set; }

        /// <summary>The copy tasks the player has had, oldest first; this list is kept and refilled.</summary>
        public List<CopyTask> Tasks { get; } = new List<CopyTask>();

        /// <summary>Starts the player's copy server, if it isn't running, and reads its state.</summary>
        public async Task StartCopyServer() => Read(await _talvora.RequestAsync("copy.server").ConfigureAwait(false));

        public async Task UpdateProgress() => Read(await _talvora.RequestAsync("copy.progress").ConfigureAwait(false));

        /// <summary>Queues one task per source (a file's or a folder's full path) into the target folder.</summary>
        public async Task StartCopy(IEnumerable<string> sources, string target) =>
            Read(await _talvora.RequestAsync("copy.start", new { sources, target }).ConfigureAwait(false));

        private void Read(JToken state)
        {
            Status = state["status"].ToObject<CopyStatus>();
            Progress = new CopyProgress(Status, state["progress"].ToObject<CopyingProgress?>());
            var tasks = state["tasks"].ToObject<List<CopyTask>>();
            Tasks.Clear();
            Tasks.AddRange(tasks);
        }
    }

    public enum CopyStatus
    {
        /// <summary>The copy server has nothing to copy.</summary>
        Idle,
        NotReady,
        Ready,
        Pending,
        PreparingToCopy,
        ReadyToCopy,
        Copying,
        Canceled,
        Ready2Cancel,
        FailedToCancel,
        Failed,
        Canceling,
        Finished,
    }

    /// <summary>One source copied into a target folder.</summary>
    public class CopyTask
    {
        public string Source { get; set; }
        public string Target { get; set; }
        public CopyStatus Status { get; set; }
    }

    /// <summary>The copy server's state: the progress of the task it copies, if one.</summary>
    public readonly struct CopyProgress
    {
        public CopyProgress(CopyStatus status, CopyingProgress? progressForCopying)
        {
            Status = status;
            ProgressForCopying = progressForCopying;
        }

        public CopyStatus Status { get; }
        public CopyingProgress? ProgressForCopying { get; }
    }

    public readonly struct CopyingProgress
    {
        public CopyingProgress(byte progress, long copiedSizeInKb, long sourceSizeInKb, double speedInMBPS)
        {
            Progress = progress;
            CopiedSizeInKb = copiedSizeInKb;
            SourceSizeInKb = sourceSizeInKb;
            SpeedInMBPS = speedInMBPS;
        }

        /// <summary>0 to 100.</summary>
        public byte Progress { get; }
        public long CopiedSizeInKb { get; }
        public long SourceSizeInKb { get; }
        public double SpeedInMBPS { get; }
    }
}
