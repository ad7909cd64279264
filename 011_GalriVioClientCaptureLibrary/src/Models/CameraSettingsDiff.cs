/*
 * Flattens a DSLR settings object into descriptor rows, turns those rows into key/value log
 * entries, and compares a saved JSON log against the camera's live values. Capture and Compare
 * both go through EnumerateDescriptors, so keys written by Capture are the keys Compare looks up
 * later. Compare returns an empty list instead of throwing when the device is null or the JSON is
 * blank, unparsable or empty.
 */
using System.Text.Json;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Models;

/// <summary>One camera setting whose saved value differs from the camera's current value.</summary>
public sealed record CameraSettingDifference(
    string Key,
    string? DisplayNameKey,
    string? SavedValue,
    string? CurrentValue);

/// <summary>A mismatch report — the camera's saved settings differ from its current ones.</summary>
public sealed class CameraSettingsMismatch
{
    public string UniqueId { get; init; } = string.Empty;
    public string CameraName { get; init; } = string.Empty;
    /// <summary>Timestamp of the saved settings entry.</summary>
    public DateTime SavedAtUtc { get; init; }
    /// <summary>
    /// Defaults to an empty array, so a mismatch built without differences exposes an empty list
    /// rather than null.
    /// </summary>
    public IReadOnlyList<CameraSettingDifference> Differences { get; init; } = Array.Empty<CameraSettingDifference>();
}

/// <summary>
///     Walks an <see cref="IDslrAdvancedSettings"/> instance and flattens its settings into
///     <see cref="DslrSettingDescriptor"/> rows. Used to log the settings and to diff them
///     against a previously saved log.
/// </summary>
public static class CameraSettingsDiff
{
    /// <summary>
    /// Produces the nine fixed settings first, skipping any that are null, then every advanced
    /// property; duplicates are not removed, and a null device yields an empty list.
    /// </summary>
    public static List<DslrSettingDescriptor> EnumerateDescriptors(IDslrAdvancedSettings? dslr)
    {
        var list = new List<DslrSettingDescriptor>();
        if (dslr is null)
        {
            return list;
        }

        Add(dslr.Iso);
        Add(dslr.ShutterSpeed);
        Add(dslr.Aperture);
        Add(dslr.WhiteBalance);
        Add(dslr.ExposureCompensation);
        Add(dslr.FocusMode);
        Add(dslr.ImageQuality);
        Add(dslr.MeteringMode);
        Add(dslr.Mode);

        foreach (var p in dslr.AdvancedProperties)
        {
            list.Add(p);
        }

        return list;

        // Local helper that closes over list, so the null check stays in one place for the fixed
        // settings.
        void Add(DslrSettingDescriptor? d)
        {
            if (d is not null)
            {
                list.Add(d);
            }
        }
    }

    /// <summary>
    /// One log entry per descriptor, in enumeration order, read-only settings included.
    /// </summary>
    public static List<CameraSettingLog> Capture(IDslrAdvancedSettings? dslr)
        => EnumerateDescriptors(dslr).Select(d => new CameraSettingLog(d.Key, d.CurrentValue)).ToList();

    /// <summary>Compares the device's saved log against its current state.</summary>
    public static IReadOnlyList<CameraSettingDifference> Compare(IDslrAdvancedSettings? dslr, string savedJson)
    {
        var differences = new List<CameraSettingDifference>();
        if (dslr is null || string.IsNullOrWhiteSpace(savedJson))
        {
            return differences;
        }

        List<CameraSettingLog>? logs;
        try
        {
            logs = JsonSerializer.Deserialize<List<CameraSettingLog>>(savedJson);
        }
        catch
        {
            // Any deserialization exception is treated as "nothing saved", so a corrupt log
            // reports no differences.
            return differences;
        }

        if (logs is null || logs.Count == 0)
        {
            return differences;
        }

        // With repeated keys the last entry wins, and a null value becomes an empty string, which
        // the saved-value check below then skips.
        var logDict = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var log in logs)
        {
            if (!string.IsNullOrEmpty(log?.Key))
            {
                logDict[log.Key!] = log.Value ?? string.Empty;
            }
        }

        foreach (var descriptor in EnumerateDescriptors(dslr))
        {
            // Read-only settings cannot be restored, so they are never reported.
            if (descriptor.IsReadOnly)
            {
                continue;
            }

            if (string.IsNullOrEmpty(descriptor.Key) || string.IsNullOrWhiteSpace(descriptor.CurrentValue))
            {
                continue;
            }

            if (!logDict.TryGetValue(descriptor.Key!, out var savedValue) || string.IsNullOrWhiteSpace(savedValue))
            {
                continue;
            }

            // Ordinal comparison, so values that differ only in letter case, such as "Auto" and
            // "auto", count as different.
            if (string.Equals(savedValue, descriptor.CurrentValue, StringComparison.Ordinal))
            {
                continue;
            }

            // Saved values accepted by DslrImageQualityPolicy.IsRawValue are never reported.
            if (DslrImageQualityPolicy.IsRawValue(savedValue))
            {
                continue;
            }

            // Reports only saved values the camera currently offers; for example, a saved ISO
            // "6400" with available values {"100","200"} is skipped.
            if (descriptor.AvailableValues is not { Count: > 0 }
                || !descriptor.AvailableValues.Contains(savedValue, StringComparer.Ordinal))
            {
                continue;
            }

            differences.Add(new CameraSettingDifference(
                descriptor.Key!,
                descriptor.DisplayNameKey,
                savedValue,
                descriptor.CurrentValue));
        }

        return differences;
    }
}
