using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talvora.Core.Player
{
    /// <summary>
    /// The volume of a player that has one (ITalvora.VolumeController is null for the others). The
    /// properties follow the player: each call and each change the player pushes refresh them.
    /// </summary>
    public interface IVolumeController
    {
        /// <summary>The level as the player shows it.</summary>
        string CurrentVolume { get; }
        bool IsMuted { get; }
        /// <summary>The controls this player offers now.</summary>
        VolumeControllerCapability Capability { get; }
        /// <summary>The output is at a fixed level: up and down do nothing.</summary>
        bool UsingDirectOutput { get; }
        string CurrentSource { get; }
        string CurrentOutput { get; }
        bool IsPhasePlus { get; }
        /// <summary>Each input with its label.</summary>
        IEnumerable<KeyValuePair<VolumeInput, string>> AvailableInputs { get; }
        /// <summary>Each output with its label.</summary>
        IEnumerable<KeyValuePair<VolumeOutput, string>> AvailableOutputs { get; }

        Task LoadVolumeStatus();
        Task VolumeUpAsync();
        Task VolumeDownAsync();
        Task ToggleMute();
        Task SelectInput(VolumeInput input);
        Task SelectOutput(VolumeOutput output);
        Task SetPhase(bool plus);
    }

    [Flags]
    public enum VolumeControllerCapability
    {
        None = 0,
        UpDown = 1,
        Mute = 2,
        Input = 4,
        Output = 8,
        Phase = 16,
    }

    /// <summary>Where the sound comes from: the player itself, or a source on one of its inputs.</summary>
    public enum VolumeInput
    {
        Player,
        Optical,
        Coaxial,
        DirectAnalog,
        DirectDigital,
    }

    public enum VolumeOutput
    {
        Speaker,
        Headphone,
        LineOut,
    }
}
