/*
 * Keeps the setting entries of the event selected in EventManagementService as a cached list, and
 * stores every value as a string. Reads of keys registered as device-local go to the device store.
 * Other reads search the event list first and then user preferences, and convert the string to T.
 * Saves replace or add an entry, copy user-pref keys into the preference repository, and schedule
 * a 200 ms debounced save of a copy of the list. ForceSaveAsync writes at once and cancels any
 * pending save. Event switches and imports rebind the cache and notify per-key subscribers and
 * AnyValueChanged.
 */
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Exceptions;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Event;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.SettingsLibrary.Services;

public class SettingsService : ISettingsService
{
    private readonly EventManagementService _eventManagementService;
    private readonly IUserPreferenceRepository _userPreferenceRepository;
    /// <summary>
    /// Holds the current event's own Settings list, not a copy, or a fresh empty list when the
    /// event has none. It is null before first use and after the event is cleared.
    /// </summary>
    private List<SettingEntry> settings = null;
    /// <summary>
    /// Per-key callbacks run by NotifySettingChanged, each delegate added once per key.
    /// </summary>
    private readonly Dictionary<string, List<Action>> _settingChangedSubscribers = new();
    /// <summary>
    /// Token of the pending debounced save; each new save request cancels it and replaces it.
    /// </summary>
    private CancellationTokenSource _saveSettingsCts;
    /// <summary>
    /// Checked case-insensitively in SaveSettingAsync to decide whether a value is also written to
    /// preferences. The caller's list is kept by reference.
    /// </summary>
    private List<string> _userPrefKeys = new List<string>();
    private List<string> _userPrivateKeys = new List<string>();
    // Cache invalidation key: the cached list is rebound whenever the current event's LocalId changes.
    private int _settingsEventLocalId = -1;
    // Device-local hardware settings store (keys bypass the event entry list). Null in headless
    // contexts that don't opt in; keys route here only when registered via AddDeviceSettingKeys.
    private readonly IDeviceSettingsStore _deviceStore;
    /// <summary>
    /// Ordinal, so device keys are case-sensitive, unlike the user-pref check.
    /// </summary>
    private readonly HashSet<string> _deviceKeys = new HashSet<string>(StringComparer.Ordinal);
    private readonly object _deviceKeysGate = new();

    public event EventHandler<SettingValueChangedEventArgs>? AnyValueChanged;
    public event EventHandler? ExternalSettingsRefreshed;

    /// <summary>Marks keys as device-local. GetValue/SaveSettingAsync route them to the
    /// IDeviceSettingsStore; reads return the default value when unset on this device.</summary>
    public void AddDeviceSettingKeys(params string[] keys)
    {
        lock (_deviceKeysGate)
        {
            // A null array counts as empty; null or empty keys are skipped, and the set ignores
            // duplicates.
            foreach (var key in keys ?? Array.Empty<string>())
                if (!string.IsNullOrEmpty(key)) _deviceKeys.Add(key);
        }
    }

    public bool IsDeviceSettingKey(string key)
    {
        // With no device store no key is device-local, even a registered one, so it falls back to
        // the event list.
        if (_deviceStore == null || string.IsNullOrEmpty(key)) return false;
        lock (_deviceKeysGate)
            return _deviceKeys.Contains(key);
    }

    /// <summary>Canonical string form of a setting value for persistence (device store).
    /// Strings as-is, primitives invariant-formatted, entities as JSON.</summary>
    private static string SerializeSettingValue<T>(T value)
    {
        if (value == null) return "";
        if (value is string s) return s;
        // Only primitives are formatted here; decimal is not primitive and goes to JSON (1.5m
        // gives 1.5). A double 3.5 always gives "3.5", never a culture's "3,5".
        if (value is IFormattable f && value.GetType().IsPrimitive)
            return f.ToString(null, CultureInfo.InvariantCulture);
        return JsonConvert.SerializeObject(value);
    }

    public SettingsService(
        EventManagementService eventManagementService,
        IUserPreferenceRepository userPreferenceRepository,
        IDeviceSettingsStore? deviceStore = null)
    {
        _deviceStore = deviceStore;

        _eventManagementService = eventManagementService;
        _userPreferenceRepository = userPreferenceRepository;

        // Imports are diffed against the old list, while a change of current event rebinds the
        // cache wholesale.
        _eventManagementService.EventUpdateCompleted += _eventManagementService_EventImportCompleted;
        _eventManagementService.CurrentEventChanged += EventManagementService_EventChanged;
    }

    public void SetUserPrefKeys(List<string> userPrefKeys)
    {
        _userPrefKeys = userPrefKeys;
    }

    public void SetUserPrivateKeys(List<string> userPrivateKeys)
    {
        // Copies the list and turns null into an empty list before handing it to the event
        // service.
        _userPrivateKeys = userPrivateKeys?.ToList() ?? new List<string>();
        _eventManagementService.SetDevicePrivateSettingsKeys(_userPrivateKeys);
    }

    public List<string> GetUserPrivateKeys()
    {
        // Returns a copy, so callers cannot change the stored keys.
        return _userPrivateKeys.ToList();
    }

    /// <summary>Backing setting list, with invalidation for external event swaps: rebinds from the current event whenever its LocalId differs (including first access).</summary>
    private List<SettingEntry>? CurrentSettingsLocked()
    {
        var current = _eventManagementService.CurrentEvent;
        // Example: cached for LocalId 3, current now 5, so it rebinds. If the current event
        // becomes null while a list is cached, the old list is kept. With nothing cached and no
        // event, it gets a new empty list bound to no event and id -1.
        if (settings == null || (current != null && current.LocalId != _settingsEventLocalId))
        {
            settings = current?.Settings ?? new();
            _settingsEventLocalId = current?.LocalId ?? -1;
        }

        return settings;
    }

    private void _eventManagementService_EventImportCompleted(object? sender, EventLocalEntity? e)
    {
        var newSettings = _eventManagementService?.CurrentEvent?.Settings;
        // Nothing happens when there is no current event or it has no Settings.
        if (newSettings == null)
            return;

        var changes = new List<(string key, string? oldValue, string? newValue)>();
        _eventManagementService.WithCurrentEventSettings(() =>
        {
            var oldSettings = settings;
            settings = newSettings;
            _settingsEventLocalId = _eventManagementService.CurrentEvent?.LocalId ?? -1;

            if (oldSettings != null)
            {
                // Only keys in the old list are compared. A key added by the import is not
                // reported, and a key it removed is reported with a null value. Example: old
                // Volume=5, new Volume=7 gives (Volume, 5, 7).
                foreach (var oldSetting in oldSettings)
                {
                    var newSetting = newSettings.Find(x => x.Key == oldSetting.Key);
                    if (oldSetting.Value != newSetting?.Value)
                        changes.Add((oldSetting.Key, oldSetting.Value, newSetting?.Value));
                }
            }
        });

        // Notifications run after the WithCurrentEventSettings callback returns, so subscribers
        // that read values back do not run inside it.
        foreach (var (key, _, newVal) in changes)
        {
            NotifySettingChanged(key);
            AnyValueChanged?.Invoke(this, new SettingValueChangedEventArgs(key, newVal));
        }

        if (changes.Count > 0)
            ExternalSettingsRefreshed?.Invoke(this, EventArgs.Empty);
    }

    public async Task SaveSettingAsync<T>(string key, T value)
    {
        // Device-local keys persist to the device store (immediately, no event-DB touch) and never
        // enter the event entry list or shared user preferences. They still fire AnyValueChanged so
        // subscribing pages update exactly as for shared settings.
        if (IsDeviceSettingKey(key))
        {
            _deviceStore!.Set(key, SerializeSettingValue(value));
            NotifySettingChanged(key);
            AnyValueChanged?.Invoke(this, new SettingValueChangedEventArgs(key, value));
            return;
        }

        // With no current event a shared save is dropped silently, while RemoveSettingAsync throws
        // in that case.
        if (_eventManagementService.CurrentEvent == null)
            return;

        var isUserPref = _userPrefKeys.Contains(key, StringComparer.OrdinalIgnoreCase);

        // Records the static type T, not the runtime type: SaveSettingAsync<object>(k, 5) stores
        // System.Object.
        var typeName = typeof(T).FullName ?? typeof(T).Name;

        string valueString;
        // Uses the same string rules as SerializeSettingValue, so both stores hold the same text
        // for a value.
        if (value is null)
        {
            valueString = string.Empty;
        }
        else switch (value)
        {
            case string s:
                valueString = s;
                break;
            case IFormattable f when value.GetType().IsPrimitive:
                valueString = f.ToString(null, CultureInfo.InvariantCulture);
                break;
            default:
                valueString = JsonConvert.SerializeObject(value);
                break;
        }

        _eventManagementService.WithCurrentEventSettings(() =>
        {
            // Called only to rebind the cache, so settings is non-null for the Find below.
            CurrentSettingsLocked();
            // The lookup is ordinal; if the key occurs twice, only the first entry is replaced.
            var entry = settings.Find(x => x.Key == key);

            if (entry == null)
            {
                settings.Add(new SettingEntry
                {
                    Key = key,
                    Value = valueString,
                    Type = typeName,
                });
            }
            else
            {
                // A new entry in the old one's place: the event's stored list (the last save's snapshot) holds
                // the same entries, and a change made in place would reach it, and the cloud, before a key
                // added just before it, which reaches it only with the debounced save below.
                settings[settings.IndexOf(entry)] = new SettingEntry
                {
                    Key = key,
                    Value = valueString,
                    Type = typeName,
                };
            }
        });

        if (isUserPref)
        {
            // Preferences get the same string form, so the GetValue fallback parses it the same
            // way.
            _userPreferenceRepository.Set(key, valueString);
        }

        NotifySettingChanged(key);
        AnyValueChanged?.Invoke(this, new SettingValueChangedEventArgs(key, value));
        // Returns before the event is saved; the write happens later on the thread pool.
        UpdateEventSettings();
    }

    private void UpdateEventSettings()
    {
        List<SettingEntry>? snapshot = null;
        CancellationTokenSource? cts = null;
        _eventManagementService.WithCurrentEventSettings(() =>
        {
            // Cancelling makes an earlier save still in its delay throw TaskCanceledException and
            // skip its write.
            _saveSettingsCts?.Cancel();
            cts = _saveSettingsCts = new CancellationTokenSource();
            // Copies the list, not the entries; a save replaces an entry rather than editing it, so a
            // snapshot keeps the values it was taken with.
            snapshot = CurrentSettingsLocked().ToList();
        });

        // Example: three saves 50 ms apart produce one SetNewSettings call, 200 ms after the
        // third.
        _ = Task.Run(async () =>
        {
            try
            {
                // Waits on the locally captured token, so a later replacement of the field does
                // not change which save this task belongs to.
                await Task.Delay(200, cts!.Token);
                _eventManagementService.SetNewSettings(snapshot!);
            }
            catch (TaskCanceledException) { /* no-op */ }
        });
    }

    public T? GetValue<T>(string key)
    {
        // Case-sensitive name tests: "WelcomeText" and "GeneralLogo" match, "welcometext" does
        // not. The flag only matters for string reads, where an empty or null value becomes ""
        // instead of null.
        var isUiText =
            key?.Contains("Text") == true
         || key?.Contains("Title") == true
         || key?.Contains("Desc") == true
         || key?.StartsWith("General") == true
         || key?.StartsWith("Sharing") == true
         || key?.StartsWith("ShootingScreen") == true
         || key?.StartsWith("Payment") == true
         || key?.Contains("ProductName") == true
         || key?.Contains("ProductSubtitle") == true;

        // Device-local keys are read from the device store only; they never fall through to the
        // event list or user preferences.
        SettingEntry? found;
        if (IsDeviceSettingKey(key))
        {
            var raw = _deviceStore!.Get(key);
            // A key unset on this device gives default(T), for example 0 for int or null for
            // string.
            if (raw == null) return default;
            found = new SettingEntry { Key = key, Value = raw, Type = typeof(T).FullName ?? typeof(T).Name };
        }
        else
        {
            // With no current event, shared keys read as default even when preferences hold them.
            if (_eventManagementService.CurrentEvent == null) return default;

            // Search current Event (copy to avoid race conditions)
            found = _eventManagementService.WithCurrentEventSettings(() =>
            {
                CurrentSettingsLocked();
                return settings.Find(x => x.Key == key);
            });

            // Fallback to prefs
            if (found == null)
            {
                var pref = _userPreferenceRepository.Get(key);
                // A key absent from preferences reads as default even though Get was called first.
                if (!_userPreferenceRepository.ContainsKey(key))
                    return default; // nothing anywhere

                // Example: "GeneralTitle" stored as "" reads as "" for string, while "Volume"
                // stored as "" reads as default.
                if (string.IsNullOrEmpty(pref) && typeof(T) == typeof(string) && isUiText)
                    return (T)(object)"";
                if (string.IsNullOrEmpty(pref))
                    return default;

                // Wraps the preference in a temporary entry so it passes through the same
                // conversion as event values.
                found = new SettingEntry { Key = key, Value = pref, Type = typeof(T).FullName ?? typeof(T).Name };
            }
        }

        try
        {
            // string
            if (typeof(T) == typeof(string))
            {
                var s = found.Value;
                // A UI-text entry with a null value falls back to preferences; if they lack the
                // key, null is returned.
                if (isUiText && s == null)
                {
                    var pref = _userPreferenceRepository.Get(key);
                    if (_userPreferenceRepository.ContainsKey(key))
                        return (T)(object)(pref ?? "");
                }
                return (T?)(object?)found.Value;
            }

            // primitives (bool, int, double, decimal, etc.)
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            if (target.IsPrimitive || target == typeof(decimal))
                return (T)Convert.ChangeType(found.Value, target, CultureInfo.InvariantCulture);

            // Enum types
            if (target.IsEnum)
            {
                // Accepts a case-matching name or numeric text.
                if (Enum.TryParse(target, found.Value, out var enumVal))  // fast path: raw enum text
                    return (T)enumVal;

                var raw = found.Value?.Trim();
                if (!string.IsNullOrEmpty(raw) && raw.StartsWith("{") && raw.EndsWith("}"))
                {
                    // JSON picker form: only its Value field is parsed as the enum name.
                    var picker = JsonConvert.DeserializeObject<PickerEntry>(raw);
                    if (picker != null && Enum.TryParse(target, picker.Value, out var parsed))
                        return (T)parsed;
                }

                return default; // fallback if no valid parse
            }

            // Picker entry type
            if (typeof(T) == typeof(PickerEntry))
            {
                var raw = found.Value?.Trim();
                // Plain (non-JSON) value → treat it as both Value and DisplayText
                if (!string.IsNullOrEmpty(raw) && !(raw.StartsWith("{") && raw.EndsWith("}")))
                    return (T)(object)new PickerEntry { DisplayText = raw, Value = raw };
            }

            // Empty raw value → no setting
            if (string.IsNullOrEmpty(found.Value))
                return default;

            // ---- JSON for complex / reference types ----

            // Trim whitespace and check if the value looks like valid JSON (single object, array or string)
            var jsonVal = found.Value.Trim();

            // Only text wrapped in {}, [] or double quotes is deserialized. Any other text yields
            // default.
            if ((!jsonVal.StartsWith("{") || !jsonVal.EndsWith("}")) &&
                (!jsonVal.StartsWith("[") || !jsonVal.EndsWith("]")) &&
                (!jsonVal.StartsWith("\"") || !jsonVal.EndsWith("\"")))
            {
                // Not valid single-object, array or string JSON → no usable value
                return default;
            }

            // Example: [1,2] for List<int> deserializes, while a bare 12 for a non-primitive T
            // returned default above.
            return JsonConvert.DeserializeObject<T>(jsonVal);
        }
        catch (Exception)
        {
            // Any conversion or JSON error yields default instead of reaching the caller.
            return default; // fallback on any parse failure
        }
    }


    public bool HasSetting(string key)
    {
        // Device keys are not consulted here.
        if (_eventManagementService.CurrentEvent == null) return false;

        if (_eventManagementService.WithCurrentEventSettings(() => CurrentSettingsLocked().Any(x => x.Key == key))) return true;

        // A preference with an empty value counts as absent, unlike GetValue, which checks
        // ContainsKey.
        return !string.IsNullOrEmpty(_userPreferenceRepository.Get(key));
    }

    public async Task RemoveSettingAsync(string key, bool removeFromUserPreferences = false)
    {
        if (_eventManagementService.CurrentEvent == null)
        {
            throw new EventNotSetException();
        }
            
        var removed = false;
        _eventManagementService.WithCurrentEventSettings(() =>
        {
            var entries = CurrentSettingsLocked();
            if (entries != null)
            {
                var entry = entries.Find(x => x.Key == key);
                if (entry != null)
                {
                    // settings is the same list that CurrentSettingsLocked just returned; only the
                    // first matching entry is removed.
                    settings.Remove(entry);
                    removed = true;
                }
            }
        });

        if (removeFromUserPreferences)
        {
            _userPreferenceRepository.Remove(key);
        }

        // Saves immediately even if nothing was removed, and takes in any edits from a cancelled
        // debounced save.
        await ForceSaveAsync();

        if (removed)
            AnyValueChanged?.Invoke(this, new SettingValueChangedEventArgs(key, null));
    }

    public IEnumerable<string> GetAllKeys()
    {
        if (_eventManagementService.CurrentEvent == null)
            return Enumerable.Empty<string>();

        return _eventManagementService.WithCurrentEventSettings(
            () => CurrentSettingsLocked().Select(x => x.Key).ToList());
    }

    public async Task ClearAllSettingsAsync(bool clearUserPreferences = false)
    {
        if (_eventManagementService.CurrentEvent == null)
        {
            throw new EventNotSetException();
        }

        // Empties the event's list in place and raises no change notifications.
        _eventManagementService.WithCurrentEventSettings(() => CurrentSettingsLocked().Clear());

        if (clearUserPreferences)
        {
            // Clears the whole preference repository, not only this event's keys.
            _userPreferenceRepository.Clear();
        }

        await ForceSaveAsync();
    }

    public async Task ForceSaveAsync()
    {
        if (_eventManagementService.CurrentEvent == null)
        {
            throw new EventNotSetException();
        }

        List<SettingEntry>? snapshot = null;
        _eventManagementService.WithCurrentEventSettings(() =>
        {
            _saveSettingsCts?.Cancel();
            _saveSettingsCts = null;
            // The snapshot includes edits whose debounced save was just cancelled, so they are
            // written here.
            snapshot = CurrentSettingsLocked()!.ToList();
        });

        _eventManagementService.SetNewSettings(snapshot!);
    }

    private void DebounceTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Passes the cached list itself to SetNewSettings rather than a copy.
        _eventManagementService.SetNewSettings(settings);
    }

    private void EventManagementService_EventChanged(object? sender, EventLocalEntity? e)
    {
        // A null event means the selection was cleared.
        var cleared = e == null;
        List<SettingEntry>? snapshot = null;
        _eventManagementService.WithCurrentEventSettings(() =>
        {
            if (cleared)
            {
                // Copies the old keys before the cache is dropped so each can be reported with a
                // null value.
                snapshot = settings?.ToList();
                settings = null;
                _settingsEventLocalId = -1;
            }
            else
            {
                // Binding the cache and its id here means the next CurrentSettingsLocked keeps
                // this list.
                settings = e!.Settings;
                _settingsEventLocalId = e.LocalId;
                snapshot = settings?.ToList();
            }
        });

        if (snapshot != null)
        {
            // Announces every key of the new event, not only those that differ, and says nothing
            // of keys found only in the old event.
            foreach (var changedSetting in snapshot)
            {
                NotifySettingChanged(changedSetting.Key);
                AnyValueChanged?.Invoke(this, new SettingValueChangedEventArgs(changedSetting.Key, cleared ? null : changedSetting.Value));
            }
        }
    }

    public void SubscribeToSettingChange(string key, Action callback)
    {
        if (!_settingChangedSubscribers.TryGetValue(key, out var list))
        {
            list = new List<Action>();
            _settingChangedSubscribers[key] = list;
        }
        // Delegate equality counts the same method on the same target as a duplicate.
        if (!list.Contains(callback))
        {
            list.Add(callback);
        }
    }

    private void NotifySettingChanged(string key)
    {
        if (_settingChangedSubscribers.TryGetValue(key, out var list))
        {
            // Iterates a copy so a callback can subscribe during notification without breaking the
            // loop.
            foreach (var callback in list.ToList())
            {
                try
                {
                    // Exceptions from a callback are swallowed so the remaining subscribers and
                    // the caller still run.
                    callback();
                }
                catch
                {
                }
            }
        }
    }

    public bool IsEventSelected()
    {
        return _eventManagementService?.CurrentEvent != null;
    }

    public EntityDbInfo GetEventDbInfo()
    {
        // With no event selected, the local id is -1 and the cloud id is null.
        var finalDbInfo = new EntityDbInfo(-1, _eventManagementService?.CurrentEvent?.CloudId, null);
        if (_eventManagementService?.CurrentEvent != null)
        {
            finalDbInfo = new EntityDbInfo(_eventManagementService.CurrentEvent.LocalId, _eventManagementService?.CurrentEvent?.CloudId, null);
        }
        return finalDbInfo;
    }
}
