/*
 * Keeps the product icon as a file on disk and exposes it as a media source address in Src. The
 * constructor first registers any icon file left from an earlier run, then refreshes from the
 * current app info and from every later change. RefreshAsync downloads only when the icon URL
 * differs from the URL saved beside the file, or when the file is gone. It then writes both files
 * and re-registers the icon. SetSrc raises Changed only for a new, non-empty address, so a failed
 * download leaves the last icon in use.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models.Entities;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Services;

/// <summary>
/// Sunucudan gelen app_icon_url'deki urun ikonunu yerel dosyaya indirip
/// BlazorMediaHelperService uzerinden img/src'ye baglar.
///
/// Url degisirse tazelenir, indirilemezse en son bilinen ikon kalir.
/// </summary>
public sealed class ProductIconCache
{
    private const string MediaKey = "product_icon";

    private readonly object _lock = new();
    private readonly IApiClientService? _api;
    private readonly BlazorMediaHelperService? _media;

    // BlazorMediaHelperService'e kayitli ikonun o anki adresi
    private string? _src;

    public event EventHandler? Changed;

    public string? Src { get { lock (_lock) return _src; } }

    public ProductIconCache(IServiceProvider services)
    {
        _api = services.GetService<IApiClientService>();
        _media = services.GetService<BlazorMediaHelperService>();

        // Uygulama yeni acilirken onceki oturumda indirilen ikon hemen kullanilabilsin
        TryUseCachedFile();

        // Uygulama bilgisi geldiginde (ve sonraki guncellemelerde) her zaman taze url'yi incele
        var appInfo = services.GetService<ApplicationInformationService>();
        if (appInfo != null)
        {
            // The task is discarded here. RefreshAsync catches its own exceptions, so failures
            // show up only in the trace.
            appInfo.CurrentAppInfoChanged += (_, info) => _ = RefreshAsync(info);
            var cachedAppInfo = appInfo.Current;
            if (cachedAppInfo != null)
                _ = RefreshAsync(cachedAppInfo);
        }
    }

    // Yerel dosya yollari (AppDataDirectory/Branding)
    private static string Folder => Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "Branding");
    /// <summary>
    /// UrlPath records which URL the bytes at IconPath came from, and RefreshAsync compares the
    /// incoming URL against it.
    /// </summary>
    private static string IconPath => Path.Combine(Folder, "product-icon.webp");
    private static string UrlPath => Path.Combine(Folder, "product-icon.url");

    private void TryUseCachedFile()
    {
        try
        {
            if (FileHelper.Exists(IconPath))
            {
                // The write time in ticks becomes part of the key. A re-downloaded file therefore
                // registers under a new name, and SetSrc can see the change.
                var stamp = File.GetLastWriteTimeUtc(IconPath).Ticks.ToString();
                SetSrc(_media?.RegisterFile($"product_icon_{stamp}", IconPath, "image/webp"));
            }
        }
        catch { }
    }

    private async Task RefreshAsync(AppInfoLocalEntity? info)
    {
        try
        {
            var url = info?.AppIconUrl?.Trim();
            // A missing or blank icon URL keeps whatever icon is already shown.
            if (string.IsNullOrEmpty(url)) return;
            // Ayni url (ve dosya duruyorsa) zaten gosteriliyor; degisince yeniden indir
            if (string.Equals(FileHelper.Exists(UrlPath) ? FileHelper.ReadAllText(UrlPath)?.Trim() : null, url, StringComparison.Ordinal)
                && FileHelper.Exists(IconPath)) return;
            if (_api == null) return;

            // After ConfigureAwait(false), the file writes and the Changed event may run off the
            // UI thread.
            var outcome = await _api.DownloadBytesAsync(url, null, 60).ConfigureAwait(false);
            // An empty byte array counts as a failed download.
            if (!outcome.Success || outcome.Data == null || outcome.Data.Length == 0)
            {
                System.Diagnostics.Trace.WriteLine($"[PRODUCTICON] indirilemedi ({outcome.FailureKind}) - eldeki ikon/kod logosu kullaniliyor");
                return;
            }

            Directory.CreateDirectory(Folder);
            // The bytes are written before the URL. If writing the URL throws, the next refresh
            // sees a mismatch and downloads again.
            FileHelper.WriteAllBytes(IconPath, outcome.Data);
            FileHelper.WriteAllText(UrlPath, url);

            System.Diagnostics.Trace.WriteLine($"[PRODUCTICON] urun ikonu indirildi ({outcome.Data.Length} bayt)");
            TryUseCachedFile();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("[PRODUCTICON] hata: " + ex.GetType().Name + " " + ex.Message);
        }
    }

    private void SetSrc(string? src)
    {
        if (string.IsNullOrEmpty(src)) return;
        lock (_lock)
        {
            // An equal address means nothing changed, so Changed is not raised.
            if (src == _src) return;
            _src = src;
        }
        // Changed is raised after leaving the lock, so handlers run without it held.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
