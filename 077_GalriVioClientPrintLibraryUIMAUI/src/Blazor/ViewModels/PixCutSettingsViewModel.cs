/*
 * Backs a PixCut settings panel with five numeric settings that read from and write to a settings
 * store. Every write schedules a debounced preview render on a background thread, and the result
 * is published as an image data URI and a stats line. Device probing and test printing go through
 * the printer service and report back through ActionBusy, DeviceInfo and toasts. A diagnostics
 * zip, which includes the app's debug log, can be written under Documents and then shown in
 * Explorer. The single shared piece of state is _previewCts, which lets a newer preview request
 * cancel an older one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.PrintLibrary.Services.PixCut;
using GalriVio.Client.PrintLibrary.Services.PixCut.Cut;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// PixCut'a özel ayarlar + cihaz / hazırlık durumu paneli. Ayarları
/// settings store'una yazıyor; cihaz sorgusu ve test yazdırma bu VM
/// üzerinden tetikleniyor.
/// </summary>
public partial class PixCutSettingsViewModel : ObservableObject
{
    /// <summary>
    /// Getters read through this store on every access, so the view model keeps no copy of the
    /// values.
    /// </summary>
    private readonly ISettingsService _settings;
    private readonly PrinterServiceBase _printerService;
    private readonly ToastService _toast;
    /// <summary>
    /// Token source for the most recently scheduled preview; it is replaced on each SchedulePreview
    /// call after the previous one is cancelled.
    /// </summary>
    private System.Threading.CancellationTokenSource? _previewCts;

    public PixCutSettingsViewModel(
        ISettingsService settings,
        PrinterServiceBase printerService,
        ToastService toast)
    {
        _settings = settings;
        _printerService = printerService;
        _toast = toast;
    }

    /// <summary>
    /// Looks up localized text in the "Print" resource group.
    /// </summary>
    private static string L(string key) => LocalizationService.GetValue(key, "Print");

    // ====================================================================
    //  Ayar değerleri — settings store'undan oku/yaz
    // ====================================================================

    public double MarginMm
    {
        get => Get("PixCutMarginMm", 0.8);
        set => Set("PixCutMarginMm", value);
    }

    public double SmoothingMm
    {
        get => Get("PixCutSmoothingMm", 1.0);
        set => Set("PixCutSmoothingMm", value);
    }

    /// <summary>
    /// Exposed as a double for slider binding but stored as an integer; Math.Round uses banker's
    /// rounding, so 42.6 saves 43 and 42.5 saves 42.
    /// </summary>
    public double KnifePressure
    {
        get => Get("PixCutKnifePressure", 42);
        set => SetInt("PixCutKnifePressure", (int)Math.Round(value));
    }

    public double ScalePercent
    {
        // The store holds a ratio while the UI shows a percent: setting 87.46 rounds to 87.5 and
        // stores 0.875, and a stored 1.0 reads back as 100.
        get => Get("PixCutScaleRatio", 1.0) * 100.0;
        set => Set("PixCutScaleRatio", Math.Round(value, 1) / 100.0);
    }

    public double BackgroundThreshold
    {
        // Ayarda kayıt yoksa BinarizeOptions'ın varsayılan eşiği kullanılır.
        get => Get("PixCutBackgroundThreshold",
            new BinarizeOptions().Threshold);
        set => Set("PixCutBackgroundThreshold", value);
    }

    /// <summary>
    /// A missing key (null) and an exception thrown by the store both yield the fallback, so
    /// reading never surfaces an error to the UI.
    /// </summary>
    private double Get(string key, double fallback)
    {
        try { return _settings.GetValue<double?>(key) ?? fallback; }
        catch { return fallback; }
    }

    private void Set(string key, double value)
    {
        // The save task is discarded, so the setter returns, notifies and schedules a preview
        // without waiting for the write.
        _ = _settings.SaveSettingAsync(key, value);
        // Raising for every property matters because the displayed values are derived from the
        // store rather than from fields, and ScalePercent itself is computed.
        OnPropertyChanged(string.Empty); // tüm bağlantıları uyandır
        SchedulePreview();
    }

    private void SetInt(string key, int value)
    {
        _ = _settings.SaveSettingAsync(key, value);
        OnPropertyChanged(string.Empty);
        SchedulePreview();
    }

    /// <summary>
    /// Writes the same defaults that the getters use as fallbacks, awaiting each write in turn; it
    /// also resets PixCutCutHoles, which no property in this class exposes.
    /// </summary>
    public async Task ResetDefaultsAsync()
    {
        await _settings.SaveSettingAsync("PixCutMarginMm", 0.8);
        await _settings.SaveSettingAsync("PixCutSmoothingMm", 1.0);
        await _settings.SaveSettingAsync("PixCutKnifePressure", 42);
        await _settings.SaveSettingAsync("PixCutScaleRatio", 1.0);
        await _settings.SaveSettingAsync(
            "PixCutBackgroundThreshold",
            new BinarizeOptions().Threshold);
        await _settings.SaveSettingAsync("PixCutCutHoles", false);
        OnPropertyChanged(string.Empty);
        SchedulePreview();
    }

    // ====================================================================
    //  Canlı önizleme
    // ====================================================================

    [ObservableProperty] private string? _previewDataUri;
    [ObservableProperty] private string? _previewInfo;
    [ObservableProperty] private bool _previewBusy;

    /// <summary>
    /// Slider değişikliğinden sonra 350ms bekle; son hareket önizleme
    /// üretim işini tetikler. Önceki bekleyen işler iptal ediliyor —
    /// eski önizleme yeni değerin üstüne yazılmasın diye.
    /// </summary>
    public void SchedulePreview()
    {
        // Cancelling first means an older pending run either aborts during its delay or has its
        // finished result dropped by the check in RefreshPreviewAsync.
        _previewCts?.Cancel();
        // The local copy is captured by the closure, so the run keeps its own token even after the
        // field is replaced by a later call.
        var cts = _previewCts = new System.Threading.CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            try
            {
                // During a burst of slider moves less than 350 ms apart, every earlier delay is
                // cancelled and only the last move renders.
                await Task.Delay(350, cts.Token);
                await RefreshPreviewAsync(cts.Token);
            }
            catch (OperationCanceledException) { }
        });
    }

    /// <summary>
    /// Callable directly; with the default token it is never cancelled.
    /// </summary>
    public async Task RefreshPreviewAsync(
        System.Threading.CancellationToken ct = default)
    {
        PreviewBusy = true;
        try
        {
            // The heavy work runs off the caller's thread: it builds a job, renders a JPEG at 0.4
            // scale and quality 82, and base64-encodes it into a data URI for an img binding; the
            // info line carries path count, point count, cut length rounded to whole millimetres,
            // and knife pressure.
            var (uri, info) = await Task.Run(() =>
            {
                var job = _printerService.BuildPixCutPreview();
                var jpeg = PixCutStickerBuilder.RenderPreviewJpeg(
                    job, scale: 0.4f, quality: 82);
                var stats = job.Cut.Stats;
                var dataUri = "data:image/jpeg;base64,"
                    + Convert.ToBase64String(jpeg);
                var info = string.Format(L("PixCutPreviewInfo"),
                    stats.PathCount, stats.PointCount,
                    Math.Round(stats.CutLengthMm),
                    job.Cut.Document.KnifePressure);
                return (dataUri, info);
            }, ct);
            // The token passed to Task.Run only stops the work from starting, so this check after
            // rendering is what keeps a superseded result from overwriting a newer one.
            if (ct.IsCancellationRequested) return;
            PreviewDataUri = uri;
            PreviewInfo = info;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Other failures are shown as text, and the last good image stays in place.
            PreviewInfo = L("PixCutPreviewFailed") + ": " + ex.Message;
        }
        finally
        {
            PreviewBusy = false;
        }
    }

    // ====================================================================
    //  Cihaz / medya durumu & test yazdırma
    // ====================================================================

    [ObservableProperty] private string? _deviceInfo;
    [ObservableProperty] private bool _deviceOk;
    [ObservableProperty] private bool _actionBusy;

    /// <summary>
    /// Sets ActionBusy for the duration of the probe and clears it in the finally block, even if
    /// the service throws.
    /// </summary>
    public async Task ProbeAsync(PrinterViewModel printer)
    {
        ActionBusy = true;
        try
        {
            var (device, status, error) =
                await _printerService.ProbePixCutAsync(printer);
            // If any of the three parts is missing, the probe counts as failed.
            if (error is not null || device is null || status is null)
            {
                DeviceOk = false;
                DeviceInfo = L("PixCutProbeFailed") + ": " + error;
                _toast.Show(DeviceInfo, null, ToastType.Error);
                return;
            }

            // FromMediaSize returning null marks the loaded media as unrecognized.
            var media = PixCutMedia.FromMediaSize(device.MediaSize);
            var alertDescription = status.HasAlerts
                ? PixCutAlerts.DescribeAll(status.Alerts)
                : L("PixCutNoAlerts");
            // The device is OK only with recognized media, no error status and no alerts; any of
            // these alone downgrades the toast to a warning.
            DeviceOk = media is not null && !status.IsError && !status.HasAlerts;

            // Format arguments in order: model, firmware, raw media size, media verdict, state
            // text, alert text.
            DeviceInfo = string.Format(L("PixCutProbeResult"),
                device.Model,
                device.Firmware,
                device.MediaSize,
                media is not null ? L("PixCutMedia4x7") : L("PixCutMediaWrong"),
                StateText(status.State),
                alertDescription);

            _toast.Show(
                DeviceOk ? L("PixCutProbeOk") : L("PixCutProbeAttention"),
                null,
                DeviceOk ? ToastType.Success : ToastType.Warning);
        }
        finally { ActionBusy = false; }
    }

    /// <summary>
    /// Codes 20, 40, 30 and 60 map to localized state texts; any other code is shown as its plain
    /// number.
    /// </summary>
    private static string StateText(int state) => state switch
    {
        20 => L("PixCutStateIdle"),
        40 => L("PixCutStateBusy"),
        30 => L("PixCutStateSleep"),
        60 => L("PixCutStateError"),
        _ => state.ToString()
    };

    /// <summary>
    /// PixCut test işini yazdırır; başarıda geçen süreyi toast'ta gösterir.
    /// </summary>
    public async Task PrintTestAsync(PrinterViewModel printer)
    {
        // No catch follows, so exceptions from the service reach the caller, while the finally
        // block still clears ActionBusy.
        ActionBusy = true;
        _toast.Show(L("PixCutTestStarted"), null, ToastType.Info);
        try
        {
            var result = await _printerService.PrintPixCutTestAsync(printer);
            if (result.Success)
            {
                // Elapsed time is rounded to whole seconds, so 12.6 s shows as 13.
                _toast.Show(
                    string.Format(L("PixCutTestSucceeded"),
                        Math.Round(result.Elapsed.TotalSeconds)),
                    null, ToastType.Success);
            }
            else
            {
                _toast.Show(
                    L("PixCutTestFailed") + ": " + result.Message,
                    null, ToastType.Error, 8000);
            }
        }
        finally
        {
            // The finally block also refreshes LastJobSummary, since its getter pulls fresh data
            // from the service.
            ActionBusy = false;
            // Yazdırmadan sonra son iş özeti ekranda yenilensin.
            OnPropertyChanged(nameof(LastJobSummary));
        }
    }

    /// <summary>
    /// Son PixCut işinin özeti (başlangıç saati, sonuç, mesaj); iş yoksa null.
    /// </summary>
    public string? LastJobSummary
    {
        // Recomputed on each read; it returns null while there is no job or the job has no result
        // yet, and the start time is converted from UTC to local HH:mm:ss.
        get
        {
            var job = _printerService.LastPixCutJob;
            if (job?.Result is null) return null;
            var r = job.Result;
            return string.Format(L("PixCutLastJob"),
                job.StartedUtc.ToLocalTime().ToString("HH:mm:ss"),
                r.Outcome,
                r.Message);
        }
    }

    // ====================================================================
    //  Tanı paketi (Save diagnostics .zip)
    // ====================================================================

    /// <summary>
    /// Uygulamanın disk debug log'unu oku. Log yoksa null döner; okuma
    /// hatasında hata metni ayrı bir dosya olarak pakete konur.
    /// </summary>
    private static IReadOnlyList<(string FileName, byte[] Content)>? ReadAppLog()
    {
        try
        {
            var path = GalriVio.Client.AppInformationLibrary.Diagnostics
                .DebugFileSink.LogPath;
            if (string.IsNullOrEmpty(path)
                || !GalriVio.Client.FileManagementLibrary.Helpers
                    .FileHelper.Exists(path))
            {
                return null;
            }
            // Requests read, write and delete sharing so the log can be read while its writer
            // still holds the file open.
            using var fs = GalriVio.Client.FileManagementLibrary.Helpers
                .FileHelper.Open(
                    path, System.IO.FileMode.Open,
                    System.IO.FileAccess.Read,
                    System.IO.FileShare.Read | System.IO.FileShare.Write
                        | System.IO.FileShare.Delete);
            using var ms = new System.IO.MemoryStream();
            fs.CopyTo(ms);
            // The whole log is copied into memory as a single zip entry.
            return new[] { ("app-debug.log", ms.ToArray()) };
        }
        catch (Exception ex)
        {
            // A read failure becomes its own entry with the full exception text, so the package is
            // still produced.
            return new[] { ("app-debug-error.txt",
                System.Text.Encoding.UTF8.GetBytes(ex.ToString())) };
        }
    }

    /// <summary>
    /// PixCut destek paketini hazırla ve <c>MyDocuments/GalriVio/PixCut/...zip</c>'e
    /// yaz; yolu toast'ta gösterip dosyayı Explorer'da seçili açar.
    /// </summary>
    public async Task<string?> SaveDiagnosticsAsync()
    {
        try
        {
            // Uygulamanın görünen sürümü.
            var version = Microsoft.Maui.ApplicationModel.AppInfo.Current
                .VersionString;
            // Cihaz özeti VM'de tutulmuyor — boş geçiliyor.
            string? deviceSummary = null;
            // The service builds the zip from the version, a null device summary and the log
            // entries, which may be null.
            var bytes = _printerService.BuildPixCutDiagnosticsZip(
                version, deviceSummary, ReadAppLog());

            var dir = System.IO.Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.MyDocuments),
                "GalriVio", "PixCut");
            System.IO.Directory.CreateDirectory(dir);
            // The file name carries a local timestamp with one-second resolution, so two saves
            // within the same second would target the same name.
            var path = System.IO.Path.Combine(
                dir,
                $"pixcut-diagnostics-{DateTime.Now:yyyyMMdd-HHmmss}.zip");
            await GalriVio.Client.FileManagementLibrary.Helpers
                .FileHelper.WriteAllBytesAsync(path, bytes);

            _toast.Show(
                string.Format(L("PixCutDiagnosticsSaved"), path),
                null, ToastType.Success, 8000);

            // An Explorer failure is caught separately so that an already saved file still returns
            // its path.
            try
            {
                // /select, Explorer'ı dosya seçili halde açar.
                System.Diagnostics.Process.Start("explorer.exe",
                    "/select,\"" + path + "\"");
            }
            catch { /* explorer açılamasa önemli değil, yol toast'ta */ }

            return path;
        }
        catch (Exception ex)
        {
            // Any failure while building or writing ends in an error toast and a null return
            // instead of an exception.
            _toast.Show(
                L("PixCutDiagnosticsFailed") + ": " + ex.Message,
                null, ToastType.Error);
            return null;
        }
    }
}
