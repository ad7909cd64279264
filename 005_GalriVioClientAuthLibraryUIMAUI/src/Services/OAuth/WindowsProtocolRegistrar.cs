/*
 * Registers a per-user URL scheme under HKCU that launches the current executable with the URL as
 * its argument. It writes nothing when the app runs packaged or its path can't be found, and any
 * failure is only logged.
 */
using System;
using System.IO;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics;
using Microsoft.Win32;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services.OAuth;

/// <summary>
/// Paketsiz masaüstü kurulumunda uygulamanın özel şemasını HKCU altında kaydeder.
/// MSIX kurulumu bu kaydı manifestten aldığı için paketli halde hiçbir şey yazılmaz.
/// </summary>
public static class WindowsProtocolRegistrar
{
    public static void EnsureRegistered(string scheme, string description)
    {
        try
        {
            if (IsRunningPackaged())
            {
                return;
            }

            string? exe = Environment.ProcessPath;
            if (string.IsNullOrEmpty(exe) || !File.Exists(exe))
            {
                StartupDiagnostics.Write("ProtocolRegistrar", null, "exe yolu bulunamadi");
                return;
            }

            using RegistryKey root = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + scheme)!;
            root.SetValue(null, description);
            root.SetValue("URL Protocol", string.Empty);
            using RegistryKey commandKey = root.CreateSubKey(@"shell\open\command")!;
            // For exe C:\App\a.exe the command becomes "C:\App\a.exe" "%1", and Windows
            // substitutes the activated URL for %1.
            commandKey.SetValue(null, "\"" + exe + "\" \"%1\"");
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Write("ProtocolRegistrar", ex, null);
        }
    }

    private static bool IsRunningPackaged()
    {
        try
        {
            // Package.Current throws when the process has no package identity, and the catch maps
            // that to false.
            return Windows.ApplicationModel.Package.Current != null;
        }
        catch
        {
            return false;
        }
    }
}
