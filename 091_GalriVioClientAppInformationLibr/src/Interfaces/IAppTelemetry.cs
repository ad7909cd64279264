using System.Threading.Tasks;

#pragma warning disable S6605

namespace GalriVio.Client.AppInformationLibrary.Interfaces;

public interface IAppTelemetry
{
  /// <summary>Bilgi amaçlı olay (feature usage). Hata değil.</summary>
  void Event(string name);

  /// <summary>Sonraki tüm kayıtlara ekstra etiket (memory/os/device vb.).</summary>
  void Set(string key, string value);

  /// <summary>Kullanıcı oturum açtığında/çıktığında — bir kısayol.</summary>
  void Identify(string customId, string friendlyName);

  /// <summary>Mesaj + etiket.</summary>
  void Log(string message, params (string Key, object? Value)[] attributes);

  /// <summary>JS runtime'ı telemetriye bağlar.</summary>
  void AttachJsRuntime(object js);

  void DetachJsRuntime();

  /// <summary>Yeni UI sürümü işareti (swap tetikleyicisi).</summary>
  System.Threading.Tasks.Task SignalShellSwapAsync();

  /// <summary>
  /// Default interface method that ignores the runtime object and calls the parameterless
  /// DetachJsRuntime. Implementers only need to provide that one.
  /// </summary>
  public void DetachJsRuntime(object js)
  {
    DetachJsRuntime();
  }
}
