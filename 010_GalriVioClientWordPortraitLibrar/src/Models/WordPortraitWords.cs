using GalriVio.WordPortraitLibrary.Core.Models; // WordPortraitFontCatalog

namespace GalriVio.Client.WordPortraitLibrary.Models;

/// <summary>
/// Kelime girdisi yardımcıları (UI + istek oluşturma). Kelimeler katman ayarında düz metin olarak
/// girilir (Settings UI'daki "Words" alanı).
/// Boşluk, sekme, virgül, noktalı virgül ve satır sonu kelime ayırıcı kabul edilir.
/// </summary>
public static class WordPortraitWords
{
    /// <summary>
    /// Example: "sun, sea;\r\nsky" gives ["sun", "sea", "sky"]. Runs of separators produce no empty
    /// words.
    /// </summary>
    static readonly char[] Separators = [' ', '\t', ',', ';', '\r', '\n'];

    /// <summary>Serbest metni kelime listesine ayırır (boşları atar, trim eder).</summary>
    public static List<string> Split(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return [];

        return text.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.Trim())
            .Where(w => w.Length > 0)
            .ToList();
    }

    /// <summary>Engine'e bilinmeyen bir font adı gitmesin: boş ya da katalogda olmayan ad
    /// önerilen ilk fonta düşer.</summary>
    public static string EnsureKnownFont(string? fontName)
    {
        // Example: null, "  " or a name the catalog does not know all return Recommended[0].
        return string.IsNullOrWhiteSpace(fontName) || !WordPortraitFontCatalog.IsKnown(fontName)
            ? WordPortraitFontCatalog.Recommended[0]
            : fontName!;
    }

    /// <summary>Kelimeyi, listede (büyük/küçük harf duyarsız) en az belirtilen sayıda geçecek
    /// kadar ekler; zaten yeterince geçiyorsa ekleme yapmaz.</summary>
    public static List<string> Emphasize(IEnumerable<string>? words, string word, int times)
    {
        // The input is copied, so the caller's sequence is never changed.
        var list = words?.ToList() ?? [];
        // A blank word or a count of 1 or less returns the copy unchanged.
        if (string.IsNullOrWhiteSpace(word) || times <= 1)
            return list;

        // Example: ["Sun", "sea"] with "sun" and 3 finds one match and appends "sun" twice at the
        // end.
        var count = list.Count(w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase));
        for (int i = count; i < times; i++)
            list.Add(word);
        return list;
    }
}
