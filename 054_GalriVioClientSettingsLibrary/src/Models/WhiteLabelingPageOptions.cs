namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Beyaz Etiketleme (Bekleme + Footer) ortak sayfa kisitlari ve yazi anahtarlari.
/// </summary>
public class WhiteLabelingPageOptions
{
    /// <summary>CLS, Waiting veya Footer (rapor/ayar tarafi).</summary>
    public string TextResource { get; init; }

    /// <summary>
    /// Init-only options: values are fixed once the object is constructed.
    /// </summary>
    public bool ShowMicrositeTab { get; init; } = true;

    /// <summary>
    /// Relative image path for the microsite preview, shown at the aspect ratio below.
    /// </summary>
    public string MicrositePreviewImage { get; init; } = "img/result.jpg";

    /// <summary>3:4 (768/1024) ile demo resmin kare alinmasini onler.</summary>
    public string MicrositePreviewAspectRatio { get; init; } = "3/4";

    /// <summary>Placeholder varsayilan metin cumlesi icin (TextResource ile CLS/Waiting/Footer).</summary>
    public string DomainDescTextKey { get; init; } = "YourDomainAddressDescGeneric";

    public string AppNamePlaceholder { get; init; } = "AI Photo Booth Pro";
}
