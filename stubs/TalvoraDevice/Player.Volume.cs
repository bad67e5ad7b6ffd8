// Stand-in for the player device: its part for the volume, as its model allows. The A family has
// a volume (0 to 100) and mute, and inputs to choose; the A20 and A100 add outputs and phase. The
// other models have none. With direct output (an advanced setting) the level is fixed. Every change
// is pushed to the connected phones as "volume".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private const int VolumeMax = 100;

        private static readonly Dictionary<string, string> InputLabels = new Dictionary<string, string>
        {
            ["Player"] = "Player",
            ["Optical"] = "Optical",
            ["Coaxial"] = "Coaxial",
            ["DirectAnalog"] = "Direct Analog",
            ["DirectDigital"] = "Direct Digital",
        };

        private static readonly Dictionary<string, string> OutputLabels = new Dictionary<string, string>
        {
            ["Speaker"] = "Speaker",
            ["Headphone"] = "Headphone",
            ["LineOut"] = "Line Out",
        };

        private int _volume = 40;
        private bool _muted;
        private bool _phasePlus = true;
        private string _input = "Player";
        private string _output;

        /// <summary>Direct output, the advanced setting: the output is at a fixed level.</summary>
        public bool DirectOutput { get; set; }

        private bool HasVolume => Options.Model is "A10" or "A20" or "A100";
        private bool HasOutputs => Options.Model is "A20" or "A100";

        private IEnumerable<string> Inputs => Options.Model == "A10" ? InputLabels.Keys.Take(3) : InputLabels.Keys;
        private IEnumerable<string> Outputs => Options.Model == "A100" ? OutputLabels.Keys : OutputLabels.Keys.Skip(1);

        [Request("volume.state")]
        private object VolumeState(Session session, JObject p)
        {
            lock (Gate)
                return VolumeData();
        }

        [Request("volume.up")]
        private object VolumeUp(Session session, JObject p) => ChangeVolume(() => _volume = Math.Min(_volume + 1, VolumeMax));

        [Request("volume.down")]
        private object VolumeDown(Session session, JObject p) => ChangeVolume(() => _volume = Math.Max(_volume - 1, 0));

        [Request("volume.mute")]
        private object VolumeMute(Session session, JObject p) => ChangeVolume(() => _muted = !_muted, step: false);

        [Request("volume.input")]
        private object VolumeInput(Session session, JObject p) => ChangeVolume(() =>
        {
            if (!Inputs.Contains((string)p["input"]))
                throw new DeviceException($"no input {(string)p["input"]}");
            _input = (string)p["input"];
        }, step: false);

        [Request("volume.output")]
        private object VolumeOutput(Session session, JObject p) => ChangeVolume(() =>
        {
            if (!HasOutputs || !Outputs.Contains((string)p["output"]))
                throw new DeviceException($"no output {(string)p["output"]}");
            _output = (string)p["output"];
        }, step: false);

        [Request("volume.phase")]
        private object VolumePhase(Session session, JObject p) => ChangeVolume(() =>
        {
            if (!HasOutputs)
                throw new DeviceException("this model has no phase");
            _phasePlus = (bool)p["plus"];
        }, step: false);

        /// <summary>A step up or down unmutes, and does nothing at a fixed level.</summary>
        private object ChangeVolume(Action change, bool step = true)
        {
            lock (Gate)
            {
                if (!HasVolume)
                    throw new DeviceException("this model has no volume");
                if (!(step && DirectOutput))
                {
                    change();
                    if (step)
                        _muted = false;
                }
                var data = VolumeData();
                Push("volume", data);
                return data;
            }
        }

        private JObject VolumeData()
        {
            if (!HasVolume)
                return new JObject { ["capability"] = new JArray() };
            _output ??= Outputs.First();
            var capability = new List<string> { "UpDown", "Mute", "Input" };
            if (HasOutputs)
                capability.AddRange(new[] { "Output", "Phase" });
            return JObject.FromObject(new
            {
                capability,
                volume = _volume.ToString(),
                muted = _muted,
                direct = DirectOutput,
                source = InputLabels[_input],
                output = HasOutputs ? OutputLabels[_output] : null,
                phasePlus = _phasePlus,
                inputs = Inputs.Select(i => new { key = i, label = InputLabels[i] }),
                outputs = HasOutputs ? Outputs.Select(o => new { key = o, label = OutputLabels[o] }) : Enumerable.Empty<object>(),
            });
        }
    }
}
