using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.Event;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Repositories
{
    /// <summary>
    /// Stores the user's preferences as key/value setting entries in a single local record.
    /// </summary>
    public class UserPreferenceRepository
        : BaseRepositorySQLite<UserPreferencesLocalEntity>, IUserPreferenceRepository
    {
        private UserPreferencesLocalEntity? _userPrefs;
        private List<SettingEntry>? _settings;

        /// <summary>
        /// Loads the first stored record, inserting an empty one when none exists, and caches it
        /// until the login changes. Not synchronised.
        /// </summary>
        public UserPreferencesLocalEntity? UserPrefs
        {
            get
            {
                if (_userPrefs is not null) return _userPrefs;

                var record = _collection.Find(x => true).FirstOrDefault();
                if (record is null)
                {
                    record = new UserPreferencesLocalEntity
                    {
                        Settings = new List<SettingEntry>()
                    };
                    record = _collection.Insert(record);
                }

                _userPrefs = record;

                return _userPrefs;
            }
        }

        /// <summary>
        /// Caches the record's own list instance, so edits through Settings change
        /// UserPrefs.Settings too. If the stored record has no list, this stays null until Set
        /// gives the record one; meanwhile Get returns null.
        /// </summary>
        public List<SettingEntry>? Settings => _settings ??= UserPrefs.Settings;

        public UserPreferenceRepository(IAuthReadOnly auth) : base("userprefs", auth, false)
        {
            // Reset the in-memory cache so the next read pulls from the current account's DB.
            auth.LoginStatusChanged += Auth_LoginStatusChanged;
        }

        private void Auth_LoginStatusChanged(object? sender, bool e)
        {
            // Empties the cached list in place, so anyone still holding that reference sees it
            // empty. Stored data is untouched.
            _settings?.Clear();
            _settings = null;
            _userPrefs = null;
        }

        public void Clear() => ClearRepository();

        public string? Get(string key)
        {
            return Settings?.FirstOrDefault(x => x.Key == key)?.Value?.ToString();
        }

        public List<SettingEntry> GetAll() => Settings?.ToList() ?? new();

        public bool ContainsKey(string key)
        {
            // Any exception while reading is reported as the key being absent.
            try { return Settings?.Any(x => x.Key == key) == true; }
            catch { return false; }
        }

        public void Remove(string key)
        {
            // ToList copies the matches first, so removing from the same list does not break the
            // enumeration.
            if (Settings is null) return;
            Settings!.Where(x => x.Key == key).ToList().ForEach(x => UserPrefs.Settings.Remove(x));
            UserPrefs.Settings = Settings;
            Update(UserPrefs);
        }

        public void Set(string key, string value)
        {
            if (Settings is null) UserPrefs!.Settings = new List<SettingEntry>();
            var existing = Settings?.FirstOrDefault(x => x.Key == key);
            if (existing is not null)
            {
                existing.Value = value;
            }
            else
            {
                Settings?.Add(new SettingEntry
                {
                    Key = key,
                    Value = value,
                    Type = typeof(string).FullName
                });
            }

            // Reading Settings above loads _userPrefs when needed, because both caches are reset
            // together.
            var result = Update(_userPrefs!).Success;
        }
    }
}
