using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using System;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Serves guest-visible screen text in the current content language: the stored setting
/// value, else the hub's default for that language. Raises <see cref="Changed"/> when the
/// content language changes or a guest-text setting changes.
/// </summary>
public class ScreenPreviewTextResolver : System.IDisposable
{
    /// <summary>
    /// The custom-texts master toggle; flipping it affects every guest text.
    /// </summary>
    private const string CustomTextsToggleKey = "ScreenText";
    private readonly ISettingsService _settingsService;
    private readonly ContentL10n _contentL10n;
    private readonly GuestTextHub _hub;

    public event Action Changed;

    public ScreenPreviewTextResolver(ISettingsService settingsService, ContentL10n contentL10n, GuestTextHub hub)
    {
        _settingsService = settingsService;
        _contentL10n = contentL10n;
        _hub = hub;
        // These handlers keep this instance referenced by both services until Dispose removes
        // them.
        _contentL10n.LanguageChanged += OnContentLanguageChanged;
        _settingsService.AnyValueChanged += OnSettingChanged;
    }

    /// <summary>
    /// Effective value for a guest-text setting in the current content language: the stored
    /// value unless it is the <c>[Key]</c> missing-key placeholder, otherwise the default in
    /// the current content language.
    /// </summary>
    public string Get(string settingKey)
    {
        try
        {
            var saved = _settingsService.GetValue<string>(settingKey);
            // An empty string is served as stored. Only null or a bracketed value falls back to
            // the default.
            if (saved != null && !IsMissingKeyPlaceholder(saved))
            {
                return saved;
            }
        }
        catch
        {
            // fall through to the default
        }

        // Not configured (null) or the [Key] missing-key placeholder — serve the default
        // in the current content language.
        return _hub.GetDefault(settingKey, _contentL10n.Culture);
    }

    /// <summary>
    /// The missing-key placeholder shape: <c>[Key]</c>. A real string wrapped in brackets
    /// also matches and just serves the default.
    /// </summary>
    internal static bool IsMissingKeyPlaceholder(string value)
    {
        // "[Hi]" matches. "[]" (length 2) and "[x" do not.
        return value.Length >= 3 && value[0] == '[' && value[^1] == ']';
    }

    private void OnContentLanguageChanged()
    {
        Changed?.Invoke();
    }

    /// <summary>
    /// Raised for any setting change; re-render only for the master toggle or guest-text keys.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Changed key.</param>
    private void OnSettingChanged(System.Object sender, SettingValueChangedEventArgs e)
    {
        // Null args or a null key are ignored rather than treated as a change.
        if (e?.Key == null)
        {
            return;
        }

        // The master toggle flipping invalidates the whole set (see CustomTextsToggleKey);
        // an individual guest text changing re-renders its own label. Nothing else qualifies,
        // so unrelated settings do not trigger page re-renders.
        if (e.Key == CustomTextsToggleKey || _hub.IsGuestTextKey(e.Key))
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Unsubscribes content-language and settings event handlers.
    /// </summary>
    public void Dispose()
    {
        // Must mirror the constructor's subscriptions exactly, or the handlers stay attached.
        _contentL10n.LanguageChanged -= OnContentLanguageChanged;
        _settingsService.AnyValueChanged -= OnSettingChanged;
    }
}
