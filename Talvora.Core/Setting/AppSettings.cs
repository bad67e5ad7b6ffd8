using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvora.Core.Setting
{
    /// <summary>The app's own settings, kept in the UserSetting file.</summary>
    public class AppSettings
    {
        [JsonProperty("Values")]
        private readonly Dictionary<FieldsForAppConfig, JToken> _values = new Dictionary<FieldsForAppConfig, JToken>();

        [JsonIgnore]
        internal UserSetting Owner { get; set; }

        /// <summary>A new copy of the stored value each time, or defaultValue when none is stored.</summary>
        public T Get<T>(FieldsForAppConfig key, T defaultValue)
        {
            lock (UserSetting.FileLock)
                return _values.TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
        }

        /// <summary>Stores the value and writes the file.</summary>
        public void Set<T>(FieldsForAppConfig key, T value)
        {
            lock (UserSetting.FileLock)
            {
                _values[key] = JToken.FromObject(value);
                Owner.Save();
            }
        }
    }
}
