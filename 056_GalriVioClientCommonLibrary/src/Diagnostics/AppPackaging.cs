using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalriVio.Client.CommonLibrary.Diagnostics;

/// <summary>
/// Process'in MSIX package identity'si ile gercekten calisip calismadigini runtime'da tespit eder.
///
/// WinRT paket API'leri unpackaged process'ten cagrildiginda hata verebildigi icin bu helper
/// durumu once <c>GetCurrentPackageFullName</c> Win32 API'siyle guvenli sekilde tespit eder
/// ve caller'a karar mekanizmasi verir.
///
/// Win32 semantics:
/// <list type="bullet">
///   <item><c>APPMODEL_ERROR_NO_PACKAGE</c> (15700) -&gt; process package identity'siz (unpackaged)</item>
///   <item><c>ERROR_INSUFFICIENT_BUFFER</c> (122) -&gt; process packaged (buffer NULL gecildiginde)</item>
/// </list>
///
/// Thread-safe; sonuc bir kez cache'lenir.
/// </summary>
public static class AppPackaging
{
    private const int ERROR_SUCCESS = 0;
    private const int ERROR_INSUFFICIENT_BUFFER = 122;
    private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

    private static readonly object Gate = new();
    private static bool _resolved;
    private static bool _isPackaged;
    private static string? _packageFullName;

    /// <summary>
    /// Process package identity ile calisiyorsa <c>true</c>.
    /// </summary>
    public static bool IsPackaged
    {
        get
        {
            Resolve();
            return _isPackaged;
        }
    }

    /// <summary>
    /// MSIX packaged ise tam paket adi.
    /// Unpackaged ise <c>null</c>.
    /// </summary>
    public static string? PackageFullName
    {
        get
        {
            Resolve();
            return _packageFullName;
        }
    }

    private static void Resolve()
    {
        // The first caller runs the probe under the lock; later callers wait for it and then read
        // the cached fields.
        lock (Gate)
        {
            if (_resolved) return;
            // Set before the probe, so a failed or unexpected result counts as unpackaged and is
            // never retried.
            _resolved = true;

            // Non-Windows platforms report unpackaged without calling kernel32.
            if (!OperatingSystem.IsWindows()) return;

            try
            {
                var length = 0;
                // A zero length with a null buffer asks only for the required size, which comes
                // back in length.
                var rc = GetCurrentPackageFullName(ref length, null);

                if (rc == APPMODEL_ERROR_NO_PACKAGE)
                {
                    return; // unpackaged
                }

                // Any other code is treated as unpackaged.
                if (rc is not (ERROR_INSUFFICIENT_BUFFER or ERROR_SUCCESS))
                {
                    return; // Beklenmeyen sonucta unpackaged varsay — erisilemeyen WinRT'den dolayi crash yerine savunma modu.
                }

                _isPackaged = true;

                // IsPackaged is already true here, so a missing length leaves the name null while
                // the process still counts as packaged.
                if (length <= 0) return;

                // length is the character count, including the terminating null, that the first
                // call reported; it is used as the buffer capacity.
                var sb = new StringBuilder(length);
                rc = GetCurrentPackageFullName(ref length, sb);
                // If this second call fails, the name stays null while IsPackaged stays true.
                if (rc == ERROR_SUCCESS)
                {
                    _packageFullName = sb.ToString();
                }
            }
            catch (DllNotFoundException)
            {
                return; // Eski Windows veya beklenmeyen durum: unpackaged varsay.
            }
            catch (EntryPointNotFoundException)
            {
                return; // API surumu uyusmazligi: unpackaged varsay.
            }
        }
    }

    [DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Unicode, EntryPoint = "GetCurrentPackageFullName")]
    private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder? packageFullName);
}
