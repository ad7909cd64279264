using System.Diagnostics;

namespace GalriVio.Client.RoboticsLibrary.Abstractions.Networking;

/// <summary>
/// Bağlantı döngüsünün ardışık başarısız denemelerini sayar ve iz günlüğünü sade tutar: bir serinin
/// ilk hatası ve hata değişince yazılır, aynı hata tekrarlarken yalnız her <see cref="ReportEvery"/>
/// denemede bir özet düşülür; bağlantı kurulunca seri kapanır.
/// </summary>
public sealed class ConnectFailureStreak
{
    /// <summary>Aynı hata sürerken özet yazılan deneme aralığı.</summary>
    public const int ReportEvery = 20;

    private readonly string _prefix;
    private readonly object _lock = new();
    private int _failures;
    private string? _lastSignature;

    public ConnectFailureStreak(string prefix)
    {
        _prefix = prefix;
    }

    /// <summary>Serideki ardışık başarısız deneme sayısı.</summary>
    public int Failures
    {
        get { lock (_lock) { return _failures; } }
    }

    /// <summary>Başarısız bir bağlantı denemesini kaydeder.</summary>
    public void Failed(string target, Exception error)
    {
        string signature = target + "|" + error.GetType().Name + "|" + error.Message;
        lock (_lock)
        {
            _failures++;
            if (signature != _lastSignature)
            {
                _lastSignature = signature;
                Trace.WriteLine($"{_prefix} Bağlanılamadı: {target} — {error.GetType().Name}: {error.Message}");
            }
            else if (_failures % ReportEvery == 0)
            {
                Trace.WriteLine($"{_prefix} {target} hâlâ bağlanılamıyor ({_failures} deneme).");
            }
        }
    }

    /// <summary>Başarılı bağlantıyı kaydeder; önceki seri varsa kapandığı yazılır.</summary>
    public void Succeeded(string address)
    {
        lock (_lock)
        {
            if (_failures > 0)
            {
                Trace.WriteLine($"{_prefix} {address} bağlandı ({_failures} başarısız denemeden sonra).");
            }
            _failures = 0;
            _lastSignature = null;
        }
    }
}
