// Stand-in for the player device: its copy server, which copies songs and folders between its own
// folders. Once a phone has started it (copy.server), each source a phone asks for becomes a task
// (Pending); a clock works through them one at a time: PreparingToCopy (the files and their size),
// ReadyToCopy, Copying (at CopySpeed, with progress), then Finished, when the copies join the
// library in the target folder; a source with no files Failed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        /// <summary>Bytes a second.</summary>
        private const long CopySpeed = 200_000_000;
        private static readonly TimeSpan CopyTick = TimeSpan.FromMilliseconds(100);

        private readonly List<CopyJob> _copyJobs = new List<CopyJob>();
        private bool _copyServerRunning;
        private bool _copying;

        [Request("copy.server")]
        private object CopyServer(Session session, JObject p)
        {
            lock (Gate)
            {
                _copyServerRunning = true;
                return CopyState();
            }
        }

        [Request("copy.progress")]
        private object CopyProgress(Session session, JObject p)
        {
            lock (Gate)
                return CopyState();
        }

        [Request("copy.start")]
        private object CopyStart(Session session, JObject p)
        {
            var target = ((string)p["target"]).TrimEnd('/');
            lock (Gate)
            {
                if (!_copyServerRunning)
                    throw new DeviceException("the copy server isn't running");
                if (!SettingsFile["disks"].Any(d => target == (string)d["folder"] || target.StartsWith((string)d["folder"] + "/", StringComparison.Ordinal)))
                    throw new DeviceException($"{target} is not on a disk");
                foreach (var source in p["sources"].Values<string>())
                    _copyJobs.Add(new CopyJob { Source = source.TrimEnd('/'), Target = target, Status = "Pending" });
                if (!_copying)
                {
                    _copying = true;
                    _ = RunCopiesAsync();
                }
                return CopyState();
            }
        }

        /// <summary>The clock of the copy server: runs while a task is left.</summary>
        private async Task RunCopiesAsync()
        {
            while (true)
            {
                await Task.Delay(CopyTick);
                lock (Gate)
                {
                    var job = _copyJobs.FirstOrDefault(j => j.Status != "Finished" && j.Status != "Failed");
                    if (job == null)
                    {
                        _copying = false;
                        return;
                    }
                    Advance(job);
                }
            }
        }

        /// <summary>One tick of the task being copied; call under Gate.</summary>
        private void Advance(CopyJob job)
        {
            switch (job.Status)
            {
                case "Pending":
                    job.Status = "PreparingToCopy";
                    break;
                case "PreparingToCopy":
                    var folder = job.Source.Substring(0, job.Source.LastIndexOf('/') + 1);
                    job.Songs = Songs.Where(s => s.Path == job.Source).Concat(SongsIn(job.Source)).ToList();
                    job.Targets = job.Songs.Select(s => job.Target + "/" + s.Path.Substring(folder.Length)).ToList();
                    job.Size = job.Songs.Sum(s => s.Size);
                    job.Status = job.Songs.Count == 0 ? "Failed" : "ReadyToCopy";
                    break;
                case "ReadyToCopy":
                    job.Status = "Copying";
                    break;
                case "Copying":
                    job.Copied = Math.Min(job.Size, job.Copied + (long)(CopySpeed * CopyTick.TotalSeconds));
                    if (job.Copied < job.Size)
                        break;
                    for (var i = 0; i < job.Songs.Count; i++)
                        AddSongCopy(job.Songs[i], Albums.FirstOrDefault(a => a.Id == job.Songs[i].Album), job.Targets[i]);
                    LibraryChanged();
                    job.Status = "Finished";
                    break;
            }
        }

        /// <summary>The copy server's state; call under Gate.</summary>
        private object CopyState()
        {
            var copying = _copyJobs.FirstOrDefault(j => j.Status == "Copying");
            var working = _copyJobs.FirstOrDefault(j => j.Status != "Finished" && j.Status != "Failed");
            return new
            {
                status = !_copyServerRunning ? "NotReady" : working?.Status ?? "Idle",
                progress = copying == null ? null : new
                {
                    progress = (byte)(100 * copying.Copied / copying.Size),
                    copiedSizeInKb = copying.Copied / 1024,
                    sourceSizeInKb = copying.Size / 1024,
                    speedInMBPS = CopySpeed / 1_000_000.0,
                },
                tasks = _copyJobs.Select(j => new { source = j.Source, target = j.Target, status = j.Status }).ToList(),
            };
        }

        private sealed class CopyJob
        {
            public string Source { get; set; }
            public string Target { get; set; }
            public string Status { get; set; }
            public List<LibrarySong> Songs { get; set; }
            /// <summary>Where each of Songs goes.</summary>
            public List<string> Targets { get; set; }
            public long Size { get; set; }
            public long Copied { get; set; }
        }
    }
}
