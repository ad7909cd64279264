/*
 * Keeps device-level key/value settings in a single record of the "devicesettings" collection. The
 * record is found or created on first use and cached until the login status changes. Get, Set and
 * Remove all take the same lock as the login handler that clears the cache, so that cache check
 * and reset never run at the same time. Set and Remove change the cached list in place and then
 * save the whole record through Update.
 */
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
    /// Device-level KV store backed by its own database file (devicesettings).
    /// Reuses UserPreferencesLocalEntity as the storage shape to avoid a new DTO.
    /// </summary>
    public class DeviceSettingsRepository
        : BaseRepositorySQLite<UserPreferencesLocalEntity>, IDeviceSettingsStore
    {
        private UserPreferencesLocalEntity? _record;
        private readonly object _gate = new();

        public DeviceSettingsRepository(IAuthReadOnly auth) : base("devicesettings", auth, false)
        {
            // Clearing the cache under the lock makes the next call reload the record from the
            // store.
            auth.LoginStatusChanged += (_, _) => { lock (_gate) { _record = null; } };
        }

        /// <summary>
        /// Must only be called while holding _gate, because it reads and fills _record without
        /// locking.
        /// </summary>
        private UserPreferencesLocalEntity Record()
        {
            if (_record is not null) return _record;
            var existing = _collection.Find(x => true).FirstOrDefault();
            existing ??= _collection.Insert(new UserPreferencesLocalEntity
            {
                Settings = new List<SettingEntry>()
            });
            // A stored record with a null list gets an empty one here, so callers can use Settings
            // without null checks.
            existing.Settings ??= new List<SettingEntry>();
            _record = existing;
            return existing;
        }

        public string? Get(string key)
        {
            lock (_gate)
            {
                return Record().Settings.FirstOrDefault(x => x.Key == key)?.Value;
            }
        }

        public void Set(string key, string value)
        {
            lock (_gate)
            {
                var rec = Record();
                var existing = rec.Settings.FirstOrDefault(x => x.Key == key);
                // Keys are matched with exact string equality, so "Theme" and "theme" are separate
                // entries, and an updated entry keeps its original Type.
                if (existing is not null) existing.Value = value;
                else rec.Settings.Add(new SettingEntry { Key = key, Value = value, Type = typeof(string).FullName });
                Update(rec);
            }
        }

        public void Remove(string key)
        {
            lock (_gate)
            {
                var rec = Record();
                // The record is only saved when at least one entry was removed, so removing a
                // missing key leaves the store untouched.
                if (rec.Settings.RemoveAll(x => x.Key == key) > 0)
                    Update(rec);
            }
        }
    }
}
