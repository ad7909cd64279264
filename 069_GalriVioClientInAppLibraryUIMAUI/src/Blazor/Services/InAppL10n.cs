using ResLoc = GalriVio.Client.LocalizationLibrary.UI.MAUI.Services.LocalizationService;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// InApp ekranlarının <c>{L10n["…"]}</c> / <c>{L10n.F("…", args)}</c> çözücüsü.
/// Dil değişince aboneler yeniden çizilir.
/// </summary>
public class InAppL10n
{
    public event Action? CultureChanged;

    public InAppL10n()
    {
        // Subscribes to a static event and never unsubscribes, so the static event keeps this
        // instance alive for the life of the process.
        ResLoc.CultureChanged += OnCultureChanged;
    }

    private void OnCultureChanged(object? sender, EventArgs e) => CultureChanged?.Invoke();

    /// <summary>
    /// Every key is read from the "Settings" resource; F uses the same resource.
    /// </summary>
    public string this[string key] => ResLoc.GetValue(key, "Settings");

    public string F(string key, params object[] args)
    {
        var text = ResLoc.GetValue(key, "Settings");
        try
        {
            return string.Format(text, args);
        }
        catch
        {
            // Şablon argümanlara uymadıysa metni ham ver.
            return text;
        }
    }
}
