/*
 * Reports whether a failure message contains any of a fixed set of content-filter signature
 * strings, matched as case-sensitive ordinal substrings.
 */
namespace GalriVio.Client.MediaTransformersBaseLibrary.Services;

/// <summary>
/// Media Transformers'in hata metninde icerik-filtre imzasi arayan yardimci.
/// </summary>
[Obsolete("Icerik reddi artik sunucunun ContentRejected sonuc koduyla taninir (#965); hata metnine bakmayin. Bu sinif yalniz derlemesi kirilmasin diye duruyor (3.8.0.5'te kaldirilmisti, geri kondu).")]
public static class MediaTransformerFailureText
{
    private static readonly string[] ContentFilterSignatures = new[]
    {
        "(E005)",
        "flagged as sensitive",
        "PROHIBITED_CONTENT",
        "IMAGE_SAFETY",
    };

    public static bool IsContentFiltered(string? message)
    {
        // Null or empty text counts as not filtered, so a missing message can be passed directly.
        if (string.IsNullOrEmpty(message)) return false;
        // The first signature found ends the scan with true.
        foreach (var signature in ContentFilterSignatures)
        if (message!.Contains(signature, StringComparison.Ordinal)) return true;
        return false;
    }
}
