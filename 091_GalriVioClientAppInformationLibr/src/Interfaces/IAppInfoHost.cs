namespace GalriVio.Client.AppInformationLibrary.Interfaces;

/// <summary>
/// Uygulama bilgisi servisinin UI host'u ile haberleşmesi için (App implement eder).
/// Versiyon bilgisi alındığında host'a bildirilir; zorunlu güncelleme gerektiğinde host'tan istenir.
/// </summary>
public interface IAppInfoHost
{
  /// <summary>
  /// Uygulama bilgisi (versiyon) raporlandığında tetiklenir.
  /// </summary>
  event EventHandler<string>? AppInfoVersionReported;

  /// <summary>
  /// Zorunlu güncelleme istenir.
  /// </summary>
  void RequestForceUpdate();
}
