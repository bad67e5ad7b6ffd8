using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvora.Core.Player.DeviceControl
{
    /// <summary>
    /// The player's audio settings. The player holds those of its model's sections only; each
    /// change answers with the settings as the player now has them, which are read back here.
    /// </summary>
    public class TalvoraAdvancedSettings : DeviceControlBase
    {
        public TalvoraAdvancedSettings(ITalvora talvora) : base(talvora)
        {
        }

        [JsonProperty("model")]
        public Model TalvoraModel { get; private set; }

        /// <summary>The delay before playback starts: 0, 1, 2, 3, 4, 5 or 10 (W20SE: from 1).</summary>
        [JsonProperty("delay")]
        public int SamplingRateTime { get; private set; }

        [JsonProperty("fade")]
        public bool FadeInOut { get; private set; }

        [JsonProperty("ravenna")]
        public bool RavennaEnabled { get; private set; }

        [JsonProperty("spdifPro")]
        public bool SpdifModePro { get; private set; }

        [JsonProperty("nativeDsd")]
        public bool UsingNativeDsdOutput { get; private set; }

        /// <summary>Null when no USB DAC is attached.</summary>
        [JsonProperty("usbDac")]
        public NativeDsdCapability? NativeDsdCapabilityForUsbDac { get; private set; }

        /// <summary>Whether DSD to PCM conversion is on.</summary>
        [JsonProperty("dsdToPcm")]
        public bool SupportDsdToPcmConversion { get; private set; }

        [JsonProperty("d2pRate")]
        public D2PFreq DsdToPcmSamplingRate { get; private set; }

        [JsonProperty("d2pFilter")]
        public D2PFilter DsdToPcmFilter { get; private set; }

        [JsonProperty("d2pGain")]
        public D2PGain DsdToPcmGain { get; private set; }

        /// <summary>Dual wire as asked for; WorkingDualWire is whether it is in effect.</summary>
        [JsonProperty("dualWire")]
        public bool UserSetDualWire { get; private set; }

        [JsonProperty("dualWireWorking")]
        public bool WorkingDualWire { get; private set; }

        [JsonProperty("wordClock")]
        public bool UserSetWordClock { get; private set; }

        [JsonProperty("wordClockLocked")]
        public bool WorkingClockLocked { get; private set; }

        /// <summary>The word clock's rate in Hz.</summary>
        [JsonProperty("wordClockRate")]
        public int WorkingClockRate { get; private set; }

        /// <summary>Whether the word clock's rate matches the player's output rate.</summary>
        [JsonProperty("wordClockMatched")]
        public bool WorkingClockMatched { get; private set; }

        [JsonProperty("volume")]
        public A10Volume A10Volume { get; private set; }

        [JsonProperty("upsampling")]
        public A20Upsampling A20Upsampling { get; private set; }

        /// <summary>The A10 upsampling switch, which is the MQA switch on the A20.</summary>
        [JsonProperty("upsample")]
        public bool Upsampling { get; private set; }

        [JsonProperty("analogFilter")]
        public AnalogFilter AnalogFilter { get; private set; }

        [JsonProperty("digitalFilter")]
        public DigitalFilter DigitalFilter { get; private set; }

        [JsonProperty("gainFilter")]
        public GainFilter GainFilter { get; private set; }

        [JsonProperty("listeningMode")]
        public bool IsListeningMode { get; private set; }

        public async Task LoadInformation() => Read(await RequestAsync("settings.get").ConfigureAwait(false));

        public Task SetSamplingRateTime(int value) => SetAsync(new JObject { ["delay"] = value });

        public Task SetFadeIn(bool on) => SetAsync(new JObject { ["fade"] = on });

        public Task SetRavenna(bool on) => SetAsync(new JObject { ["ravenna"] = on });

        public Task SetSPDIFModePro(bool pro) => SetAsync(new JObject { ["spdifPro"] = pro });

        /// <summary>Whether native DSD output is on afterwards: the player keeps it off without a USB DAC.</summary>
        public async Task<bool> SetUsingNativeDsdOutputAsync(bool enable)
        {
            await SetAsync(new JObject { ["nativeDsd"] = enable }).ConfigureAwait(false);
            return UsingNativeDsdOutput;
        }

        /// <summary>A null gain is not sent (a model without a gain setting).</summary>
        public Task SetDsdToPcmAsync(bool enabled, D2PFreq rate, D2PFilter filter, D2PGain? gain)
        {
            var values = new JObject { ["dsdToPcm"] = enabled, ["d2pRate"] = (int)rate, ["d2pFilter"] = (int)filter };
            if (gain.HasValue)
                values["d2pGain"] = (int)gain.Value;
            return SetAsync(values);
        }

        public Task SetDualWire(bool on) => SetAsync(new JObject { ["dualWire"] = on });

        public Task WordClockMode(bool on) => SetAsync(new JObject { ["wordClock"] = on });

        public Task SetDirectOutput() => SetAsync(new JObject { ["volume"] = (int)A10Volume.DirectOutput });

        public Task SaveLastVolume() => SetAsync(new JObject { ["volume"] = (int)A10Volume.LastSaved });

        /// <summary>The level the player starts at: 60, or else 30.</summary>
        public Task SetLastVolume(int level) =>
            SetAsync(new JObject { ["volume"] = (int)(level == 60 ? A10Volume.Volume60 : A10Volume.Volume30) });

        public Task SetA20Upsample(A20Upsampling upsampling) => SetAsync(new JObject { ["upsampling"] = (int)upsampling });

        public Task SetA10Upsample(bool on) => SetAsync(new JObject { ["upsample"] = on });

        public Task SetAnalogFilter(AnalogFilter filter) => SetAsync(new JObject { ["analogFilter"] = (int)filter });

        public Task SetDigitalFilter(DigitalFilter filter) => SetAsync(new JObject { ["digitalFilter"] = (int)filter });

        public Task SetGainFilter(GainFilter filter) => SetAsync(new JObject { ["gainFilter"] = (int)filter });

        /// <summary>Puts the filters back to the player's defaults and reads them back.</summary>
        public async Task ResetFilter() => Read(await RequestAsync("settings.resetFilters").ConfigureAwait(false));

        public Task SetListeningMode(bool on) => SetAsync(new JObject { ["listeningMode"] = on });

        private async Task SetAsync(JObject values) =>
            Read(await RequestAsync("settings.set", new { values }).ConfigureAwait(false));

        private void Read(JToken settings)
        {
            using var reader = settings.CreateReader();
            JsonSerializer.CreateDefault().Populate(reader, this);
        }
    }
}
