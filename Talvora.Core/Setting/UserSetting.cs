using System;
using System.IO;
using Newtonsoft.Json;
using Talvora.Core.Utility;

namespace Talvora.Core.Setting
{
    /// <summary>
    /// What the app keeps between runs, in one JSON file in FileSystemUtility.GetDataFolderPath().
    /// </summary>
    public class UserSetting
    {
        private const string FileName = "usersetting.json";
        private static readonly object FileLock = new object();
        private static UserSetting _setting;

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

        private static string FilePath => Path.Combine(FileSystemUtility.GetDataFolderPath(), FileName);

        private static UserSetting Load()
        {
            var setting = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<UserSetting>(File.ReadAllText(FilePath))
                : new UserSetting();
            setting.Save();
            return setting;
        }

        /// <summary>Writes the settings to their file.</summary>
        public void Save()
        {
            lock (FileLock)
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>Forgets the settings read, so that the next use reads the file again.</summary>
        internal static void Reload()
        {
            lock (FileLock)
                _setting = null;
        }
    }
}
