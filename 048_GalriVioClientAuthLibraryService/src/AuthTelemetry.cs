using System;

namespace GalriVio.Client.AuthLibrary.Services;

/// <summary>
/// AuthLibrary'nin Telemetry'ye derlenme bağımlılığı olmadan devreye
/// sokduğu olay kapısı. Varsayılan olarak etkisizdir; uygulama başlangıcında
/// set edilince auth olayları bu kanala düşer. Teşhis için — akışı değiştirmez.
/// </summary>
public static class AuthTelemetry
{
    /// <summary>(olayAdı, öznitelikler) → kanala düşür.</summary>
    public static Action<string, (string Key, object? Value)[]>? Sink { get; set; }

    /// <summary>
    /// Null attributes become an empty array, and any exception from the sink is swallowed so
    /// diagnostics never interrupt the auth flow.
    /// </summary>
    public static void Event(string name, params (string Key, object? Value)[] attributes)
    {
        try { Sink?.Invoke(name, attributes ?? []); } catch { /* teşhis asla uygulamayı düşürmez */ }
    }
}
