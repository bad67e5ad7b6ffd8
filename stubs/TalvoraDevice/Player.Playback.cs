// Stand-in for the player device: its part for playback and the queue. A queue of songs, and a
// player computed from its state: while playing, a clock moves Elapsed, and at the end of a song
// it goes on to the next one as repeat, shuffle (random) and consume say. Every change is pushed to
// the connected phones: "queue" with the whole queue, "status" with the player's state (also each
// second while playing).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private readonly List<QueueEntry> _queue = new List<QueueEntry>();
        /// <summary>Entries played since random was turned on or last went round.</summary>
        private readonly HashSet<QueueEntry> _playedInRound = new HashSet<QueueEntry>();
        /// <summary>Entries in the order they played, for Previous in random order.</summary>
        private readonly List<QueueEntry> _history = new List<QueueEntry>();
        private int _nextEntryId = 1;
        private int _current = -1;
        private string _state = "stop";
        private string _repeat = "off";
        private bool _random;
        private bool _consume;
        /// <summary>Elapsed seconds when the clock last started or stopped, and when it started.</summary>
        private double _elapsedAtStart;
        private long _startedAt;
        private int _lastPushedSecond = -1;
        private Timer _clock;

        private sealed class QueueEntry
        {
            public int Id { get; init; }
            public string Path { get; init; }
            public int Duration { get; init; }
            /// <summary>What the phone is told of the song.</summary>
            public JObject Song { get; init; }
        }

        private QueueEntry Current => _current >= 0 && _current < _queue.Count ? _queue[_current] : null;

        private double Elapsed => _state == "play"
            ? Math.Min(_elapsedAtStart + Stopwatch.GetElapsedTime(_startedAt).TotalSeconds, Current?.Duration ?? 0)
            : _elapsedAtStart;

        [Request("playback.state")]
        private object PlaybackState(Session session, JObject p)
        {
            lock (Gate)
                return new { status = StatusData(), queue = QueueData() };
        }

        [Request("playback.play")]
        private object PlaybackPlay(Session session, JObject p)
        {
            lock (Gate)
            {
                if (p["entry"] != null)
                {
                    var index = _queue.FindIndex(e => e.Id == (int)p["entry"]);
                    if (index < 0)
                        throw new DeviceException("no such queue entry");
                    PlayIndex(index);
                }
                else if (_state == "pause")
                    RunClock(true);
                else if (_state == "stop" && _queue.Count > 0)
                    PlayIndex(Math.Max(_current, 0));
                PushStatus();
            }
            return null;
        }

        [Request("playback.pause")]
        private object PlaybackPause(Session session, JObject p)
        {
            lock (Gate)
            {
                if (_state == "play")
                    RunClock(false);
                PushStatus();
            }
            return null;
        }

        [Request("playback.next")]
        private object PlaybackNext(Session session, JObject p)
        {
            lock (Gate)
            {
                if (Current != null)
                    GoOn(false);
                PushStatus();
            }
            return null;
        }

        /// <summary>Back to the song before: in random order the one that played before; before the
        /// first song, the last one with repeat all, otherwise the first one again.</summary>
        [Request("playback.previous")]
        private object PlaybackPrevious(Session session, JObject p)
        {
            lock (Gate)
            {
                if (Current != null)
                {
                    var index = _current - 1;
                    if (_random && _history.Count > 1)
                    {
                        _history.RemoveAt(_history.Count - 1);
                        index = _queue.IndexOf(_history[^1]);
                        _history.RemoveAt(_history.Count - 1);
                    }
                    else if (index < 0)
                        index = _repeat == "all" ? _queue.Count - 1 : 0;
                    PlayIndex(index);
                }
                PushStatus();
            }
            return null;
        }

        [Request("playback.seek")]
        private object PlaybackSeek(Session session, JObject p)
        {
            lock (Gate)
            {
                if (Current != null)
                {
                    _elapsedAtStart = Math.Clamp((int)p["seconds"], 0, Current.Duration);
                    _startedAt = Stopwatch.GetTimestamp();
                }
                PushStatus();
            }
            return null;
        }

        [Request("playback.options")]
        private object PlaybackOptions(Session session, JObject p)
        {
            lock (Gate)
            {
                if (p["repeat"] != null)
                    _repeat = (string)p["repeat"] is "all" or "one" ? (string)p["repeat"] : "off";
                if (p["consume"] != null)
                    _consume = (bool)p["consume"];
                if (p["random"] != null && (bool)p["random"] != _random)
                {
                    _random = (bool)p["random"];
                    _playedInRound.Clear();
                    if (Current != null)
                        _playedInRound.Add(Current);
                }
                PushStatus();
            }
            return null;
        }

        /// <summary>Adds songs by path: at "end", "next" (after the current song), "now" (next, and
        /// plays the first), "replace" or "shuffle" (the queue becomes them, in order or shuffled, and plays).</summary>
        [Request("queue.add")]
        private object QueueAdd(Session session, JObject p)
        {
            var paths = p["paths"].ToObject<List<string>>();
            var position = (string)p["position"] ?? "end";
            lock (Gate)
            {
                var entries = paths.Select(NewEntry).ToList();
                if (position == "shuffle")
                    entries = entries.OrderBy(e => Random.Shared.Next()).ToList();
                if (position == "replace" || position == "shuffle")
                    ClearQueue();
                var at = position == "next" || position == "now" ? (Current == null ? _queue.Count : _current + 1) : _queue.Count;
                _queue.InsertRange(at, entries);
                if (position != "end" && position != "next" && entries.Count > 0)
                    PlayIndex(at);
                PushQueue();
            }
            return null;
        }

        [Request("queue.clear")]
        private object QueueClear(Session session, JObject p)
        {
            lock (Gate)
            {
                var current = Current;
                if ((bool?)p["keepCurrent"] == true && current != null)
                {
                    _queue.RemoveAll(e => e != current);
                    _history.RemoveAll(e => e != current);
                    _playedInRound.RemoveWhere(e => e != current);
                    _current = 0;
                }
                else
                    ClearQueue();
                PushQueue();
            }
            return null;
        }

        [Request("queue.shuffle")]
        private object QueueShuffle(Session session, JObject p)
        {
            lock (Gate)
            {
                var current = Current;
                var shuffled = _queue.OrderBy(e => Random.Shared.Next()).ToList();
                _queue.Clear();
                _queue.AddRange(shuffled);
                _current = current == null ? -1 : _queue.IndexOf(current);
                PushQueue();
            }
            return null;
        }

        private QueueEntry NewEntry(string path)
        {
            var song = SongForQueue(path) ?? throw new DeviceException($"no song at {path}");
            song["duration"] ??= 0;
            return new QueueEntry { Id = _nextEntryId++, Path = path, Duration = (int)song["duration"], Song = song };
        }

        /// <summary>What the phone is told of the library's song at this path, or of a service's track; null for none.</summary>
        private JObject SongForQueue(string path)
        {
            var song = Songs.FirstOrDefault(s => s.Path == path);
            if (song == null)
                return StreamingTrackForQueue(path);
            return JObject.FromObject(new
            {
                dbId = song.Id,
                title = song.Title,
                artist = song.Artists.Count == 0 ? null : string.Join(", ", song.Artists),
                album = Albums.FirstOrDefault(a => a.Id == song.Album)?.Title,
                duration = song.Duration,
                format = song.Format,
                sampleRate = song.SampleRate,
                bitWidth = song.BitWidth,
                mqa = song.Mqa,
                bitrate = song.Bitrate,
                size = song.Size,
                rating = song.Rating,
            });
        }

        private void ClearQueue()
        {
            _queue.Clear();
            _history.Clear();
            _playedInRound.Clear();
            _current = -1;
            RunClock(false, "stop");
        }

        /// <summary>Starts the song at this place of the queue from its beginning.</summary>
        private void PlayIndex(int index)
        {
            _current = index;
            _elapsedAtStart = 0;
            _lastPushedSecond = -1;
            _history.Add(Current);
            _playedInRound.Add(Current);
            AddRecentlyPlayed(Current.Path);
            RunClock(true);
        }

        /// <summary>Goes on from the current song, at its end or by Next: consume takes it off the
        /// queue; random picks one not yet played in this round; at the end of the queue repeat all
        /// goes round, otherwise it stops at the first song.</summary>
        private void GoOn(bool atEnd)
        {
            if (atEnd && _repeat == "one")
            {
                PlayIndex(_current);
                return;
            }
            var finished = Current;
            QueueEntry next;
            if (_random)
            {
                var left = _queue.Where(e => !_playedInRound.Contains(e)).ToList();
                if (left.Count == 0 && _repeat == "all")
                {
                    _playedInRound.Clear();
                    left = _queue.Where(e => e != finished || _queue.Count == 1).ToList();
                }
                next = left.Count == 0 ? null : left[Random.Shared.Next(left.Count)];
            }
            else
                next = _current + 1 < _queue.Count ? _queue[_current + 1] : _repeat == "all" ? _queue[0] : null;
            if (_consume)
            {
                _queue.Remove(finished);
                _history.RemoveAll(e => e == finished);
                if (next == finished)
                    next = null;
            }
            if (next != null)
                PlayIndex(_queue.IndexOf(next));
            else
            {
                _current = _queue.Count > 0 ? 0 : -1;
                _history.Clear();
                _playedInRound.Clear();
                RunClock(false, "stop");
            }
            if (_consume)
                PushQueue();
        }

        /// <summary>Starts or stops the clock: Elapsed keeps its value when it stops (0 for "stop").</summary>
        private void RunClock(bool run, string stoppedState = "pause")
        {
            _elapsedAtStart = run ? _elapsedAtStart : stoppedState == "stop" ? 0 : Elapsed;
            _startedAt = Stopwatch.GetTimestamp();
            _state = run ? "play" : stoppedState;
            _clock ??= new Timer(_ => Tick(), null, 100, 100);
        }

        /// <summary>The clock: ends the song at its duration (a live stream has none), and tells the phones each new second.</summary>
        private void Tick()
        {
            lock (Gate)
            {
                if (_state != "play" || Current == null)
                    return;
                if (Current.Duration > 0 && Elapsed >= Current.Duration)
                {
                    GoOn(true);
                    PushStatus();
                }
                else if ((int)Elapsed != _lastPushedSecond)
                    PushStatus();
            }
        }

        private void PushStatus()
        {
            var status = StatusData();
            _lastPushedSecond = (int)status["elapsed"];
            Push("status", status);
        }

        /// <summary>The queue changed: the phones get it, then the status (its length and index).</summary>
        private void PushQueue()
        {
            Push("queue", QueueData());
            PushStatus();
        }

        private JObject QueueData() => new JObject
        {
            ["entries"] = new JArray(_queue.Select(e => new JObject(e.Song) { ["entry"] = e.Id, ["path"] = e.Path })),
        };

        private JObject StatusData()
        {
            var current = Current;
            return JObject.FromObject(new
            {
                state = _state,
                elapsed = (int)Elapsed,
                duration = current?.Duration ?? 0,
                random = _random,
                repeat = _repeat,
                consume = _consume,
                index = _current,
                entry = current?.Id,
                length = _queue.Count,
                samplingRate = (int?)current?.Song["sampleRate"] ?? 0,
                mqa = current == null ? null : MqaDecoding(current.Song),
            });
        }

        /// <summary>How the player decodes the song, as the phone's flags name it: none for a song
        /// that is not MQA; for MQA, Studio for the 48 kHz family and Authentication for the 44.1 kHz
        /// one, with the rate's multiple of 24 or 22.05 kHz (_2X to _16X).</summary>
        private static JArray MqaDecoding(JObject song)
        {
            if ((bool?)song["mqa"] != true)
                return new JArray();
            var rate = (int)song["sampleRate"];
            return rate % 48000 == 0
                ? new JArray("Studio", $"_{rate / 24000}X")
                : new JArray("Authentication", $"_{rate / 22050}X");
        }
    }
}
