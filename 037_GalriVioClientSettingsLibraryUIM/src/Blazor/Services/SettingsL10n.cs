using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using System;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Settings page strings from the Settings resource; other resources can be requested per call.
///
/// CultureChanged: LocalizationService.CultureChanged → rebind when language flips.
/// </summary>
public class SettingsL10n
{
    public event Action CultureChanged;

    public SettingsL10n()
    {
        // The static event holds a reference to this instance from here on.
        LocalizationService.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// LocalizationService.CultureChanged → CultureChanged.
    /// </summary>
    /// <param name="sender">Event source (unused).</param>
    /// <param name="e">Event args (unused).</param>
    private void OnCultureChanged(object sender, System.EventArgs e)
    {
        // Forwards without sender or args, so listeners must re-read every string they show.
        CultureChanged?.Invoke();
    }

    /// <summary>
    /// Settings page copy, Settings.resx only.
    /// </summary>
    /// <param name="key">Resource key.</param>
    public string this[string key] => LocalizationService.GetValue(key, "Settings");

    /// <summary>
    /// Left nav tab labels (Tab_Media etc.).
    /// Falls back to Settings when resource empty.
    /// </summary>
    /// <param name="key">Tab_* key.</param>
    /// <param name="resource">Resource name (empty = Settings).</param>
    public string Tab(string key, string resource) =>
        string.IsNullOrEmpty(resource) ? LocalizationService.GetValue(key, "Settings") : LocalizationService.GetValue(key, resource);

    /// <summary>
    /// Reusable copy from another resource (Common, etc.).
    /// Falls back to Settings when resource null/empty or key missing there.
    /// </summary>
    /// <param name="key">Resource key.</param>
    /// <param name="resource">Resource name or null for shared Settings.</param>
    public string Text(string key, string resource)
    {
        if (string.IsNullOrEmpty(resource))
        {
            return LocalizationService.GetValue(key, "Settings");
        }

        // A missing translation comes back as the key itself —
        // fall back to Settings.resx instead of rendering the raw key name.
        var value = LocalizationService.GetValue(key, resource);
        // Missing is detected as empty or ordinally equal to the key. A real translation identical
        // to its key also falls back to Settings.
        return string.IsNullOrEmpty(value) || string.Equals(value, key, System.StringComparison.Ordinal)
            ? LocalizationService.GetValue(key, "Settings")
            : value;
    }

    /// <summary>
    /// Formatted string from Settings resource.
    /// </summary>
    /// <param name="key">Resource key.</param>
    /// <param name="args">Format args.</param>
    public string F(string key, params object[] args)
    {
        var format = LocalizationService.GetValue(key, "Settings");
        try
        {
            // If the args do not fit the template's placeholders, the unformatted template is
            // returned instead of throwing.
            return string.Format(format, args);
        }
        catch
        {
            return format;
        }
    }

    /// <summary>
    /// Current UI language as ISO 2-letter code in uppercase.
    /// </summary>
    public string CurrentLanguageCode => LocalizationService.Instance?.TwoLetterISOLanguageName?.ToUpper() ?? "EN";
}
