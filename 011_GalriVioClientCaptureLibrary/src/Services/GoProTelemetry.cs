namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// GoPro olayları için telemetri.
/// </summary>
public static class GoProTelemetry
{
    public static Action<string, (string Key, object? Value)[]>? Sink { get; set; }

    /// <summary>Sink bağlıysa olay gönderir; değilse sessizce düşer.</summary>
    public static void Event(string name, params (string Key, object? Value)[] attributes)
    {
        try
        {
            // Null attributes become an empty array. Unlike CaptureTelemetry, events are not
            // throttled.
            Sink?.Invoke(name, attributes ?? []);
        }
        catch
        {
            // Telemetri hatası akışı bozmaz.
        }
    }
}
