namespace GalriVio.Client.SettingsLibrary.Interfaces;

/// <summary>
/// Cihaz içi, sunucuya gitmeyen ve eventten bağımsız ayar deposu.
/// Örn: tarayıcı eklentisi — kurulu mu, kullanıcı daveti reddetti mi gibi makineye özel durumlar
/// account/User/userPreferences senkronuna karışmasın diye burada tutulur.
/// </summary>
public interface IDeviceSettingsStore
{
    /// <summary>
    /// Keys and values are plain strings; callers convert richer values themselves.
    /// </summary>
    string Get(string key);
    void Set(string key, string value);
    void Remove(string key);
}
