/*
 * Builds a catalog of guest texts from registered groups, sorted by Order and then Id, and
 * resolves each text's default for a culture with an invariant fallback. Blank values and "[key]"
 * placeholders count as missing. SeedMissingAsync fills settings that are still unset on the
 * current event, and ApplyLanguageDefaultsAsync overwrites translatable texts with a new
 * language's defaults. _writeGate serializes these two writers. A change of current event starts
 * seeding.
 */
using System.Globalization;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Misafir yazı hub'ı: kayıtlı gruplardan anahtar kataloğunu kurar, varsayılan metinleri
/// çözer ve eksik yazıları mevcut etkinliğe tohumlar.
/// </summary>
public sealed class GuestTextHub
{
    private readonly ISettingsService _settingsService;
    private readonly EventManagementService _eventManagementService;
    private readonly IReadOnlyList<GuestTextGroupInfo> _groups;
    /// <summary>
    /// Keys are compared ordinally, so they are case-sensitive.
    /// </summary>
    private readonly Dictionary<string, GuestTextInfo> _bySettingKey = new(StringComparer.Ordinal);
    /// <summary>
    /// A single slot, so seeding and applying a language never interleave their saves.
    /// </summary>
    private readonly SemaphoreSlim _writeGate = new(1, 1);

    public GuestTextHub(IEnumerable<GuestTextGroupInfo> groups, ISettingsService settingsService,
        EventManagementService eventManagementService)
    {
        _settingsService = settingsService;
        _eventManagementService = eventManagementService;
        // The order decides which group wins when two groups register the same key.
        _groups = groups.OrderBy(g => g.Order).ThenBy(g => g.Id, StringComparer.Ordinal).ToList();
        foreach (var group in _groups)
            foreach (var text in group.Texts)
            {
                // İlk kayıt kazanır; çakışan anahtar uyarıyla atlanır.
                if (!_bySettingKey.TryAdd(text.SettingKey, text))
                    System.Diagnostics.Trace.WriteLine(
                        $"[GUESTTEXT] Duplicate key '{text.SettingKey}' in group '{group.Id}' — ignored, first registration wins");
            }
        _eventManagementService.CurrentEventChanged += OnCurrentEventChanged;
    }

    public IReadOnlyList<GuestTextGroupInfo> Groups => _groups;

    /// <summary>
    /// Texts that are not editable stay in the catalog but report false here.
    /// </summary>
    public bool IsGuestTextKey(string key) => key != null && _bySettingKey.TryGetValue(key, out var t) && t.Editable;

    /// <summary>
    /// Bir yazının varsayılan metni. Önce verilen kültür, sonra değişmez kültür denenir;
    /// ikisinden de metin çıkmazsa boş döner.
    /// </summary>
    public string GetDefault(string settingKey, CultureInfo culture)
    {
        if (!_bySettingKey.TryGetValue(settingKey, out var text)) return string.Empty;
        // For example, if the "de" default resolves to "[x]", the placeholder counts as missing
        // and the invariant culture is tried next.
        return Resolve(text, culture) ?? Resolve(text, CultureInfo.InvariantCulture) ?? string.Empty;
    }

    /// <summary>Uygulama dili; desteklenmiyorsa ya da okunamıyorsa İngilizce.</summary>
    public static string DetectDefaultLanguage()
    {
        // An unset preference gives "en-US", which maps to "en".
        var raw = Preferences.Get("AppLanguage", "en-US");
        try
        {
            var code = new CultureInfo(raw).TwoLetterISOLanguageName;
            // "de-DE" gives "de", which is supported. "ja-JP" gives "ja", which is not in the
            // list, so the result is "en".
            return _supportedLanguageCodes.Contains(code) ? code : "en";
        }
        catch
        {
            return "en";
        }
    }

    /// <summary>ClientLanguage okur; kayıt yoksa dil uygulama dilinden algılanır.</summary>
    public string CurrentEventLanguage()
    {
        var lang = _settingsService.GetValue<string>("ClientLanguage");
        if (!string.IsNullOrWhiteSpace(lang)) return lang;
        return DetectDefaultLanguage();
    }

    /// <summary>
    /// Kayıtlı grupların eksik yazılarını mevcut etkinliğe tohumlar.
    /// Idempotent — boş slotu doldurur, dolu slota asla dokunmaz. Etkinlik tohumlama
    /// sırasında değişirse kalan yazılar yeni etkinliğe yazılmaz.
    /// </summary>
    public async Task SeedMissingAsync()
    {
        var ev = _eventManagementService.CurrentEvent;
        // Events that are missing or not ready to use are skipped before the gate is taken.
        if (ev == null || ev.NotReadyToUse) return;
        await _writeGate.WaitAsync();
        try
        {
            var lang = _settingsService.GetValue<string>("ClientLanguage");
            if (string.IsNullOrWhiteSpace(lang))
            {
                // Etkinliğin dili kayıtlı değilse uygulama dilinden algılanıp kaydedilir.
                lang = DetectDefaultLanguage();
                // The detected language is saved, so later calls read the same value.
                await _settingsService.SaveSettingAsync("ClientLanguage", lang);
            }
            var culture = ToCulture(lang);

            var seeded = 0;
            foreach (var text in _bySettingKey.Values)
            {
                // Etkinlik değiştiyse kalan kayıtlar yeni etkinlik adına yazılmaz.
                if (!ReferenceEquals(_eventManagementService.CurrentEvent, ev))
                    return;
                if (!text.Editable || !text.SeedWhenMissing) continue;
                // Only null counts as missing. An empty string is a value, so it is never seeded
                // again.
                if (_settingsService.GetValue<string>(text.SettingKey) != null) continue;
                var value = Resolve(text, culture) ?? Resolve(text, CultureInfo.InvariantCulture);
                if (value == null) continue;
                // A save failure is not caught here. The gate is still released in finally, and
                // OnCurrentEventChanged traces the error.
                await _settingsService.SaveSettingAsync(text.SettingKey, value);
                seeded++;
            }
            if (seeded > 0) System.Diagnostics.Trace.WriteLine($"[GUESTTEXT] Seeded {seeded} missing text(s) lang={lang} event={ev.LocalId}");
        }
        finally
        {
            _writeGate.Release();
        }
    }

    public async Task ApplyLanguageDefaultsAsync(string languageCode)
    {
        var culture = ToCulture(languageCode);
        await _writeGate.WaitAsync();
        try
        {
            foreach (var text in _bySettingKey.Values)
            {
                if (!text.Editable || !text.Translatable) continue;
                var existing = _settingsService.GetValue<string>(text.SettingKey);
                // Bilerek boş bırakılan yazıya dokunulmaz.
                if (existing != null && existing.Length == 0) continue;
                var value = Resolve(text, culture);
                // Unlike seeding, there is no invariant fallback, so a text without a default in
                // this culture keeps its current value.
                if (value == null) continue;
                // A failure on one key is traced, and the loop moves on to the rest.
                try { await _settingsService.SaveSettingAsync(text.SettingKey, value); }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"[GUESTTEXT] Language apply failed for '{text.SettingKey}': {ex.GetType().Name}");
                }
            }
        }
        finally
        {
            _writeGate.Release();
        }
    }

    private async void OnCurrentEventChanged(object sender, EventLocalEntity e)
    {
        if (e == null || e.NotReadyToUse) return;
        // Yielding lets the code that raised the event finish before seeding runs. Exceptions are
        // caught below, so none escape this async void handler.
        await Task.Yield();
        try { await SeedMissingAsync(); }
        catch (Exception ex) { System.Diagnostics.Trace.WriteLine($"[GUESTTEXT] Seed failed: {ex.GetType().Name}: {ex.Message}"); }
    }

    private static string Resolve(GuestTextInfo text, CultureInfo culture)
    {
        try
        {
            var value = text.Default(culture);
            // An exception from Default also counts as having no default.
            if (string.IsNullOrWhiteSpace(value) || IsMissingKeyPlaceholder(value)) return null;
            return value;
        }
        catch { return null; }
    }

    private static CultureInfo ToCulture(string languageCode)
    {
        // A blank code becomes "en", and an invalid code falls back to "en".
        try { return new CultureInfo(string.IsNullOrWhiteSpace(languageCode) ? "en" : languageCode); }
        catch { return new CultureInfo("en"); }
    }

    // "[mustScanQrToJoin]" biçimindeki çözülmemiş anahtar yankıları varsayılan sayılmaz.
    internal static bool IsMissingKeyPlaceholder(string value) =>
        value.Length >= 3 && value[0] == '[' && value[^1] == ']';

    /// <summary>
    /// These are compared with TwoLetterISOLanguageName, so only two-letter codes match.
    /// </summary>
    private static readonly string[] _supportedLanguageCodes = ["en", "tr", "de", "fr", "es", "it", "pt", "ro", "pl", "ru", "cs"];
}
