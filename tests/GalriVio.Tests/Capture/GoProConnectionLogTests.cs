/*
 * Checks that GoProFriendlyLogFormatter reduces raw GoPro controller log lines to short localized
 * phase lines.
 */
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Tests.Capture;

public class GoProConnectionLogTests
{
    [Fact]
    public void The_connection_log_shows_each_phase_once_with_its_time()
    {
        var l10n = new SettingsL10n();
        string[] raw =
        [
            "[12:03:45.120] [INFO] State: Scanning",
            "[12:03:46.000] [INFO] WiFi AP enable attempt 1",
            "[12:03:46.500] [DEBUG] Controller state dump",
            "[12:03:47.000] [INFO] WiFi AP enable attempt 2",
            "[12:03:48.000] [WARN] WiFi connect attempt 1 EXCEPTION timeout",
            "[12:03:49.000] [INFO] ToggleWifiAp: status=Busy",
            "State: Connected",
        ];

        // The Scanning line keeps its time, cut to whole seconds. The two enable attempts, the
        // connect exception and the Busy status fold into one Retrying line at the first attempt's
        // second. The DEBUG line is dropped, and the untimed Connected line has no time prefix.
        Assert.Equal(
            [$"12:03:45  {l10n["GoProLogScanning"]}", $"12:03:46  {l10n["GoProLogRetrying"]}", l10n["GoProLogConnected"]],
            GoProFriendlyLogFormatter.Format(raw, l10n));
    }
}
