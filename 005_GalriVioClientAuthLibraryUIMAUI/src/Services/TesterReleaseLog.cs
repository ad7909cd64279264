/*
 * Hooks into MAUI startup to watch logins and align the device's release-log switch with whether
 * the current account is a tester. If the auth service or account manager isn't registered, it
 * does nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Diagnostics;
using GalriVio.Client.CommonLibrary.Interfaces;
using System.Diagnostics;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services;

/// <summary>
/// Oturum açılınca, hesap test kullanıcısıysa cihazdaki release loglamasını açar,
/// değilse kapatır; durum zaten istenen gibiyse dokunmaz.
/// </summary>
internal sealed class TesterReleaseLog : IMauiInitializeService
{
    public void Initialize(IServiceProvider services)
    {
        var auth = services.GetService<IAuthService>();
        var account = services.GetService<IAccountInfoManager>();
        if (auth == null || account == null) return;
        auth.LoginStatusChanged += (_, loggedIn) =>
        {
            if (!loggedIn) return;
            try
            {
                bool want = account.Current?.IsTesterUser ?? false;
                // Skips only when the switch already matches and, for a tester, the file sink is
                // installed. A tester with the switch on but no sink still calls
                // SetReleaseLogEnabledOnDevice(true).
                if (want == DebugFileSink.IsReleaseLogEnabledOnDevice()
                    && (!want || DebugFileSink.IsInstalled)) return;
                DebugFileSink.SetReleaseLogEnabledOnDevice(want);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[TESTERLOG] hata: {ex.GetType().Name}: {ex.Message}");
            }
        };
    }
}
