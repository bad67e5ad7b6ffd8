/*
 * Mirrors the player's volume state and sends volume commands to it. The answer to each command is
 * the new volume state, which Apply copies into the properties. Apply does the same for the state
 * given to the constructor and for "volume" events. A controller is only made while that state
 * lists at least one capability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talvora.Core.Player
{
    /// <summary>The player's volume as its answers and its "volume" events tell it.</summary>
    internal sealed class TalvoraVolumeController : IVolumeController
    {
        private readonly TalvoraClient _talvora;

        public TalvoraVolumeController(TalvoraClient talvora, JObject state)
        {
            _talvora = talvora;
            Apply(state);
        }

        public string CurrentVolume { get; private set; }
        public bool IsMuted { get; private set; }
        public VolumeControllerCapability Capability { get; private set; }
        public bool UsingDirectOutput { get; private set; }
        public string CurrentSource { get; private set; }
        public string CurrentOutput { get; private set; }
        public bool IsPhasePlus { get; private set; }
        public IEnumerable<KeyValuePair<VolumeInput, string>> AvailableInputs { get; private set; }
        public IEnumerable<KeyValuePair<VolumeOutput, string>> AvailableOutputs { get; private set; }

        /// <summary>Takes the player's volume state; false when its model has no volume.</summary>
        internal static bool HasVolume(JObject state) => state["capability"].Any();

        internal void Apply(JObject state)
        {
            // The capability strings are OR'ed into one flags value, starting from None; each must
            // name a VolumeControllerCapability member, or Enum.Parse throws.
            Capability = state["capability"].Aggregate(VolumeControllerCapability.None,
                (all, flag) => all | Enum.Parse<VolumeControllerCapability>((string)flag));
            CurrentVolume = (string)state["volume"];
            IsMuted = (bool)state["muted"];
            UsingDirectOutput = (bool)state["direct"];
            CurrentSource = (string)state["source"];
            CurrentOutput = (string)state["output"];
            IsPhasePlus = (bool)state["phasePlus"];
            // Each input pairs a key naming a VolumeInput member with a label to show; ToList
            // reads the JSON once, so later enumerations don't read it again.
            AvailableInputs = state["inputs"].Select(i => KeyValuePair.Create(Enum.Parse<VolumeInput>((string)i["key"]), (string)i["label"])).ToList();
            AvailableOutputs = state["outputs"].Select(o => KeyValuePair.Create(Enum.Parse<VolumeOutput>((string)o["key"]), (string)o["label"])).ToList();
        }

        /// <summary>
        /// Like the commands, this refreshes the properties from the answer instead of returning
        /// the answer.
        /// </summary>
        public Task LoadVolumeStatus() => RequestAsync("volume.state");
        public Task VolumeUpAsync() => RequestAsync("volume.up");
        public Task VolumeDownAsync() => RequestAsync("volume.down");
        public Task ToggleMute() => RequestAsync("volume.mute");
        public Task SelectInput(VolumeInput input) => RequestAsync("volume.input", new { input = input.ToString() });
        public Task SelectOutput(VolumeOutput output) => RequestAsync("volume.output", new { output = output.ToString() });
        public Task SetPhase(bool plus) => RequestAsync("volume.phase", new { plus });

        /// <summary>
        /// Applies the answer before the returned task completes, so the properties are current
        /// once a command has been awaited.
        /// </summary>
        private async Task RequestAsync(string method, object parameters = null) =>
            Apply((JObject)await _talvora.RequestAsync(method, parameters).ConfigureAwait(false));
    }
}
