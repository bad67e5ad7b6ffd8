using System;

namespace Talvora.Core.Player.DeviceControl
{
    // Each value is the position of its label in the app's string array named on the enum.

    /// <summary>The DSD to PCM rate: samplings_for_w20 (DSD64 to DSD256), samplings_for_w20se (all).</summary>
    public enum D2PFreq
    {
        DSD64,
        DSD128,
        DSD256,
        DSD512,
    }

    /// <summary>dsd_to_pcm_filters.</summary>
    public enum D2PFilter
    {
        Off,
        Normal,
        Steep,
    }

    /// <summary>dsd_to_pcm_gains.</summary>
    public enum D2PGain
    {
        Gain0dB,
        Gain3dB,
        Gain6dB,
    }

    /// <summary>
    /// a20_upsample_options (Off to PCM384K), ds_upsample_options (Off to PCM384K),
    /// w20i2s_upsample_options (all).
    /// </summary>
    public enum A20Upsampling
    {
        Off,
        PCM192K,
        PCM384K,
        ASRC_DSD256,
        ASRC_DSD512,
    }

    /// <summary>
    /// The mode (FastSlowMask) is the position in analog_filter_w20_options and
    /// analog_filter_ds_options; HighSound and HeavyLoad are added to it (A20 only).
    /// </summary>
    [Flags]
    public enum AnalogFilter
    {
        Fast = 0,
        Slow = 1,
        FastSlowMask = 3,
        HighSound = 4,
        HeavyLoad = 8,
    }

    /// <summary>digital_filter_w20_options (the first three), digital_filter_ds_options (all).</summary>
    public enum DigitalFilter
    {
        SharpRollOff,
        SlowRollOff,
        ShortDelaySharp,
        ShortDelaySlow,
        SuperSlow,
    }

    /// <summary>gain_filter_options.</summary>
    public enum GainFilter
    {
        Off,
        On,
    }

    /// <summary>The highest DSD rate a USB DAC takes natively.</summary>
    public enum NativeDsdCapability
    {
        DSD64 = 64,
        DSD128 = 128,
        DSD256 = 256,
        DSD512 = 512,
        DSD1024 = 1024,
    }

    /// <summary>The volume an A-family player starts at (volume_values: 60, 30).</summary>
    public enum A10Volume
    {
        LastSaved,
        Volume30,
        Volume60,
        DirectOutput,
    }
}
