/*
 * String key-value store for user preferences, with a full listing as setting entries, removal and
 * clear.
 */
using GalriVio.UserDataLibrary.Core.Models.Event;

namespace GalriVio.Client.SettingsLibrary.Interfaces
{
    public interface IUserPreferenceRepository
    {
        void Set(string key, string value);

        string Get(string key);

        List<SettingEntry> GetAll();

        bool ContainsKey(string key);

        void Remove(string key);

        void Clear();
    }
}
