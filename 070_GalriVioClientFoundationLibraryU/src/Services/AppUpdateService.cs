using GalriVio.Client.AppInformationLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Models.Entities;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Services;

/// <summary>
/// Mevcut ve en yeni surum karsilastirmasi + uygulama ici guncelleme bildirimi kaynagi.
/// ApplicationInformationService'in CurrentAppInfoChanged olayini dinler.
/// </summary>
public sealed class AppUpdateService
{
    private readonly ApplicationInformationService? _appInfo;
    private readonly IAppIdentity? _appIdentity;

    // Bu surum icin "Daha Sonra" denildiyse, en yeni surum degismezse dismissed kalir
    private string? _dismissedVersion;

    // Indirme sayfasi acilirken ikinci bir acma istegini engeller
    private int _opening;

    // Gelisim listesi onbellegi (surum degiserse tazelenir)
    private IReadOnlyList<ChangelogReleaseInfo>? _changelog;
    private string? _changelogForVersion;

    public event EventHandler? Changed;

    /// <summary>
    /// Both services are optional. Without ApplicationInformationService, Evaluate(null) runs once
    /// and no update is ever reported.
    /// </summary>
    public AppUpdateService(IServiceProvider services)
    {
        _appInfo = services.GetService<ApplicationInformationService>();
        _appIdentity = services.GetService<IAppIdentity>();
        if (_appInfo != null)
            _appInfo.CurrentAppInfoChanged += (_, info) => Evaluate(info);
        Evaluate(_appInfo?.Current);
    }

    private readonly object _lock = new();

    /// <summary>En yeni surum mevcut surumden yuksekse true.</summary>
    public bool IsUpdateAvailable { get; private set; }

    /// <summary>Sunucunun onerdigi en yeni surum (0.0.12). Yayinlanmamissa null.</summary>
    public string? LatestVersion { get; private set; }

    /// <summary>Secilen surum icin indirme linki (store sayfasi veya APK adresi); yoksa null.</summary>
    public string? DownloadUrl { get; private set; }

    /// <summary>Sunucu yeni surumu testci kanali icin birakmissa true.</summary>
    public bool IsTestVersion { get; private set; }

    /// <summary>Bu cihazdaki surum (AppIdentity, x.y.z).</summary>
    public string? CurrentVersion => _appIdentity != null ? AppVersionFormat.ToThreeOctets(_appIdentity.AppVersion.ToString()) : null;

    /// <summary>Bu yayin icin "Daha Sonra" denilmis mi?</summary>
    public bool IsDismissed { get { lock (_lock) return IsUpdateAvailable && _dismissedVersion == LatestVersion; } }

    /// <summary>Bilgilendirme bandi gosterilsin mi (yeni surum var ve erteleme bu yayin icin gecerli degil)?</summary>
    public bool ShouldShowReminder => IsUpdateAvailable && !IsDismissed;

    /// <summary>Bu yayin icin "Daha Sonra": yeni bir surum yayinlanana kadar tekrar sormaz.</summary>
    public void Dismiss()
    {
        lock (_lock)
        {
            // Returns without raising Changed when there is nothing to dismiss or this release is
            // already dismissed, so listeners are not notified twice.
            if (!IsUpdateAvailable || _dismissedVersion == LatestVersion) return;
            _dismissedVersion = LatestVersion;
        }
        Raise();
    }

    /// <summary>Guncelleme ekranindaki "Guncelle" butonu: indirme linkini varsayilan tarayicida ac (store/APK).</summary>
    public async Task<AppUpdateOpenResult> OpenUpdateAsync()
    {
        var url = DownloadUrl;
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return AppUpdateOpenResult.NoDownloadLink;
        // Exchange returns the previous value, so 1 means another call is still awaiting the
        // launcher. A double tap opens only one page.
        if (Interlocked.Exchange(ref _opening, 1) == 1)
            return AppUpdateOpenResult.AlreadyOpening;

        try
        {
            bool ok = await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(uri);
            Trace.WriteLine($"[APPUPDATE] indirme sayfasi acildi={ok} latest={LatestVersion}");
            return ok ? AppUpdateOpenResult.Opened : AppUpdateOpenResult.Failed;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[APPUPDATE] indirme sayfasi acilamadi: {ex.GetType().Name}: {ex.Message}");
            return AppUpdateOpenResult.Failed;
        }
        finally
        {
            // The flag is reset in finally, so a failed or throwing open does not block later
            // attempts.
            Interlocked.Exchange(ref _opening, 0);
        }
    }

    /// <summary>Guncelleme ekranindaki gelisim listesi (surumler ve degisiklikleri).</summary>
    public async Task<IReadOnlyList<ChangelogReleaseInfo>> GetChangelogAsync()
    {
        if (_appInfo == null)
            return Array.Empty<ChangelogReleaseInfo>();
        // The cache is keyed by LatestVersion, so a newer release reloads the list. A failed load
        // is not cached, so the next call tries again.
        if (_changelog != null && _changelogForVersion == LatestVersion)
            return _changelog;

        try
        {
            var list = await _appInfo.GetChangelogAsync();
            _changelog = list;
            _changelogForVersion = LatestVersion;
            return list;
        }
        catch
        {
            return Array.Empty<ChangelogReleaseInfo>();
        }
    }

    private void Evaluate(AppInfoLocalEntity? info)
    {
        string? latest = string.IsNullOrWhiteSpace(info?.LatestVersion) ? null : AppVersionFormat.ToThreeOctets(info.LatestVersion);
        string? url = string.IsNullOrWhiteSpace(info?.DownloadLinkLatestVersion) ? null : info.DownloadLinkLatestVersion;
        // Testci kanali: testci surumu ana kanaldan yuksekse onu goster,
        // indirme linki de testci icin yayinlanmis olana tasinir.
        string? tester = string.IsNullOrWhiteSpace(info?.LatestTesterVersion) ? null : AppVersionFormat.ToThreeOctets(info.LatestTesterVersion);
        // The tester release wins only when it is strictly higher than the main-channel release,
        // or when there is no main release. For example, main 1.2.0 and tester 1.3.0 shows 1.3.0,
        // while equal versions stay on the main channel.
        bool isTester = tester != null && (latest == null || AppVersionFormat.IsLowerThan(latest, tester));
        if (isTester)
        {
            latest = tester;
            // When no tester link is published, the main-channel link is kept.
            url = string.IsNullOrWhiteSpace(info?.DownloadLinkLatestTesterVersion) ? url : info!.DownloadLinkLatestTesterVersion;
        }
        string? current = CurrentVersion;
        // An unknown current or latest version always means no update is available.
        bool available = latest != null && current != null && AppVersionFormat.IsLowerThan(current, latest);
        // IsTestVersion is true only while an update is actually available.
        if (!available)
            isTester = false;

        bool changed;
        lock (_lock)
        {
            // All four values are compared and written under one lock, so IsDismissed never pairs
            // a new IsUpdateAvailable with an old LatestVersion.
            changed = available != IsUpdateAvailable || latest != LatestVersion || url != DownloadUrl
                      || isTester != IsTestVersion;
            IsUpdateAvailable = available;
            LatestVersion = latest;
            DownloadUrl = url;
            IsTestVersion = isTester;
        }

        // Evaluate sik sik cagrilabilir (CurrentAppInfoChanged) — log sadece durum degistiginde
        if (!changed) return;
        Trace.WriteLine($"[APPUPDATE] current={current} latest={latest ?? "-"} available={available} test={isTester} link={(url != null ? "var" : "yok")}");
        // Raised outside the lock, and only on a real change, since CurrentAppInfoChanged can fire
        // repeatedly with the same data.
        Raise();
    }

    private void Raise()
    {
        // Handler exceptions are swallowed, so a failing subscriber cannot break Evaluate or
        // Dismiss.
        try { Changed?.Invoke(this, EventArgs.Empty); } catch { }
    }
}
