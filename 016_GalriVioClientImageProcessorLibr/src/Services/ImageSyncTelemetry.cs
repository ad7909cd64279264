using System;

namespace GalriVio.Client.ImageProcessorLibrary.Services;

/// <summary>
/// Lightweight telemetry hook for the image upload pipeline.
/// Callers emit named events with attributes. Without a registered sink, the
/// calls are dropped — see <see cref="Sink"/>.
/// </summary>
public static class ImageSyncTelemetry {
    /// <summary>
    /// Optional sink — set once at app startup. Receives every emitted event
    /// with name + attributes. If null, events are dropped (cheap path).
    /// Exceptions thrown by the sink are swallowed; telemetry must never break
    /// the upload pipeline.
    /// </summary>
    public static Action<string, (string Key, object Value)[]>? Sink { get; set; }

    /// <summary>
    /// Emit a single named event with zero or more (key, value) attributes.
    /// A null attribute array is passed to the sink as an empty array.
    /// </summary>
    public static void Event(string name, params (string Key, object Value)[] attributes) {
        try {
            // The null-conditional reads Sink once, so clearing it from another thread between the
            // check and the call cannot cause a NullReferenceException here. An explicit null
            // array still reaches the sink as an empty array, never as null.
            Sink?.Invoke(name, attributes ?? Array.Empty<(string, object)>());
        } catch {
            // Telemetry must never break the upload pipeline. Swallow + continue.
        }
    }

    /// <summary>
    /// Helper: clamp a double to int range. Avoids OverflowException on pathological
    /// inputs when computing pixel counts from image dimensions.
    /// </summary>
    internal static int ClampInt(double v) =>
        v >= int.MaxValue ? int.MaxValue :
        v <= int.MinValue ? int.MinValue :
        (int)v;
}
