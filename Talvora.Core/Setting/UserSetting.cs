using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Talvora.Core.Player;
using Talvora.Core.Utility;

[assembly: InternalsVisibleTo("Conductor.Tests")]

namespace Talvora.Core.Setting
{
    /// <summary>
    /// What the app keeps between runs, in one JSON file in FileSystemUtility.GetDataFolderPath().
    /// </summary>
    public class UserSetting
    {
        private const string FileName = "usersetting.json";
        /// <summary>Guards the settings and their file.</summary>
        internal static readonly object FileLock = new object();
        private static UserSetting _setting;

        /// <summary>The players connected to on each Wi-Fi (by SSID), the last one first.</summary>
        [JsonProperty("Talvoras")]
        private readonly Dictionary<string, List<PairedTalvora>> _talvoras = new Dictionary<string, List<PairedTalvora>>();

        /// <summary>The settings, read from the file on first use.</summary>
        public static UserSetting Setting
        {
            get
            {
                lock (FileLock)
                    return _setting ??= Load();
            }
        }

        /// <summary>This phone, as players know it once it has paired.</summary>
        [JsonProperty]
        public string PhoneId { get; private set; } = Guid.NewGuid().ToString("N");

        [JsonProperty]
        public AppSettings App { get; private set; } = new AppSettings();

        private static string FilePath => Path.Combine(FileSystemUtility.GetDataFolderPath(), FileName);

        private static UserSetting Load()
        {
            var setting = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<UserSetting>(File.ReadAllText(FilePath))
                : new UserSetting();
            setting.App.Owner = setting;
            setting.Save();
            return setting;
        }

        /// <summary>Whether this phone has connected to a player of this name, on any Wi-Fi.</summary>
        public bool HasConfigForTalvoraName(string name)
        {
            lock (FileLock)
                return _talvoras.Values.Any(talvoras => talvoras.Any(t => t.Name == name));
        }

        /// <summary>Records the player as the last one connected to on this Wi-Fi.</summary>
        internal void SetLastConnected(string ssid, string name, ConnectionInfo connectionInfo)
        {
            lock (FileLock)
            {
                if (!_talvoras.TryGetValue(ssid, out var talvoras))
                    _talvoras[ssid] = talvoras = new List<PairedTalvora>();
                talvoras.RemoveAll(t => t.Name == name);
                talvoras.Insert(0, new PairedTalvora(name, connectionInfo));
                Save();
            }
        }

        /// <summary>The last player connected to on this Wi-Fi, or null.</summary>
        internal PairedTalvora GetLastConnected(string ssid)
        {
            lock (FileLock)
                return _talvoras.TryGetValue(ssid, out var talvoras) ? talvoras[0] : null;
        }

        /// <summary>Writes the settings to their file.</summary>
        public void Save()
        {
            lock (FileLock)
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// Forgets the settings read, so that the next use reads the file again. Only tests call it,
        /// and they can't do without it: the settings are one per process, so a test that the file
        /// keeps them, or an app test that starts the app anew (the host runs in the test's
        /// process), has the next use read them from the file as a new process would.
        /// </summary>
        internal static void Reload()
        {
            lock (FileLock)
                _setting = null;
        }
    }

    internal sealed record PairedTalvora(string Name, ConnectionInfo ConnectionInfo);
}
