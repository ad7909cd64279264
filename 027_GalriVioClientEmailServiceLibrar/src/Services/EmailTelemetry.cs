using GalriVio.Client.EmailServiceLibrary.Models.Entities;

namespace GalriVio.Client.EmailServiceLibrary.Services;

/// <summary>
/// Telemetry hook for the email pipeline: each stage an email passes (session ready, media ready,
/// sent, failed) is emitted as one named event. Without a registered sink the calls are dropped.
/// </summary>
public static class EmailTelemetry
{
    /// <summary>
    /// Set once at app startup. Receives every emitted event with name + attributes. If null,
    /// events are dropped.
    /// </summary>
    public static Action<string, (string Key, object? Value)[]>? Sink { get; set; }

    /// <summary>
    /// Emits "email_{stage}" for the given email. Only local ids and the caller's attributes are
    /// sent, never addresses or content. Exceptions thrown by the sink are swallowed; telemetry
    /// must never break sending.
    /// </summary>
    public static void Stage(EmailResultLocalEntity email, string stage, params (string Key, object? Value)[] attributes)
    {
        // Sink is read once, so clearing it from another thread cannot cause a null call.
        var sink = Sink;
        if (sink is null)
        {
            return;
        }

        try
        {
            attributes ??= [];
            var attrs = new (string Key, object? Value)[attributes.Length + 3];
            attrs[0] = ("email_local_id", email.LocalId);
            attrs[1] = ("session_local_id", email.SessionResultLocalId);
            // Time since the email was generated; a row with no generated time reports 0.
            attrs[2] = ("since_generated_ms", email.GeneratedTime == default ? 0 : ClampMs((DateTime.UtcNow - email.GeneratedTime.ToUniversalTime()).TotalMilliseconds));
            Array.Copy(attributes, 0, attrs, 3, attributes.Length);

            sink("email_" + stage, attrs);
        }
        catch
        {
            // Telemetry must never break the email pipeline.
        }
    }

    /// <summary>
    /// Rounds a millisecond duration down to an int, clamped to 0..int.MaxValue (NaN gives 0).
    /// </summary>
    public static int ClampMs(double ms) =>
        double.IsNaN(ms) || ms <= 0 ? 0 :
        ms >= int.MaxValue ? int.MaxValue :
        (int)ms;
}
