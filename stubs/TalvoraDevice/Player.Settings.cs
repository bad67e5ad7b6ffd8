// Stand-in for the player device: its advanced (audio) settings. settings.json lists sections,
// each with the models that have it, its settings' start values and, for a list, the values it
// allows; the player keeps the settings of its model's sections and applies each change by its
// rule: a list takes only its allowed values, DSD512 (DSD to PCM, ASRC upsampling) needs dual
// wire and dropping dual wire lowers them, native DSD output turns on only with a USB DAC. What is
// plugged in (the USB DAC, the dual wire cable, a word clock and the output rate) is "hardware".
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private const int D2PDsd256 = 2, D2PDsd512 = 3, UpsamplingPcm384K = 2, UpsamplingAsrcDsd512 = 4;
        private static readonly string[] FilterSettings = { "analogFilter", "digitalFilter", "gainFilter" };

        private JObject _settingsFile;
        private JObject _settings;
        private JObject _settingsStart;
        private Dictionary<string, JArray> _choices;

        /// <summary>settings.json as it was read; call under Gate.</summary>
        private JObject SettingsFile => _settingsFile ??= JObject.Parse(File.ReadAllText(DataFile("settings.json")));

        /// <summary>This model's settings and their current values; call under Gate.</summary>
        private JObject Settings
        {
            get
            {
                if (_settings == null)
                {
                    var sections = SettingsFile["advanced"].Where(s => s["models"].Values<string>().Contains(Options.Model)).ToList();
                    _settingsStart = new JObject();
                    _choices = new Dictionary<string, JArray>();
                    foreach (var section in sections)
                    {
                        _settingsStart.Merge(section["values"]);
                        foreach (var choice in (JObject)section["choices"] ?? new JObject())
                            _choices[choice.Key] = (JArray)choice.Value;
                    }
                    _settings = (JObject)_settingsStart.DeepClone();
                }
                return _settings;
            }
        }

        [Request("settings.get")]
        private object SettingsGet(Session session, JObject p)
        {
            lock (Gate)
                return SettingsAnswer();
        }

        [Request("settings.set")]
        private object SettingsSet(Session session, JObject p)
        {
            lock (Gate)
            {
                ApplySettings((JObject)p["values"]);
                return SettingsAnswer();
            }
        }

        [Request("settings.resetFilters")]
        private object SettingsResetFilters(Session session, JObject p)
        {
            lock (Gate)
            {
                foreach (var name in FilterSettings.Where(n => Settings.ContainsKey(n)))
                    Settings[name] = _settingsStart[name].DeepClone();
                return SettingsAnswer();
            }
        }

        /// <summary>Checks every value against its rule, then applies them all; call under Gate.</summary>
        private void ApplySettings(JObject values)
        {
            var next = (JObject)Settings.DeepClone();
            foreach (var (name, value) in values)
            {
                if (!next.ContainsKey(name))
                    throw new DeviceException($"the {Options.Model} has no setting {name}");
                if (value.Type != next[name].Type)
                    throw new DeviceException($"{name} takes a {next[name].Type}");
                if (_choices.TryGetValue(name, out var allowed) && !allowed.Any(a => JToken.DeepEquals(a, value)))
                    throw new DeviceException($"{name} can't be {value}");
                next[name] = value;
            }
            var dualWire = (bool?)next["dualWire"] ?? false;
            if (values.ContainsKey("d2pRate") && (int)next["d2pRate"] == D2PDsd512 && !dualWire)
                throw new DeviceException("DSD512 needs dual wire");
            if (values.ContainsKey("upsampling") && (int)next["upsampling"] == UpsamplingAsrcDsd512 && !dualWire)
                throw new DeviceException("ASRC DSD512 needs dual wire");
            if (!dualWire && (int?)next["d2pRate"] == D2PDsd512)
                next["d2pRate"] = D2PDsd256;
            if (!dualWire && (int?)next["upsampling"] == UpsamplingAsrcDsd512)
                next["upsampling"] = UpsamplingPcm384K;
            if ((bool?)next["nativeDsd"] == true && SettingsFile["hardware"]["usbDac"].Type == JTokenType.Null)
                next["nativeDsd"] = false;
            _settings = next;
        }

        /// <summary>The settings with what follows from the hardware; call under Gate.</summary>
        private JObject SettingsAnswer()
        {
            var answer = (JObject)Settings.DeepClone();
            var hardware = SettingsFile["hardware"];
            answer["model"] = Options.Model;
            if (answer.ContainsKey("nativeDsd"))
                answer["usbDac"] = hardware["usbDac"];
            if (answer.ContainsKey("dualWire"))
                answer["dualWireWorking"] = (bool)answer["dualWire"] && (bool)hardware["dualWireCable"];
            if (answer.ContainsKey("wordClock"))
            {
                var input = (int?)hardware["wordClockInput"];
                answer["wordClockLocked"] = (bool)answer["wordClock"] && input != null;
                answer["wordClockRate"] = input ?? 0;
                answer["wordClockMatched"] = input == (int)hardware["outputRate"];
            }
            return answer;
        }
    }
}
