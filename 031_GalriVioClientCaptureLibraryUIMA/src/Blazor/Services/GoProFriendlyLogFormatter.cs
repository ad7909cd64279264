using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Translates raw <c>GoProManager.Log</c> entries into short, friendly status
/// lines suitable for public display. Pure function — no UI dependency, no
/// state, so it can be unit-tested in isolation.
/// </summary>
public static class GoProFriendlyLogFormatter
{
    /// <summary>
    /// Convert a list of raw GoProManager log entries into friendly status
    /// lines. Order is preserved; duplicate consecutive friendly lines are
    /// collapsed (so e.g. five "Retrying…" attempts only render once).
    /// Returned line still includes a stripped-down HH:mm:ss prefix so the
    /// user sees how long ago each phase started.
    /// </summary>
    public static IReadOnlyList<string> Format(
        IReadOnlyList<string> rawLines,
        SettingsL10n l10n)
    {
        // Missing input or a missing localizer yields an empty list rather than an exception.
        if (rawLines is null || rawLines.Count == 0 || l10n is null)
            return Array.Empty<string>();

        var result = new List<string>(rawLines.Count);
        string? lastFriendly = null;

        foreach (string raw in rawLines)
        {
            (string time, string message) = SplitTimestampMessage(raw);
            // A dropped line leaves lastFriendly unchanged, so two "Retrying" lines separated only
            // by suppressed noise still collapse into one row.
            string? friendly = MapToFriendly(message, l10n);
            if (string.IsNullOrEmpty(friendly)) continue;
            // Collapse runs of the same phase ("Retrying…" × 12) into one row.
            if (friendly == lastFriendly) continue;
            lastFriendly = friendly;
            // Lines without a leading bracketed timestamp are shown without a time prefix. The two
            // spaces are the separator.
            result.Add(string.IsNullOrEmpty(time) ? friendly : $"{time}  {friendly}");
        }

        return result;
    }

    private static (string time, string message) SplitTimestampMessage(string? raw)
    {
        // A null line becomes an empty message, which MapToFriendly then drops.
        if (string.IsNullOrEmpty(raw)) return ("", raw ?? string.Empty);
        // Expected format: "[HH:mm:ss.fff] [TYPE] message"
        if (raw[0] != '[') return ("", raw);
        int closeBracket = raw.IndexOf(']');
        if (closeBracket < 0) return ("", raw);
        // The time is everything between the first '[' and the first ']'. For example,
        // "[12:03:45.120] [INFO] BLE OK" gives "12:03:45" and "BLE OK". A time shorter than 8
        // characters is kept whole.
        string time = raw.Substring(1, closeBracket - 1);
        // Trim trailing milliseconds — public UI doesn't need them.
        if (time.Length >= 8) time = time.Substring(0, 8);
        string rest = raw.Substring(closeBracket + 1).TrimStart();
        // Strip optional second bracket [TYPE] tag.
        if (rest.StartsWith("["))
        {
            int typeClose = rest.IndexOf(']');
            if (typeClose > 0) rest = rest.Substring(typeClose + 1).TrimStart();
        }
        return (time, rest);
    }

    /// <summary>
    /// Per-line classifier. Returns null for lines that should be dropped
    /// (probe spam, controller state dumps) and a friendly string for the
    /// rest, or null when no good friendly mapping exists.
    /// </summary>
    private static string? MapToFriendly(string msg, SettingsL10n l10n)
    {
        if (string.IsNullOrEmpty(msg)) return null;

        // ── Suppress noisy/irrelevant lines ──
        if (msg.StartsWith("Controller state")) return null;
        if (msg.StartsWith("LogSession")) return null;
        if (msg.Contains("BLE access check")) return null;
        // These suppressions run first, so a matching line is dropped even if it also contains a
        // keyword mapped further down.
        if (msg.Contains("Initialized") || msg.Contains("auto-scan")) return null;
        if (msg.StartsWith("EnumerateAsync")) return null;

        // ── ToggleWifiAp events ──
        if (msg.Contains("ToggleWifiAp: turnOn=True"))
            return l10n["GoProLogActivatingWifi"];
        if (msg.Contains("ToggleWifiAp: status=Unreachable"))
            return l10n["GoProLogUnreachable"];
        // This catch-all must stay after the two specific ToggleWifiAp checks, or it would swallow
        // them.
        if (msg.Contains("ToggleWifiAp"))     // any other status → drop
            return null;
        if (msg.Contains("WiFi AP enable attempt"))
            return l10n["GoProLogRetrying"];
        if (msg.Contains("WiFi AP enable FAILED"))
            return l10n["GoProLogConnectionFailed"];
        if (msg.Contains("AP toggle error"))
            return l10n["GoProLogRetrying"];

        // ── BLE wake-up ──
        if (msg.Contains("BLE FAILED"))
            return l10n["GoProLogConnectionFailed"];
        if (msg.Contains("BLE OK"))
            return null;

        // ── HTTP retry loop ──
        if (msg.Contains("WiFi connect attempt") && msg.Contains("SUCCESS"))
            return l10n["GoProLogConnected"];
        // This has to precede the generic "EXCEPTION" check below, so a failed attempt inside the
        // retry loop reads as Retrying and not as a final failure.
        if (msg.Contains("WiFi connect attempt") && msg.Contains("EXCEPTION"))
            return l10n["GoProLogRetrying"];
        if (msg.Contains("WiFi connect attempt"))
            return l10n["GoProLogConnectingWifi"];

        // ── Top-level outcome ──
        if (msg.Contains("CANCELLED"))
            return l10n["GoProLogCancelled"];
        if (msg.Contains("EXCEPTION"))
            return l10n["GoProLogConnectionFailed"];
        if (msg.Contains("COMPLETE"))
            return null;
        if (msg.StartsWith("State: ")) {
            // The state name must match exactly after trimming. Unknown states are dropped.
            string state = msg.Substring("State: ".Length).Trim();
            return state switch
            {
                "Scanning"           => l10n["GoProLogScanning"],
                "TestingConnection"  => l10n["GoProLogTesting"],
                "ConnectingBle"      => l10n["GoProLogBleConnecting"],
                "ReadingCredentials" => l10n["GoProLogReadingCreds"],
                "EnablingWifiAp"     => l10n["GoProLogActivatingWifi"],
                "ConnectingWifi"     => l10n["GoProLogConnectingWifi"],
                "Connected"          => l10n["GoProLogConnected"],
                "WifiLost"           => l10n["GoProLogReconnecting"],
                "Error"              => l10n["GoProLogConnectionFailed"],
                _                    => null,
            };
        }

        return null;
    }
}
