using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

public sealed class ScreenTextsOptions
{
    /// <summary>
    /// Resource that supplies the fallback text when the admin setting is blank.
    /// </summary>
    public required string ResourceKey { get; init; }

    public required Func<IReadOnlyDictionary<string, string>> PlaceholderProvider { get; init; }
}

/// <summary>
/// InApp ekranlarının metin anahtarlarından çözücüsü.
/// Sıra: ayar kaydı (admin yazdı) → caller'ın verdiği
/// <see cref="LocalizationService"/> kaynak anahtarı.
///
/// Kaynak anahtarı caller'dan gelir çünkü farklı ekranlar farklı ana kaynaklara yaslanıyor.
/// Burada hardcode etmek anlam taşımıyor — caller'ın söylediği kaynak yeterli.
///
/// <para><b>Placeholder pattern:</b> Metinlerdeki <c>{Token}</c> biçimindeki yer tutucuları
/// caller <see cref="ScreenTextsOptions.PlaceholderProvider"/> ile sağlar. Çözücü
/// string'i cache'lemeden her <see cref="this[string]"/> çağrısında güncel sağlayıcıdan
/// değiştirir; sağlayıcının değerleri değişince sonraki okumada otomatik olarak
/// hesaba katılır.</para>
/// </summary>
public sealed class ScreenTexts
{
    private readonly ISettingsService _settings;
    private readonly ScreenTextsOptions _options;

    public ScreenTexts(ISettingsService settings, ScreenTextsOptions options)
    {
        _settings = settings;
        _options = options;
    }

    /// <summary>Yer tutucuları placeholder sağlayıcıyla doldurur.</summary>
    public string this[string key] => Fill(Raw(key));

    /// <summary>Yer tutucuları doldurmadan ham değer döner.</summary>
    public string Raw(string key)
    {
        // Blank or whitespace admin text counts as unset and falls back to the resource string
        // under the same key.
        var stored = _settings.GetValue<string?>(key);
        return !string.IsNullOrWhiteSpace(stored)
            ? stored
            : LocalizationService.GetValue(key, _options.ResourceKey);
    }

    /// <summary>Sağlanan placeholder map'iyle metni doldurur; placeholder yoksa input aynen döner.</summary>
    public string Fill(string text)
    {
        // Skips calling the provider when the text has no '{'.
        if (string.IsNullOrEmpty(text) || !text.Contains('{')) return text;

        var map = _options.PlaceholderProvider();
        // Replaces exact "{Token}" matches ordinally, in map order. Unknown tokens stay as literal
        // text, and a value that itself contains "{Token}" may be replaced by a later entry.
        foreach (var (token, value) in map)
            text = text.Replace("{" + token + "}", value, StringComparison.Ordinal);

        return text;
    }
}
