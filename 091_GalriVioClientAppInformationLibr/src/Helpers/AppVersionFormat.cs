#pragma warning disable S6605

using System.Globalization;

namespace GalriVio.Client.AppInformationLibrary.Helpers;

/// <summary>
/// Versiyon biçim yardımcıları.
/// Assembly versiyonu 4 parçalıdır (örn. 1.0.0.159), sunucudaki versiyon ise 3 parçalıdır (örn. 1.0.0).
/// Karşılaştırma daima 3 parça (Major.Minor.Build) üzerinden yapılır.
/// </summary>
public static class AppVersionFormat
{
  /// <summary>"1.0.0.159" → "1.0.0" (string overload; non-version strings unchanged).</summary>
  public static string ToThreeOctets(string? version)
  {
    // Null becomes an empty string. Whitespace-only text is returned as it is, without trimming.
    if (string.IsNullOrWhiteSpace(version))
    {
      return version ?? string.Empty;
    }

    string[] p = version.Trim().Split('.');
    // Missing or non-numeric parts count as 0, so "1.2" gives "1.2.0" and "1.2.x.7" gives "1.2.0".
    // NumberStyles.None rejects signs and inner spaces.
    int Get(int i) => i < p.Length && int.TryParse(p[i], NumberStyles.None, CultureInfo.InvariantCulture, out int v) ? v : 0;
    // The text is treated as a version only if its first part is numeric. Otherwise it comes back
    // unchanged, so "v1.2" stays "v1.2".
    return !int.TryParse(p[0], NumberStyles.None, CultureInfo.InvariantCulture, out _)
      ? version
      : $"{Get(0)}.{Get(1)}.{Get(2)}";
  }

  /// <summary>Version → "Major.Minor.Build" (null → boş).</summary>
  public static string ToThreeOctets(Version? version)
  {
    // Version.Build is -1 when it is absent. The Math.Max calls make new Version(1, 2) give
    // "1.2.0" instead of "1.2.-1".
    return version != null
      ? $"{Math.Max(version.Major, 0)}.{Math.Max(version.Minor, 0)}.{Math.Max(version.Build, 0)}"
      : string.Empty;
  }

  /// <summary>İki versiyonu 3 parça üzerinden karşılaştırır: left &lt; right ise true.</summary>
  public static bool IsLowerThan(string? left, string? right)
  {
    if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
    {
      return false;
    }

    return Version.TryParse(ToThreeOctets(left), out Version? l)
           && Version.TryParse(ToThreeOctets(right), out Version? r)
           && l < r;
  }
}
