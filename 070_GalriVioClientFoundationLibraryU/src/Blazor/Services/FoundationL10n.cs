using System;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Texts of the foundation components (<c>@L10n["Close"]</c>), read from the "Settings" resource.
/// CultureChanged: LocalizationService.CultureChanged → re-read when the language flips.
/// </summary>
public class FoundationL10n
{
    public event Action? CultureChanged;

    public FoundationL10n()
    {
        // The static event holds a reference to this instance from here on.
        LocalizationService.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged(object? sender, EventArgs e) => CultureChanged?.Invoke();

    public string this[string key] => LocalizationService.GetValue(key, "Settings");
}
