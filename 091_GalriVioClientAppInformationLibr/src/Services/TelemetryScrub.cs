using System.Text.RegularExpressions;

namespace GalriVio.Client.AppInformationLibrary.Services;

/// <summary>
/// Hata bildirimi metni temizliği.
/// <para>
/// E-posta, token hex'i, telefon gibi PII parçaları istemciden ÇIKMADAN metin
/// seviyesinde sansürleniyor (içerik tamamen kaldırılmıyor — ilk 300 karakter
/// korunup işaretleniyor).
/// </para>
/// </summary>
public static class TelemetryScrub
{
    private static readonly Regex Email = new(@"[\w.+-]+@[\w-]+\.[\w.-]+", RegexOptions.Compiled);
    private static readonly Regex Phone = new(@"\+?\d[\d\s().-]{7,}\d", RegexOptions.Compiled);
    private static readonly Regex Token = new(@"\b[A-Fa-f0-9]{16,}\b", RegexOptions.Compiled);

    public static string Scrub(string? message)
    {
        if (string.IsNullOrEmpty(message)) return "";
        // Tokens are replaced first so that long all-digit hex runs become [token] rather than
        // [phone].
        string scrubbed = Token.Replace(message, "[token]");
        scrubbed = Email.Replace(scrubbed, "[email]");
        scrubbed = Phone.Replace(scrubbed, "[phone]");

        // The cut happens after the replacements, so placeholders count toward the limit; a
        // 350-character result becomes 300 characters plus "…".
        return scrubbed.Length <= 300 ? scrubbed : scrubbed[..300] + "…";
    }
}
