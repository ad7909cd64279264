/*
 * Settings store contract: typed get and async save by key, removal and clearing with optional
 * user-preference scope, change events and per-key callbacks, plus user-preference and
 * user-private key lists and current event lookup.
 */
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.Interfaces;

public interface ISettingsService
{

    event EventHandler<SettingValueChangedEventArgs> AnyValueChanged;

    /// <summary>Harici kaynaktan settings tablosu yeniden yüklenince.</summary>
    event EventHandler ExternalSettingsRefreshed;

    void SetUserPrefKeys(List<string> userPrefKeys);

    void SetUserPrivateKeys(List<string> userPrivateKeys);

    List<string> GetUserPrivateKeys();

    Task SaveSettingAsync<T>(string key, T value);

    T GetValue<T>(string key);

    bool HasSetting(string key);

    Task RemoveSettingAsync(string key, bool removeFromUserPreferences = false);

    IEnumerable<string> GetAllKeys();

    Task ClearAllSettingsAsync(bool clearUserPreferences = false);

    Task ForceSaveAsync();

    void SubscribeToSettingChange(string key, Action callback);

    bool IsEventSelected();
    
    EntityDbInfo GetEventDbInfo();

    /// <summary>
    /// Default members make an implementer that overrides neither of them ignore added keys and
    /// report no key as device-local.
    /// </summary>
    void AddDeviceSettingKeys(params string[] keys)
    {
        // no-op: eski implementasyonlar için geriye uyumluluk.
    }

    bool IsDeviceSettingKey(string key) => false;
}
