/*
 * Stores typed configuration objects as JSON strings in the platform Preferences store, next to a
 * companion key made by appending "_SavedAt" that holds the local save time in round-trip format.
 * Saving, deleting, existence checks and age queries all build that companion key the same way, so
 * the suffix must stay identical across them. The string, bool and double helpers read and write
 * Preferences directly and never write a timestamp. Errors go to the debug output; only saving
 * rethrows, while reads fall back to the caller's default or null.
 */
using System.Text.Json;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

/// <summary>
/// Implementierung des Konfiguration-Services mit JSON-Serialisierung.
///
/// Generisch für alle Typen:
/// - SettingOptions (Display-Konfiguration)
/// - DocumentOptions (Dokument-Limits)
/// - ToastOptions (Toast-Konfiguration)
/// - VideoConfiguration (Video-Processor)
/// - AudioConfiguration (Audio-Processor)
/// - ImageConfiguration (Image-Processor)
/// - ApiConfifuration (API-Client)
/// - Benutzerdefinierte Konfigurationen
/// </summary>
public class ConfigurationService : IConfigurationService
{
    /// <summary>
    /// One options instance serves both serializing and deserializing, so an object reads back
    /// under the same rules it was written with.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;
    
    public ConfigurationService()
    {
        // IncludeFields lets public fields round-trip as well as properties, and case-insensitive
        // matching lets JSON with differently cased names still bind on load.
        _jsonOptions = new JsonSerializerOptions
        {
            WriteIndented = false,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true
        };
    }
    
    public async Task SaveConfigurationAsync<T>(string key, T configuration)
    {
        try
        {
            // A null configuration is treated as a removal request: the value and its timestamp
            // both go, so HasConfiguration then reports false.
            if (configuration == null)
            {
                // Null-Wert entfernen
                await DeleteConfigurationAsync(key);
                return;
            }
            
            var json = JsonSerializer.Serialize(configuration, _jsonOptions);
            // The JSON is written before the timestamp; if the timestamp write throws, the value
            // stays stored but HasConfiguration reports false for it.
            Preferences.Set(key, json);
            
            // Timestamp speichern
            Preferences.Set(key + "_SavedAt", DateTime.Now.ToString("O"));
            
            LogDebug($"Configuration saved: {key}");
        }
        catch (Exception ex)
        {
            LogError($"Error saving configuration {key}: {ex.Message}");
            // Rethrown after logging so callers learn that a save failed, unlike loading and
            // deleting, which only log.
            throw;
        }
    }
    
    public async Task<T?> LoadConfigurationAsync<T>(string key)
    {
        try
        {
            // A missing key yields the empty fallback, so both an absent entry and a blank stored
            // value return default(T), which is null for reference types.
            var json = Preferences.Get(key, string.Empty);
            if (string.IsNullOrEmpty(json))
            {
                LogDebug($"No configuration found for key: {key}");
                return default;
            }
            
            // Malformed JSON throws here and is caught below, also giving default, so callers
            // cannot tell corrupt data from missing data.
            var configuration = JsonSerializer.Deserialize<T>(json, _jsonOptions);
            LogDebug($"Configuration loaded: {key}");
            return configuration;
        }
        catch (Exception ex)
        {
            LogError($"Error loading configuration {key}: {ex.Message}");
            return default;
        }
    }
    
    public bool HasConfiguration(string key)
    {
        // Existence is judged by the timestamp key alone: a key written only through SetValue,
        // SetBool or SetDouble counts as absent.
        return Preferences.ContainsKey(key + "_SavedAt");
    }
    
    public async Task DeleteConfigurationAsync(string key)
    {
        try
        {
            // Both entries are removed so that LoadConfigurationAsync and HasConfiguration agree
            // afterwards.
            Preferences.Remove(key);
            Preferences.Remove(key + "_SavedAt");
            LogDebug($"Configuration deleted: {key}");
        }
        catch (Exception ex)
        {
            LogError($"Error deleting configuration {key}: {ex.Message}");
        }
    }
    
    public async Task ClearAllConfigurationsAsync()
    {
        try
        {
            // Clears the whole default Preferences store, not only keys written here, so plain
            // values and any other data in that store are removed too.
            Preferences.Clear();
            LogDebug("All configurations cleared");
        }
        catch (Exception ex)
        {
            LogError($"Error clearing configurations: {ex.Message}");
        }
    }
    
    // Einfache Wert-Operationen (für primitive Typen)
    public void SetValue(string key, string value)
    {
        try
        {
            // No timestamp is written for plain values, so HasConfiguration and
            // GetConfigurationSavedAt do not see them.
            Preferences.Set(key, value);
            LogDebug($"String value saved: {key}");
        }
        catch (Exception ex)
        {
            LogError($"Error saving string value {key}: {ex.Message}");
        }
    }
    
    public string GetValue(string key, string defaultValue = "")
    {
        try
        {
            return Preferences.Get(key, defaultValue);
        }
        catch (Exception ex)
        {
            LogError($"Error loading string value {key}: {ex.Message}");
            return defaultValue;
        }
    }
    
    public void SetBool(string key, bool value)
    {
        try
        {
            Preferences.Set(key, value);
            LogDebug($"Bool value saved: {key} = {value}");
        }
        catch (Exception ex)
        {
            LogError($"Error saving bool value {key}: {ex.Message}");
        }
    }
    
    public bool GetBool(string key, bool defaultValue = false)
    {
        try
        {
            return Preferences.Get(key, defaultValue);
        }
        catch (Exception ex)
        {
            LogError($"Error loading bool value {key}: {ex.Message}");
            return defaultValue;
        }
    }
    
    public void SetDouble(string key, double value)
    {
        try
        {
            Preferences.Set(key, value);
            LogDebug($"Double value saved: {key} = {value}");
        }
        catch (Exception ex)
        {
            LogError($"Error saving double value {key}: {ex.Message}");
        }
    }
    
    public double GetDouble(string key, double defaultValue = 0.0)
    {
        try
        {
            return Preferences.Get(key, defaultValue);
        }
        catch (Exception ex)
        {
            LogError($"Error loading double value {key}: {ex.Message}");
            return defaultValue;
        }
    }
    
    // Utility-Methoden
    public DateTime? GetConfigurationSavedAt(string key)
    {
        // For key "ToastOptions" the timestamp lives under "ToastOptions_SavedAt".
        var timestampKey = key + "_SavedAt";
        var timestampStr = Preferences.Get(timestampKey, string.Empty);
        
        if (string.IsNullOrEmpty(timestampStr))
            return null;
            
        // A stored value that does not parse gives null instead of throwing.
        if (DateTime.TryParse(timestampStr, out var timestamp))
            return timestamp;
            
        return null;
    }
    
    public TimeSpan? GetConfigurationAge(string key)
    {
        var savedAt = GetConfigurationSavedAt(key);
        // Example: saved at 10:00 and read at 10:30 gives 30 minutes; with no readable timestamp
        // the result is null.
        return savedAt.HasValue ? DateTime.Now - savedAt.Value : null;
    }
    
    // Logging-Helfer (falls Logger nicht verfügbar)
    private static void LogDebug(string message)
    {
        // Fallback für Debug-Logging ohne Logger-Service
        System.Diagnostics.Debug.WriteLine($"[ConfigurationService] {message}");
    }
    
    private static void LogError(string message)
    {
        // Fallback für Error-Logging ohne Logger-Service
        System.Diagnostics.Debug.WriteLine($"[ConfigurationService] ERROR: {message}");
    }
}
