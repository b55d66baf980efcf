// Small replacement for the ServerSync library: it records the mod's entries, which of them the
// server overrides, and the entry that locks them. The sync itself runs over the game's server
// connection, which is not rebuilt here.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        public readonly string Name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;
        public bool ModRequired;

        private readonly List<object> _configEntries = new();
        private object _lockingConfigEntry;

        public ConfigSync(string name) => Name = name;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            SyncedConfigEntry<T> syncedEntry = new(configEntry);
            _configEntries.Add(syncedEntry);
            return syncedEntry;
        }

        public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) => _lockingConfigEntry = lockingConfig;
    }

    public class SyncedConfigEntry<T>
    {
        public readonly ConfigEntry<T> SourceConfig;
        // Whether the server's value replaces this entry while the configuration is locked.
        public bool SynchronizedConfig = true;

        public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;
    }
}
