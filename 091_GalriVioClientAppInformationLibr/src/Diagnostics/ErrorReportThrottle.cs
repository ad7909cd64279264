using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace GalriVio.Client.AppInformationLibrary.Diagnostics;

/// <summary>
/// Otomatik hata raporlarına hız sınırı:
/// imza (istisna tipi zinciri + hata noktası, ya da normalize edilmiş mesaj) başına en çok <see cref="MaxPerKey"/> kez
/// VE saatte en çok <see cref="MaxPerHour"/> toplam rapor gönderilir — geri kalanı düşürülür.
/// Bozulan API'ler/bağlantılar aynı hatayı binlerce kez raporlayıp kotayı hızla tüketmesin diye.
/// </summary>
public static class ErrorReportThrottle
{
  /// <summary>Aynı hata imzasından en çok kaç kez rapor edilsin.</summary>
  public static int MaxPerKey { get; set; } = 5;

  /// <summary>Saatte toplam en çok kaç hata raporu gitsin (pencere: ilk rapordan itibaren bir saat). 0 = sınırsız (kapatır).</summary>
  public static int MaxPerHour { get; set; } = 20;

  /// <summary>Düşürülen rapor sayısı (tanılama için).</summary>
  public static long DroppedCount => Interlocked.Read(ref _dropped);

  /// <summary>true = raporla, false = düşür.</summary>
  public static bool Allow(Exception? exception, string? message = null)
  {
    try
    {
      // When an exception is given, only the exception signature is used and the message is
      // ignored.
      var key = exception != null ? ExceptionKey(exception) : MessageKey(message);
      if (key == null)
      {
        // İstisna/mesaj yok — yalnız saatlik sınır
        return AllowHourly();
      }

      // Counts never reset, so a signature past MaxPerKey stays dropped for the whole process. The
      // dictionary keeps one entry per distinct signature.
      var count = _counts.AddOrUpdate(key, 1, (_, c) => c + 1);
      if (count <= MaxPerKey)
      {
        // İmza sınırı dolmasa da saatlik toplam bütçe aşılmasın
        if (!AllowHourly())
        {
          // The per-key count has already been incremented, so a report dropped by the hourly
          // budget still uses up one of its MaxPerKey slots.
          _ = Interlocked.Increment(ref _dropped);
          return false;
        }

        return true;
      }

      var dropped = Interlocked.Increment(ref _dropped);

      // İlk aşımda ve her 1000 düşürmede bir trace'e not düş.
      if (count == MaxPerKey + 1 || dropped % 1000 == 0)
      {
        Trace.WriteLine($"[ERRTHROTTLE] dusuruldu key={key} n={count} toplamDusen={dropped}");
      }

      return false;
    }

    catch
    {
      return true;  // sınır hatası raporlamayı engellemesin
    }
  }

  // Saatlik toplam sınır: imza bazlı sınır tek başına yetersiz — çok sayıda farklı imza
  // olduğunda toplam rapor sayısı yine patlar.
  private static readonly object _hourLock = new();
  private static DateTime _hourStartUtc = DateTime.MinValue;
  private static int _hourCount;

  private static bool AllowHourly()
  {
    if (MaxPerHour <= 0)
    {
      return true;
    }

    lock (_hourLock)
    {
      var now = DateTime.UtcNow;
      // This is a fixed window, not a sliding one. It opens at the first report after the previous
      // window expired, and DateTime.MinValue makes the first call open one.
      if (now - _hourStartUtc >= TimeSpan.FromHours(1))
      {
        _hourStartUtc = now;
        _hourCount = 0;
      }

      // Rejected calls are counted too, so the MaxPerHour + 1 check below traces only once per
      // window.
      _hourCount++;
      if (_hourCount <= MaxPerHour)
      {
        return true;
      }

      if (_hourCount == MaxPerHour + 1)
      {
        Trace.WriteLine($"[ERRTHROTTLE] saatlik toplam sinir ({MaxPerHour}) asildi, bu saat dusuruluyor");
      }

      return false;
    }
  }

  private static readonly ConcurrentDictionary<string, int> _counts = new();
  /// <summary>
  /// Runs of six or more hex characters are tried first, then any digit run. "id 12ab34ef at 7"
  /// becomes "id # at #".
  /// </summary>
  private static readonly Regex _variablePart = new(@"[0-9a-fA-F]{6,}|\d+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
  private static long _dropped;

  /// <summary>İstisna tipi zinciri + zincirdeki en iç istisnanın hata noktası (TargetSite) — aynı tip farklı kodda
  /// farklı imza olsun.</summary>
  private static string ExceptionKey(Exception ex)
  {
    var sb = new StringBuilder();
    Exception? cur = ex, last = ex;
    while (cur != null)
    {
      if (sb.Length > 0)
      {
        _ = sb.Append('>');
      }

      _ = sb.Append(cur.GetType().FullName);
      last = cur;
      cur = Next(cur);
    }

    // Uses the innermost exception's TargetSite. If it is null, the key ends in "@.".
    var site = last.TargetSite;
    return sb.Append('@').Append(site?.DeclaringType?.FullName).Append('.').Append(site?.Name).ToString();
  }

  private static Exception? Next(Exception e)
  {
    // For an AggregateException, only the first inner exception is followed.
    return e is AggregateException ae && ae.InnerExceptions.Count > 0 ? ae.InnerExceptions[0] : e.InnerException;
  }

  /// <summary>Mesaj imzası: ilk 200 karakter, sayılar ve hex dizileri "#" ile değiştirilerek
  /// (değişken kısımlar aynı imzaya düşsün). Boş mesajda null.</summary>
  private static string? MessageKey(string? message)
  {
    if (string.IsNullOrWhiteSpace(message))
    {
      return null;
    }

    // Truncation happens before replacement, so two messages differing only after character 200
    // share a signature.
    var prefix = message.Length > 200 ? message[..200] : message;
    return "msg:" + _variablePart.Replace(prefix, "#");
  }
}
