/*
 * Runs the printer side of the client. The constructor starts three background loops, paced by a
 * five-second interval. One discovers printers (local through the derived class, online stations
 * from the API, a WCM host and PixCut USB devices) and reconciles the saved selection. One polls
 * the API for jobs addressed to selected printers. One drains queued jobs from the print
 * repository. Jobs enter through the GeneratePrintJob overloads and leave through Print(entity,
 * printer), which routes bytes to WCM, PixCut or the derived Print, or retargets the job to a
 * remote station. Session and event print counts are cached and refreshed in the background.
 */
using GalriVio.AuthLibrary.Core;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.PrintLibrary.Enums;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.Client.PrintLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Services.PixCut;
using GalriVio.Client.PrintLibrary.Services.PixCut.Cut;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.PrintLibrary.Core.Models;
using GalriVio.PrintLibrary.Core.Models.Api;
using GalriVio.PrintLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net;

namespace GalriVio.Client.PrintLibrary.Services;

/// <summary>
/// Base class for printer services. Manages printer discovery, print job queue, and lifecycle.
/// </summary>
public abstract class PrinterServiceBase : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Id prefix that marks a PixCut USB device. IsPixCutId matches it case-insensitively, and the
    /// startup reconcile uses it to decide which saved entries may be dropped.
    /// </summary>
    public const string PixCutIdPrefix = "pixcut-usb://";
    /// <summary>
    /// Coordinator built lazily by the PixCut property. _pixCutResolved makes the provider lookup
    /// happen once, so a null provider leaves PixCut null for the life of the service.
    /// </summary>
    private PixCutPrintCoordinator? _pixCut;
    private bool _pixCutResolved;
    /// <summary>
    /// Platform hooks supplied by the derived class. TranslatePaper runs after the test-print files
    /// are published. UpdateLocalPrinters opens each discovery pass in StartAsync.
    /// SetDefaultPrinter is called when no selection was saved. Print(byte[], options) is the
    /// transport for any printer that is neither WCM, PixCut nor an online station.
    /// </summary>
    public abstract void TranslatePaper();
    public abstract Task<bool> OpenSelectPrinterDialogAsync();
    public abstract PrinterViewModel SetDefaultPrinter(int timeoutMs = 1000);
    public abstract Task<PrintResult> Print(byte[] imageData, PrintOptions printOptions);
    public abstract void UpdateLocalPrinters();
    /// <summary>
    /// Backed by a field that starts as null despite the non-nullable type until a derived class
    /// sets it; StartAsync falls back to Printers[0] when it is still null.
    /// </summary>
    public PrinterViewModel DefaultPrinter
    {
        get => _defaultPrinter;
        protected set => _defaultPrinter = value;
    }
    public PrintResultRepository Repository { get => _printRepository; }
    public IDeviceIdentity DeviceIdentity { get => _deviceIdentity; }
    /// <summary>
    /// The printer that jobs go to: the selected printer at _currentPrinterIndex, or null when
    /// nothing is selected or the index has run past the end. ChangePrinter,
    /// EnsureUsableCurrentPrinter and TryPinPrinterForJob move the index. Callers that copy it into
    /// a local keep one job on one printer even if the index moves meanwhile.
    /// </summary>
    public PrinterViewModel? CurrentPrinter =>
        SelectedPrinters.Count > 0 && _currentPrinterIndex < SelectedPrinters.Count
            ? SelectedPrinters[_currentPrinterIndex]
            : null;


    /// <summary>
    /// Shared pacing for all three background loops; GetWcmPrinters' backoff is also counted in
    /// passes of this length.
    /// </summary>
    private TimeSpan _checkInterval => TimeSpan.FromSeconds(5);


    /// <summary>
    /// Calibration for the current printer, looked up in the hardware repository on every read.
    /// When no record exists, scale is 1 and pan is 0. Each value is copied into the PrintRequest
    /// when a local job is created, so calibration changed later does not affect jobs already
    /// queued.
    /// </summary>
    private double vScale => _printerHardwareRepository.GetPrinter(CurrentPrinter?.Id ?? "", CurrentPrinter?.Name ?? "")?.VerticalScale ?? 1d;
    private double hScale => _printerHardwareRepository.GetPrinter(CurrentPrinter?.Id ?? "", CurrentPrinter?.Name ?? "")?.HorizontalScale ?? 1d;
    private double hPan => _printerHardwareRepository.GetPrinter(CurrentPrinter?.Id ?? "", CurrentPrinter?.Name ?? "")?.HorizontalPan ?? 0d;
    private double vPan => _printerHardwareRepository.GetPrinter(CurrentPrinter?.Id ?? "", CurrentPrinter?.Name ?? "")?.VerticalPan ?? 0d;
    /// <summary>
    /// Printers holds everything discovery has found. SelectedPrinters is the subset the operator
    /// chose, persisted under the "SelectedPrinters" setting, and is the list that CurrentPrinter
    /// and the job loops work from.
    /// </summary>
    public ObservableCollection<PrinterViewModel> Printers { get; } = new();
    public ObservableCollection<PrinterViewModel> SelectedPrinters { get; } = new();
    public ObservableCollection<TestPrintFileViewModel> TestPrintFiles { get; } = new();
    private PrinterViewModel _defaultPrinter = null!;


    /// <summary>
    /// Guards cancelling and swapping _ctsPrintJobs. The drain loop replaces that source after
    /// every pass, while ForcePrintJobWorkNow and Dispose cancel it from other threads.
    /// </summary>
    private readonly object _printJobLock = new();


    private int _currentPrinterIndex;
    /// <summary>
    /// Device count from the previous PixCut scan. Starting at -1 makes the first scan log even
    /// when it finds zero devices; later scans log only when the count changes.
    /// </summary>
    private int _lastPixCutCount = -1;


    /// <summary>
    /// Time of the last not-ready warning for each printer, keyed case-insensitively like PixCut
    /// ids. NotifyPixCutNotReady uses it to show at most one dialog per printer per minute. The
    /// dictionary doubles as its own lock object.
    /// </summary>
    private readonly Dictionary<string, DateTime> _pixCutNotReadyNoticeUtc =
        new(StringComparer.OrdinalIgnoreCase);


    private readonly PrintResultRepository _printRepository;
    private readonly PrinterHardwareRepository _printerHardwareRepository;
    private readonly IDeviceIdentity _deviceIdentity;
    private readonly IApiClientService _apiClientService;
    private readonly ISettingsService _settingsService;
    private readonly ImageProcessorLocalService _imageService;
    private readonly ILogger<PrinterServiceBase> _logger;
    private readonly IUserDialogNotifier _userDialogNotifier;
    private readonly IAuthReadOnly _auth;
    private readonly IUiDispatcher _uiDispatcher;

    /// <summary>
    /// _cts stops the long-running loops and test-file loading on Dispose. _ctsPrintJobs only cuts
    /// short the drain loop's idle wait and is recreated after every pass.
    /// </summary>
    private CancellationTokenSource _cts;
    private CancellationTokenSource _ctsPrintJobs;
    /// <summary>
    /// Set after the first reconcile has restored saved selections into SelectedPrinters. Later
    /// passes only drop vanished entries and never re-add them.
    /// </summary>
    private bool _selectedPrintersInitialized;

    /// <summary>
    /// WCM discovery settings. The default host is used when the WcmPrinterHost setting is blank.
    /// After a failed ping, the next WcmBackoffCycles passes (about 30 s) skip probing while the
    /// printer is absent or offline. WcmReconcileWarmup bounds how many passes StartAsync waits
    /// before reconciling when only WCM or PixCut printers are listed.
    /// </summary>
    private const string DefaultWcmHost = "dnpimage.local";
    private const int WcmBackoffCycles = 6;
    private int _wcmProbeSkip;
    private const int WcmReconcileWarmup = 3;
    private int _reconcileWarmupCycles;

    /// <summary>
    /// Print-count cache. The _target* fields are the ids most recently asked for, and the
    /// _counted* fields the ids the cached counts belong to. _printCountsDirty asks the background
    /// refresh to run, while the stale flags force the next Count call to query the repository
    /// synchronously. _printCountRefreshRunning is a 0/1 flag that keeps at most one refresh worker
    /// alive.
    /// </summary>
    private readonly object _printCountLock = new();
    private int _countedSessionLocalId = -1;
    private int _countedEventLocalId = -1;
    private int _targetSessionLocalId = -1;
    private int _targetEventLocalId = -1;
    private bool _printCountsDirty = true;
    private bool _sessionCountStale = true;
    private bool _eventCountStale = true;
    private long _sessionPrintCount;
    private long _eventPrintCount;
    private long _printCountRefreshedAtTick;
    private int _printCountRefreshRunning;
    /// <summary>
    /// A cached count older than this many milliseconds triggers a background refresh on the next
    /// Count call, even when nothing marked it dirty.
    /// </summary>
    private const int PrintCountTtlMs = 5000;

    /// <summary>
    /// Poll delay used after getonlinejob answers 401. Null means the normal five-second interval
    /// applies.
    /// </summary>
    private TimeSpan? _onlineJobUnauthorizedBackoff;

    /// <summary>
    /// Stores the dependencies and subscribes to login changes and repository mutations. It then
    /// starts the discovery, online-job and drain loops on the thread pool at once. The loops share
    /// _cts and run until Dispose cancels it.
    /// </summary>
    public PrinterServiceBase(
        ISettingsService settingsService,
        PrintResultRepository printRepository,
        PrinterHardwareRepository printerHardwareRepository,
        ImageProcessorLocalService imageService,
        IApiClientService apiClientService,
        IDeviceIdentity deviceIdentity,
        IUserDialogNotifier userDialogNotifier,
        ILogger<PrinterServiceBase> logger,
        IAuthReadOnly auth,
        IUiDispatcher uiDispatcher)
    {
        _uiDispatcher = uiDispatcher;
        _printRepository = printRepository;
        _printerHardwareRepository = printerHardwareRepository;
        _deviceIdentity = deviceIdentity;
        _apiClientService = apiClientService;
        _settingsService = settingsService;
        _logger = logger;
        _userDialogNotifier = userDialogNotifier;
        _imageService = imageService;
        _cts = new CancellationTokenSource();
        _ctsPrintJobs = new CancellationTokenSource();

        _auth = auth;
        _auth.LoginStatusChanged += Auth_LoginStatusChanged;

        // Any change to stored prints marks the count cache dirty and queues a refresh. Dispose
        // removes this handler.
        _printRepository.PrintsMutated += InvalidatePrintCounts;

        _ = Task.Run(async () => await StartAsync(_cts.Token));
        _ = Task.Run(async () => await StartCheckOnlineJobsAsync(_cts.Token));
        _ = Task.Run(async () => await StartPrintJobsAsync(_cts.Token));
    }

    /// <summary>
    /// After any login change, the cached counts are no longer tied to a known session or event.
    /// The counted ids go back to -1 and every flag is set, so both the next Count call and the
    /// next refresh query the repository. Only a login (e true) reloads the test-print files.
    /// </summary>
    private void Auth_LoginStatusChanged(object? sender, bool e)
    {
        lock (_printCountLock)
        {
            _countedSessionLocalId = -1;
            _countedEventLocalId = -1;
            _printCountsDirty = true;
            _sessionCountStale = true;
            _eventCountStale = true;
        }



        if (e) _ = Task.Run(async () => await LoadTestPrintFilesAsync(_cts.Token));
    }

    /// <summary>
    /// Builds the list of test-print images. Each known file is imported from the assembly's
    /// embedded copy first, and from the image service's resources only when that fails. Each
    /// success becomes an entry with the paper name and stored image id; failures are traced and
    /// skipped, so the list may be partial or empty. The list replaces TestPrintFiles in one
    /// UI-thread call, then TranslatePaper runs.
    /// </summary>
    private async Task LoadTestPrintFilesAsync(CancellationToken token)
    {
        var loaded = new List<TestPrintFileViewModel>();
        int fromHead = 0, fromEmbedded = 0;

        foreach (var file in TestPrintFileViewModel.AllTestPrintFiles)
        {
            var result = ImportTestPrintFromEmbedded(file.Filename, "gömülü kopya önce denendi");
            bool usedEmbedded = result.Success;
            if (!result.Success)
                result = await _imageService.ImportFromResources(file.Filename);

            if (result.Success)
            {
                var image = result.Image!;
                if (usedEmbedded) fromEmbedded++; else fromHead++;
                loaded.Add(new TestPrintFileViewModel
                {
                    Name = file.PrintPaperName,
                    ImageLocalId = image.LocalId
                });
                // Short pause between successful imports. It observes the service token, so
                // Dispose aborts loading here.
                await Task.Delay(50, token);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(
                    $"[TESTPRINT] '{file.Filename}' yüklenemedi (kağıt={file.PrintPaperName}): {result.Message}");
            }
        }

        int total = TestPrintFileViewModel.AllTestPrintFiles.Count;
        if (loaded.Count == 0)
            System.Diagnostics.Trace.WriteLine($"[TESTPRINT] 0/{total} yüklendi — Print Test Page listesi boş kalacak.");
        else
            System.Diagnostics.Trace.WriteLine($"[TESTPRINT] {loaded.Count}/{total} yüklendi (kaynak: head={fromHead}, gömülü={fromEmbedded}).");

        // TestPrintFiles is observable, so it is cleared and refilled on the dispatcher. The list
        // is built off-thread first, so listeners see one swap instead of a partial fill.
        await _uiDispatcher.InvokeAsync(() =>
        {
            TestPrintFiles.Clear();
            foreach (var vm in loaded) TestPrintFiles.Add(vm);
            OnPropertyChanged(nameof(TestPrintFiles));
        });

        TranslatePaper();
    }

    /// <summary>
    /// Looks up a manifest resource named by the fixed namespace prefix plus the filename, copies
    /// it into memory and passes the bytes to the image service for import. A missing resource or
    /// any exception becomes a failed ImportImageResult with a message, so callers get no exception
    /// from here. packageLookupMessage only appears inside the not-found message.
    /// </summary>
    private ImportImageResult ImportTestPrintFromEmbedded(string filename, string packageLookupMessage)
    {
        try
        {
            var asm = typeof(PrinterServiceBase).Assembly;
            var resName = "GalriVio.Client.PrintLibrary.TestPrint." + filename;
            using var s = asm.GetManifestResourceStream(resName);
            if (s is null)
                return new ImportImageResult(false) { Message = "paket içinde de yok (" + packageLookupMessage + "); gömülü kaynak bulunamadı: " + resName };

            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return _imageService.ImportImageFromData(ms.ToArray(), filename);
        }
        catch (Exception ex)
        {
            return new ImportImageResult(false) { Message = $"gömülü kaynak okunamadı ({ex.GetType().Name}: {ex.Message})" };
        }
    }

    /// <summary>
    /// Syncs online print stations with the API's station list. Stations absent from the response
    /// are marked offline, unknown ids are added, and every listed station is set online with its
    /// reported status. Ids compare case-sensitively. PrintersChanged is raised only when a station
    /// was added or marked offline, not for status-only changes. A failed response leaves the list
    /// untouched.
    /// </summary>
    protected async Task GetWebPrinters()
    {
        if (_apiClientService.IsInternetConnected)
        {
            var response = await _apiClientService.SendPostRequest<PrintGetOnlineStationListResponse>("print/getonlinestationlist", 5);
            if (response.Success)
            {
                List<string> activeStationsNames = response.PrinterDevices.Select(x => x.Id).ToList();
                // The offline set is taken before new stations are added, so a station registered
                // in this pass is never marked offline in the same pass.
                List<PrinterViewModel> PrintersToOflineMark = Printers.Where(p => p.IsOnlineStation && !activeStationsNames.Contains(p.Id)).ToList();
                List<string> ListedPrintersNames = Printers.Select(x => x.Id).ToList();
                List<PrintStationDeviceDtoModel> PrintersToRegister = response.PrinterDevices.Where(p => !ListedPrintersNames.Contains(p.Id)).ToList();
                foreach (var printer in PrintersToOflineMark)
                    printer.IsOnline = false;

                foreach (var p in PrintersToRegister)
                    Printers.Add(new PrinterViewModel(p));


                // Covers the whole list including entries added just above, so a new station gets
                // its reported status right away.
                foreach (var printer in Printers)
                {
                    var statusModel = response.PrinterDevices.FirstOrDefault(p => p.Id.Equals(printer.Id));
                    if (statusModel != null)
                    {
                        printer.IsOnline = true;
                        printer.UpdateStatus(statusModel);
                    }
                }

                if (PrintersToOflineMark.Count > 0 || PrintersToRegister.Count > 0)
                    InvokePrintersChanged();
            }
        }
        else
        {
            // Without internet, station entries are kept but marked offline.
            foreach (var printer in Printers.Where(p => p.IsOnlineStation).ToList())
                printer.IsOnline = false;
        }
    }

    protected async Task GetWcmPrinters()
    {

        var host = (_settingsService.GetValue<string>("WcmPrinterHost") ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(host)) host = DefaultWcmHost;
        var wcmId = "wcm://" + host;

        var existing = Printers.FirstOrDefault(p => p.IsWcmPrinter && p.Id == wcmId);

        // Example: after a failed ping _wcmProbeSkip is 6, so the next six passes return here (6,
        // 5, …, 1 down to 0) and the seventh pings again. A successful ping resets the counter to
        // 0.
        if ((existing is null || !existing.IsOnline) && _wcmProbeSkip > 0)
        {
            _wcmProbeSkip--;
            return;
        }

        var reachable = await WcmClient.PingAsync(host).ConfigureAwait(false);
        System.Diagnostics.Trace.WriteLine($"[WCM-DISC] host={host} reachable={reachable} existing={existing is not null} online={existing?.IsOnline}");

        // Unreachable: restart the backoff and mark a previously online entry offline, raising
        // PrintersChanged only for that transition. The entry itself is kept, so selections
        // pointing at its Id still match.
        if (!reachable)
        {
            _wcmProbeSkip = WcmBackoffCycles;
            if (existing is { IsOnline: true })
            {
                existing.IsOnline = false;
                InvokePrintersChanged();
            }
            return;
        }

        _wcmProbeSkip = 0;

        // A first sighting adds a new entry. A known offline entry is revived in place, keeping
        // its Id so saved selections still match.
        if (existing is null)
        {
            var p = new PrinterViewModel("WCM Printer", true, "Ready", 0, 0)
            {
                Id = wcmId,
                IsWcmPrinter = true,
                ResourcePath = host
            };
            Printers.Add(p);
            System.Diagnostics.Trace.WriteLine($"[WCM-DISC] WCM printer listeye EKLENDİ id={wcmId}");
            InvokePrintersChanged();
        }
        else if (!existing.IsOnline)
        {
            existing.IsOnline = true;
            existing.StatusText = "Ready";
            existing.ResourcePath = host;
            InvokePrintersChanged();
        }
    }

    /// <summary>
    /// Reconciles the devices reported by the PixCut coordinator with Printers. New device ids are
    /// added as online. Known offline ones come back online. Listed online PixCut printers missing
    /// from this scan are marked Disconnected unless they are busy. Ids compare case-insensitively.
    /// Nothing happens when the platform supplies no PixCut provider.
    /// </summary>
    protected void GetPixCutPrinters()
    {

        var pc = PixCut;
        if (pc == null) return;
        var devices = pc.Enumerate();
        if (devices.Count != _lastPixCutCount)
        {
            System.Diagnostics.Trace.WriteLine(
              $"[PIXCUT] tarama: {devices.Count} cihaz{(devices.Count > 0 ? " — " + string.Join(", ", devices.Select(d => d.Id)) : "")}");
            _lastPixCutCount = devices.Count;
        }
        bool changed = false;

        foreach (var d in devices)
        {
            PrinterViewModel? existing = null;
            for (int i = 0; i < Printers.Count; i++)
            {
                // The bound is checked again before indexing; an out-of-range slot yields null and
                // is treated as no match.
                var cand = i < Printers.Count ? Printers[i] : null;
                if (cand is { IsPixCutPrinter: true } && string.Equals(cand.Id, d.Id, StringComparison.OrdinalIgnoreCase)) { existing = cand; break; }
            }
            if (existing == null)
            {
                Printers.Add(new PrinterViewModel(d.DisplayName, true, "Ready", 0, 0)
                {
                    Id = d.Id,
                    IsPixCutPrinter = true,
                    ResourcePath = d.Detail
                });
                System.Diagnostics.Trace.WriteLine($"[PIXCUT] yazici listeye eklendi id={d.Id} ({d.Detail})");
                changed = true;
            }
            else if (!existing.IsOnline)
            {
                existing.IsOnline = true;
                existing.StatusText = "Ready";
                changed = true;
            }
        }

        for (int i = 0; i < Printers.Count; i++)
        {
            var pv = i < Printers.Count ? Printers[i] : null;
            if (pv is not { IsPixCutPrinter: true, IsOnline: true }) continue;
            bool stillThere = false;
            foreach (var d in devices)
                if (string.Equals(d.Id, pv.Id, StringComparison.OrdinalIgnoreCase)) { stillThere = true; break; }

            // A busy printer stays online even when it is missing from this scan. It is rechecked
            // on a later pass once IsBusy is cleared.
            if (!stillThere && !pv.IsBusy)
            {
                pv.IsOnline = false;
                pv.StatusText = "Disconnected";
                System.Diagnostics.Trace.WriteLine($"[PIXCUT] yazici cevrimdisi id={pv.Id}");
                changed = true;
            }
        }
        if (changed) InvokePrintersChanged();
    }

    /// <summary>
    /// Runs one PixCut sticker job in the background and returns at once. Without a coordinator,
    /// the job fails immediately. Otherwise the printer is marked busy, which makes the drain loop
    /// stop at it. The outcome is written back: success, a return to Queued on NotReady, or failure
    /// with a user dialog. The finally block clears busy and wakes the drain loop.
    /// </summary>
    private void StartPixCutJob(PrintResultLocalEntity entity, PrinterViewModel printer, byte[] imageData)
    {
        var pc = PixCut;
        if (pc == null)
        {
            Repository.UpdatePrintJobStatus(entity.LocalId, PrintJobStatus.Failed, DeviceIdentity.DeviceUniqueIdentifier, printer.Name, "PixCut is not supported on this platform");
            PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("failed", "pixcut_unsupported", false));
            return;
        }
        printer.IsBusy = true;
        InvokePrintersChanged();
        // The job id and cut options are captured before the task starts, so settings changed
        // during the print do not affect this job.
        int jobLocalId = entity.LocalId;
        var cutOpts = ReadPixCutCutOptions();
        _ = Task.Run(async () =>
        {
            PixCutJobResult res;
            try
            {
                // CancellationToken.None: once started, the sticker job is not cut short by
                // Dispose.
                res = await pc.PrintAsync(printer.Id, imageData, cutOpts, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception is folded into a ConnectionLost result, so the status update below
                // always runs.
                res = new PixCutJobResult(PixCutJobOutcome.ConnectionLost, null, false, Array.Empty<int>(), ex.Message, TimeSpan.Zero, null);
            }
            try
            {
                if (res.Success)
                {
                    Repository.UpdatePrintJobStatus(jobLocalId, PrintJobStatus.Success, DeviceIdentity.DeviceUniqueIdentifier, printer.Name);
                    PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("success", "", false));
                }
                else if (res.Outcome == PixCutJobOutcome.NotReady)
                {

                    // NotReady puts the job back to Queued instead of failing it. A later drain
                    // pass retries it once the printer is no longer busy.
                    Repository.UpdatePrintJobStatus(jobLocalId, PrintJobStatus.Queued);
                    NotifyPixCutNotReady(printer, res.Message);
                }
                else
                {
                    var msg = $"PixCut {res.Outcome}: {res.Message}";
                    Repository.UpdatePrintJobStatus(jobLocalId, PrintJobStatus.Failed, DeviceIdentity.DeviceUniqueIdentifier, printer.Name, msg);
                    PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("failed", "pixcut_" + res.Outcome.ToString().ToLowerInvariant(), false) { ErrorMessage = msg });
                    _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error,
                        $"Sticker printer '{printer.Name}': {res.Message}", "Sticker Print Failed");
                }
            }
            finally
            {
                printer.IsBusy = false;
                InvokePrintersChanged();
                ForcePrintJobWorkNow();
            }
        });
    }

    /// <summary>
    /// Throttled warning for a PixCut printer that is not ready. Example: not-ready results at 0 s,
    /// 20 s and 75 s show dialogs at 0 s and 75 s only, because 20 s falls inside the 60 s window.
    /// The timestamp is stored under the lock before the dialog, so two concurrent callers cannot
    /// both pass the check.
    /// </summary>
    private void NotifyPixCutNotReady(PrinterViewModel printer, string? message)
    {
        lock (_pixCutNotReadyNoticeUtc)
        {
            if (_pixCutNotReadyNoticeUtc.TryGetValue(printer.Id, out var lastUtc)
                && DateTime.UtcNow - lastUtc < TimeSpan.FromSeconds(60))
                return;
            _pixCutNotReadyNoticeUtc[printer.Id] = DateTime.UtcNow;
        }
        System.Diagnostics.Trace.WriteLine($"[PIXCUT] yazici hazir degil, is kuyrukta bekliyor id={printer.Id}: {message}");
        _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Warning,
            $"Sticker printer '{printer.Name}' is not ready: {message}. The sticker will print when it is ready.",
            "Sticker Printer");
    }


    /// <summary>
    /// Builds CutOptions from six PixCut settings. Any read that throws arrives as null, and
    /// PixCutSettings.ToCutOptions receives it that way.
    /// </summary>
    protected CutOptions ReadPixCutCutOptions() => PixCutSettings.ToCutOptions(
        D("PixCutMarginMm"), I("PixCutKnifePressure"), D("PixCutSmoothingMm"),
        B("PixCutCutHoles"), D("PixCutScaleRatio"), D("PixCutBackgroundThreshold"));
    /// <summary>
    /// Setting readers that turn any exception from GetValue into null.
    /// </summary>
    private double? D(string key) { try { return _settingsService.GetValue<double?>(key); } catch { return null; } }
    private int? I(string key) { try { return _settingsService.GetValue<int?>(key); } catch { return null; } }
    private bool? B(string key) { try { return _settingsService.GetValue<bool?>(key); } catch { return null; } }


    /// <summary>
    /// Sends raw image bytes to a WCM host, taken from the printer's ResourcePath (set by
    /// discovery) or else the setting or default. Without a positive declared size, the image's
    /// pixel size is used; for example, a 1200×1800 image becomes "1200x1800(img)".
    /// WcmClient.ResolvePrintSize maps that size and the cut flag to a print size name. A null or
    /// empty name aborts before anything is sent.
    /// </summary>
    private async Task<PrintResult> PrintWithWcmAsync(byte[] imageData, PrintOptions options, PrinterViewModel? printer)
    {
        // Null or empty bytes fail with NoImageData before any network call.
        if (imageData == null || imageData.Length == 0)
            return new PrintResult(false, PrintLocalResultCode.NoImageData, "");

        string host = !string.IsNullOrWhiteSpace(printer?.ResourcePath)
            ? printer!.ResourcePath!
            : (_settingsService.GetValue<string>("WcmPrinterHost") ?? DefaultWcmHost);

        var declared = options?.DeclaredSize;
        if (declared is not { WidthPx: > 0, HeightPx: > 0 })
        {
            var (iw, ih) = _imageService.GetImageDimensions(imageData);
            if (iw > 0 && ih > 0)
            {
                declared = new GalriVio.PrintLibrary.Core.Models.DeclaredPrintSize
                {
                    WidthPx = iw,
                    HeightPx = ih,
                    SizeName = $"{iw}x{ih}(img)"
                };
                System.Diagnostics.Trace.WriteLine($"[WCM-PRINT] DeclaredSize yok/geçersiz → görselden türetildi {iw}x{ih}");
            }
        }

        var printSize = WcmClient.ResolvePrintSize(declared, options?.Use2InchCut ?? false);
        System.Diagnostics.Trace.WriteLine($"[WCM-PRINT] host={host} cut={options?.Use2InchCut} declared={declared?.SizeName} imgBytes={imageData.Length} → printSize={printSize ?? "(null)"}");
        if (string.IsNullOrEmpty(printSize))
        {
            _logger.LogWarning("[WCM] printSize çözülemedi (declared={Declared} cut={Cut}) → baskı atlandı",
                declared?.SizeName, options?.Use2InchCut);
            return new PrintResult(false, PrintLocalResultCode.UnknownError, "WCM print size resolve failed");
        }

        var pw = declared?.WidthPx ?? 0;
        var ph = declared?.HeightPx ?? 0;
        // Declared pixel width and height travel with the request, 0 when no declared size exists;
        // one copy is requested.
        var ok = await WcmClient.PrintAsync(host, imageData, printSize, pw, ph, /*quantity*/ 1, /*completionNotify*/ "0").ConfigureAwait(false);
        System.Diagnostics.Trace.WriteLine($"[WCM-PRINT] POST bitti ok={ok} size={printSize} host={host}");
        return ok
            ? new PrintResult(true, PrintLocalResultCode.Ok, "")
            : new PrintResult(false, PrintLocalResultCode.UnknownError, "WCM print rejected");
    }

    /// <summary>
    /// Turns a job fetched from the API into a local queued job, once per CloudId; an existing row
    /// with that CloudId is returned unchanged. New rows have no local event, session or image (-1)
    /// and start as RemoteOnly. The current printer is first moved to a usable one so
    /// ExecutedPrinterName reflects it, and the drain loop is woken after the insert.
    /// </summary>
    public PrintResultLocalEntity GeneratePrintJob(PrintResultDtoModel onlineJob)
    {
        var printDbInfos = Repository.GetByCloudId(onlineJob.CloudId);
        if (!printDbInfos.Success)
        {
            EnsureUsableCurrentPrinter();
            var imageEntity = new PrintResultLocalEntity()
            {
                CloudId = onlineJob.CloudId,
                CloudSyncedTime = DateTime.UtcNow,
                CurrentSyncStatus = SyncStatus.RemoteOnly,
                UpdatedTime = DateTime.UtcNow,
                Deleted = false,
                EventLocalId = -1,
                EventCloudId = onlineJob.EventCloudId,
                SessionLocalId = -1,
                SessionResultCloudId = onlineJob.SessionResultCloudId,
                ExecutedPrinterName = CurrentPrinter?.Name,
                Request = onlineJob.Request,
                RelatedImageLocalId = -1,
                JobStatus = PrintJobStatus.Queued
            };
            // Without a usable printer, the job is stored as already Failed with
            // SyncStatus.LocalChanged, so the result is reported back instead of sitting in the queue.
            if (CurrentPrinter is null)
            {
                imageEntity.JobStatus = PrintJobStatus.Failed;
                imageEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
                imageEntity.ResultCode = PrintResultCode.NoPrinterSelected;
            }
            else if (!CurrentPrinter.IsOnline)
            {
                imageEntity.JobStatus = PrintJobStatus.Failed;
                imageEntity.CurrentSyncStatus = SyncStatus.LocalChanged;
                imageEntity.ResultCode = PrintResultCode.PrinterIsOffline;
            }

            var insertResult = _printRepository.Insert(imageEntity);
            ForcePrintJobWorkNow();
            return insertResult.ResponseObject;
        }
        else
        {
            return printDbInfos.ResponseObject;
        }
    }

    /// <summary>
    /// Wakes StartPrintJobsAsync by cancelling the token its idle wait uses; the loop catches the
    /// cancellation and starts a new pass.
    /// </summary>
    private void ForcePrintJobWorkNow()
    {
        lock (_printJobLock)
        {
            _ctsPrintJobs.Cancel();
        }
    }

    /// <summary>
    /// Usable means connected and not busy. Connected accepts an online station even when its
    /// IsOnline flag is false.
    /// </summary>
    public static bool IsPrinterUsable(PrinterViewModel? printer) => IsPrinterConnected(printer) && printer!.IsBusy == false;

    public static bool IsPrinterConnected(PrinterViewModel? printer) => printer is not null && (printer.IsOnline || printer.IsOnlineStation);


    /// <summary>
    /// Advances round-robin to the next usable selected printer, starting just after the current
    /// one and wrapping. Example with three selected printers and index 2: the candidates are 0, 1,
    /// then 2 itself, and the first usable one wins. If none is usable, the index still moves one
    /// step, so successive jobs keep rotating.
    /// </summary>
    protected void ChangePrinter()
    {
        int count = SelectedPrinters.Count;
        if (count == 0) return;
        for (int offset = 1; offset <= count; offset++)
        {
            int candidate = (_currentPrinterIndex + offset) % count;
            if (candidate < SelectedPrinters.Count && IsPrinterUsable(SelectedPrinters[candidate]))
            {
                _currentPrinterIndex = candidate;
                return;
            }
        }

        _currentPrinterIndex = (_currentPrinterIndex + 1) % count;
    }

    /// <summary>
    /// Keeps <see cref="CurrentPrinter"/> on a usable printer — advancing only when
    /// the current one has gone unusable (offline or busy). A no-op when nothing is
    /// selected or the current printer is still fine; <see cref="CurrentPrinter"/>
    /// is then unchanged.
    /// </summary>
    protected void EnsureUsableCurrentPrinter()
    {
        if (SelectedPrinters.Count == 0) return;
        if (IsPrinterUsable(CurrentPrinter)) return;
        // The search starts at index 0, not after the current printer, so the earliest usable
        // selection is preferred.
        for (int i = 0; i < SelectedPrinters.Count; i++)
        {
            if (IsPrinterUsable(SelectedPrinters[i]))
            {
                _currentPrinterIndex = i;
                return;
            }
        }

    }

    /// <summary>
    /// Points CurrentPrinter at the job's TargetPrinterId, matched case-insensitively among
    /// selected printers. Returns false when that printer is not selected, and the caller then
    /// fails the job. An untargeted job only makes sure the current printer is usable, and always
    /// returns true.
    /// </summary>
    private bool TryPinPrinterForJob(PrintResultLocalEntity? job)
    {
        var target = job?.TargetPrinterId;
        if (string.IsNullOrWhiteSpace(target))
        {
            EnsureUsableCurrentPrinter();
            return true;
        }
        for (int i = 0; i < SelectedPrinters.Count; i++)
        {
            if (string.Equals(SelectedPrinters[i]?.Id, target, StringComparison.OrdinalIgnoreCase))
            {
                _currentPrinterIndex = i;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Persists the selection as id/display-name pairs, which the startup reconcile reads back,
    /// then notifies both property and PrintersChanged listeners.
    /// </summary>
    private async Task SaveSelectedPrintersAsync()
    {
        var ids = SelectedPrinters.Select(p => new PickerEntry(p.Id, p.DisplayName)).ToList();
        await _settingsService.SaveSettingAsync("SelectedPrinters", ids);
        OnPropertyChanged(nameof(SelectedPrinters));
        InvokePrintersChanged();
    }

    /// <summary>
    /// Ids not in Printers and ids already selected are ignored. The comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    public async Task AddSelectedPrinterAsync(string printerId)
    {
        var printer = Printers.FirstOrDefault(p => p.Id.Equals(printerId));
        if (printer == null) return;
        if (SelectedPrinters.Any(p => p.Id.Equals(printerId))) return;

        SelectedPrinters.Add(printer);
        await SaveSelectedPrintersAsync();
    }

    /// <summary>
    /// Removal may leave the index past the end; it is reset to 0, not moved to the last printer.
    /// </summary>
    public async Task RemoveSelectedPrinterAsync(string printerId)
    {
        var printer = SelectedPrinters.FirstOrDefault(p => p.Id.Equals(printerId));
        if (printer == null) return;

        SelectedPrinters.Remove(printer);
        if (_currentPrinterIndex >= SelectedPrinters.Count)
            _currentPrinterIndex = 0;

        await SaveSelectedPrintersAsync();
    }

    /// <summary>
    /// Makes sure a job's image is present locally and linked to the job. With a cloud id, the
    /// image is imported from the cloud; on failure the job is set to RemoteOnly and saved. Without
    /// a cloud id, the local image is taken by ImageLocalId. Both branches end by attaching a
    /// handler that copies the image ids into the job.
    /// </summary>
    public async Task RunPullImageAsync(PrintResultLocalEntity entity)
    {
        ImageLocalEntity image;
        if (!string.IsNullOrEmpty(entity.Request.ImageCloudId))
        {
            var importResult = await _imageService.ImportFromCloudByCloudIdAsync(entity.Request.ImageCloudId);
            if (!importResult.Success)
            {
                entity.CurrentSyncStatus = SyncStatus.RemoteOnly;
                _printRepository.Update(entity, true);
                return;
            }

            image = importResult.Image!;
            AttachImageDownloadSyncHandler(image, entity);
        }
        else
        {
            image = _imageService.Repository.GetById(entity.Request.ImageLocalId)!;
            AttachImageToCloudSyncHandler(image, entity);
        }

    }

    /// <summary>
    /// If the imported image already has a local file, the job is linked, marked pulled and the
    /// queue woken at once. Otherwise a PullCompleted handler does the same once a local path
    /// appears. It detaches itself only then, so pull events without a path leave it attached.
    /// </summary>
    private void AttachImageDownloadSyncHandler(ImageLocalEntity image, PrintResultLocalEntity entity)
    {
        if (!string.IsNullOrEmpty(image.LocalPath))
        {
            entity.RelatedImageLocalId = image.LocalId;
            entity.Request.ImageCloudId = image.CloudId;
            _printRepository.UpdateImageDbInfo(entity);
            _printRepository.MarkAsPulled(entity);
            ForcePrintJobWorkNow();
            return;
        }

        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            if (sender is ImageLocalEntity im && !string.IsNullOrEmpty(im.LocalPath))
            {
                im.PullCompleted -= handler!;
                entity.RelatedImageLocalId = image.LocalId;
                entity.Request.ImageCloudId = image.CloudId;
                _printRepository.UpdateImageDbInfo(entity);
                _printRepository.MarkAsPulled(entity);
                ForcePrintJobWorkNow();
            }
        };
        image.PullCompleted += handler;
    }

    /// <summary>
    /// Fills the job's RelatedImageLocalId and cloud image id from the image as far as they are
    /// known. If both are set and the database update succeeds, nothing more is needed. Otherwise a
    /// SyncCompleted handler updates the ids on each sync until both exist, then detaches, wakes
    /// the drain loop and saves them.
    /// </summary>
    private void AttachImageToCloudSyncHandler(ImageLocalEntity image, PrintResultLocalEntity entity)
    {
        if (entity.RelatedImageLocalId >= 0 && !string.IsNullOrEmpty(entity.Request?.ImageCloudId))
        {
            // Already linked with a usable cloud id — nothing to do.
            return;
        }
        if (image.IsCloudObjectExist)
            entity.Request.ImageCloudId = image.CloudId;
        if (image.LocalId >= 0)
            entity.RelatedImageLocalId = image.LocalId;

        if (entity.RelatedImageLocalId >= 0 && !string.IsNullOrEmpty(entity.Request?.ImageCloudId))
        {
            if (_printRepository.UpdateImageDbInfo(entity).Success) return;
        }

        EventHandler? handler = null;
        handler = (sender, e) =>
        {
            if (sender is ImageLocalEntity im)
            {
                if (im.IsCloudObjectExist)
                    entity.Request.ImageCloudId = im.CloudId;
                if (im.LocalId >= 0)
                    entity.RelatedImageLocalId = im.LocalId;
                if (entity.RelatedImageLocalId >= 0 && !string.IsNullOrEmpty(entity.Request?.ImageCloudId))
                {
                    im.SyncCompleted -= handler!;
                    ForcePrintJobWorkNow();
                    _ = _printRepository.UpdateImageDbInfo(entity).Success;
                }
            }
        };
        image.SyncCompleted += handler;
    }




    /// <summary>
    /// Raised by the background refresh only when a count or its id changed; it fires on a
    /// thread-pool thread.
    /// </summary>
    public event EventHandler? PrintCountsRefreshed;

    /// <summary>
    /// Returns the print count for a session and makes that session the refresh target. A different
    /// session or a stale flag makes this call query the repository and cache the result; otherwise
    /// the cached number is returned. A background refresh is queued when the session changed, the
    /// counts are dirty or the cache is older than PrintCountTtlMs. Example: the first call for
    /// session 7 queries and queues; a call 2 s later with no mutation only reads the cache.
    /// </summary>
    public long CountSessionPrint(int sessionLocalId)
    {
        long count;
        bool refresh;

        bool staleSnapshot;
        lock (_printCountLock)
        {
            _targetSessionLocalId = sessionLocalId;
            bool cachedSession = _countedSessionLocalId == sessionLocalId;
            staleSnapshot = !cachedSession || _sessionCountStale;
            // The stale flag is cleared before the query and set again in the catch. A failed
            // query therefore returns 0 (or the old cached value) now, and the next call tries
            // again.
            _sessionCountStale = false;

            refresh = !cachedSession || _printCountsDirty
                      || Environment.TickCount64 - _printCountRefreshedAtTick > PrintCountTtlMs;
            count = cachedSession ? _sessionPrintCount : 0;
        }
        if (staleSnapshot)
        {
            try
            {
                count = Repository.CountBySessionId(sessionLocalId);
                lock (_printCountLock)
                {
                    _countedSessionLocalId = sessionLocalId;
                    _sessionPrintCount = count;
                }
            }
            catch
            {
                lock (_printCountLock) _sessionCountStale = true;
            }
        }
        if (refresh) QueuePrintCountRefresh();
        return count;
    }

    /// <summary>
    /// Same scheme as CountSessionPrint, applied to the event print count and its own stale flag.
    /// </summary>
    public long CountEventPrint(int eventLocalId)
    {
        long count;
        bool refresh;

        bool staleSnapshot;
        lock (_printCountLock)
        {
            _targetEventLocalId = eventLocalId;
            bool cachedEvent = _countedEventLocalId == eventLocalId;
            staleSnapshot = !cachedEvent || _eventCountStale;
            _eventCountStale = false;

            refresh = !cachedEvent || _printCountsDirty
                      || Environment.TickCount64 - _printCountRefreshedAtTick > PrintCountTtlMs;
            count = cachedEvent ? _eventPrintCount : 0;
        }
        if (staleSnapshot)
        {
            try
            {
                count = Repository.CountByEventId(eventLocalId);
                lock (_printCountLock)
                {
                    _countedEventLocalId = eventLocalId;
                    _eventPrintCount = count;
                }
            }
            catch
            {
                lock (_printCountLock) _eventCountStale = true;
            }
        }
        if (refresh) QueuePrintCountRefresh();
        return count;
    }

    /// <summary>
    /// Runs on every repository mutation. It marks everything dirty and stale, so the next Count
    /// calls query synchronously, and queues a background refresh.
    /// </summary>
    private void InvalidatePrintCounts()
    {
        lock (_printCountLock)
        {
            _printCountsDirty = true;
            _sessionCountStale = true;
            _eventCountStale = true;
        }
        QueuePrintCountRefresh();
    }

    /// <summary>
    /// Single-flight background refresh: CompareExchange lets only one worker run, and later
    /// callers simply return. Each pass clears dirty, snapshots the target ids and queries both
    /// counts outside the lock. It stores the results and raises PrintCountsRefreshed only when a
    /// count or id changed. Another pass runs if the counts were re-dirtied or the targets moved
    /// during the queries.
    /// </summary>
    private void QueuePrintCountRefresh()
    {
        if (Interlocked.CompareExchange(ref _printCountRefreshRunning, 1, 0) != 0)
            return;

        _ = Task.Run(() =>
        {
            try
            {
                while (true)
                {
                    int sessionId, eventId;
                    lock (_printCountLock)
                    {
                        _printCountsDirty = false;
                        sessionId = _targetSessionLocalId;
                        eventId = _targetEventLocalId;
                    }





                    // A target of -1 (never requested, or reset after a login change) counts as 0
                    // without a query.
                    long sessionCount = sessionId >= 0 ? Repository.CountBySessionId(sessionId) : 0;
                    long eventCount = eventId >= 0 ? Repository.CountByEventId(eventId) : 0;

                    bool changed;
                    bool needAnotherPass;
                    lock (_printCountLock)
                    {
                        changed = _sessionPrintCount != sessionCount
                                  || _countedSessionLocalId != sessionId
                                  || _eventPrintCount != eventCount
                                  || _countedEventLocalId != eventId;
                        _countedSessionLocalId = sessionId;
                        _sessionPrintCount = sessionCount;
                        _countedEventLocalId = eventId;
                        _eventPrintCount = eventCount;
                        _printCountRefreshedAtTick = Environment.TickCount64;

                        needAnotherPass = _printCountsDirty
                            || _targetSessionLocalId != sessionId
                            || _targetEventLocalId != eventId;
                    }

                    if (changed)
                        PrintCountsRefreshed?.Invoke(this, EventArgs.Empty);


                    if (!needAnotherPass)
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Print sayaç tazelemesi başarısız");
            }
            finally
            {
                // The flag is released before re-checking dirty. A mutation that arrived after the
                // last pass, while the flag was still set, found the worker busy and returned; it
                // is picked up here by starting a new worker.
                Interlocked.Exchange(ref _printCountRefreshRunning, 0);



                bool redirtied;
                lock (_printCountLock) redirtied = _printCountsDirty;
                if (redirtied) QueuePrintCountRefresh();
            }
        });
    }

    /// <summary>
    /// Queues a locally produced print. With nothing selected, it returns an unsaved Failed entity
    /// (NoPrinterSelected) and queues nothing. An explicit selectedPrinter pins the index when it
    /// is among the selections; otherwise ChangePrinter rotates. The job records the current event,
    /// session, calibration and target printer, is saved, and the drain loop is woken. The first
    /// saved entity is returned.
    /// </summary>
    public PrintResultLocalEntity GeneratePrintJob(
        ImageLocalEntity resultImage,
        EntityDbInfo? sessionDbInfo = null,
        PrinterViewModel? selectedPrinter = null,
        GalriVio.PrintLibrary.Core.Models.DeclaredPrintSize? declaredSize = null,
        bool use2InchCut = false,
        bool combineTwoUp = false,
        bool printTwoAtOnce = false)
    {
        System.Diagnostics.Trace.WriteLine($"[WCM-DISPATCH] GeneratePrintJob girdi selected={SelectedPrinters.Count} [{string.Join(", ", SelectedPrinters.Select(p => $"{p.Name}({(p.IsWcmPrinter ? "WCM" : p.IsCupsPrinter ? "CUPS" : "?")},online={p.IsOnline})"))}] | Printers={Printers.Count} cut={use2InchCut}");
        if (SelectedPrinters.Count == 0)
        {
            System.Diagnostics.Trace.WriteLine($"[WCM-DISPATCH] ✗ No printer selected → baskı iptal (ne WCM ne yerel). Printers listesi={Printers.Count}: [{string.Join(", ", Printers.Select(p => p.Name))}]");
            return new PrintResultLocalEntity
            {
                JobStatus = GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Failed,
                CurrentSyncStatus = Client.UserDataLibrary.Models.SyncStatus.LocalOnly,
                ResultCode = GalriVio.PrintLibrary.Core.Models.Dto.PrintResultCode.NoPrinterSelected,
                ErrorMessage = "No printer selected."
            };
        }
        if (selectedPrinter is null) ChangePrinter();
        else
        {
            // A selectedPrinter that is not selected gives index -1 and leaves the index
            // unchanged. Its Id still becomes the job's TargetPrinterId, so TryPinPrinterForJob
            // later fails the job.
            var offPrinter = SelectedPrinters.FirstOrDefault(p => p.Id.Equals(selectedPrinter.Id));
            var index = SelectedPrinters.IndexOf(offPrinter);
            if (index >= 0) _currentPrinterIndex = index;
        }

        if (resultImage == null)
            return new PrintResultLocalEntity
            {
                JobStatus = GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Failed,
                CurrentSyncStatus = Client.UserDataLibrary.Models.SyncStatus.LocalOnly,
                ResultCode = GalriVio.PrintLibrary.Core.Models.Dto.PrintResultCode.MediaEntityNotFound,
                ErrorMessage = "No image data provided."
            };
        EntityDbInfo eventDbInfo = new EntityDbInfo(-1, null, null);
        if (_settingsService.IsEventSelected())
        {
            eventDbInfo = _settingsService.GetEventDbInfo();
        }
        // printTwoAtOnce on a strip is served by saving two identical jobs with CombineTwoUp set,
        // which the drain loop pairs onto one sheet. A non-strip keeps a single job with
        // PrintTwoAtOnce true. Pairing only takes jobs without a TargetPrinterId, so with an
        // explicit selectedPrinter the two copies print one by one.
        bool selfPairEligible = printTwoAtOnce && declaredSize?.IsStrip == true;
        bool effectiveCombineTwoUp = combineTwoUp || selfPairEligible;
        var inserted = InsertJob();
        if (selfPairEligible) InsertJob();

        ForcePrintJobWorkNow();
        return inserted!;

        // Local helper that captures the call's arguments. ExecutedPrinterName is the current
        // printer at insert time, and the cloud-sync handler is attached to the job instance built
        // here.
        PrintResultLocalEntity? InsertJob()
        {
            var request = new PrintRequest
            {
                TargetDeviceUniqueIdentifier = DeviceIdentity.DeviceUniqueIdentifier,
                SourceDeviceUniqueIdentifier = DeviceIdentity.DeviceUniqueIdentifier,
                ImageCloudId = resultImage.CloudId,
                ImageLocalId = resultImage.LocalId,
                HorizontalScale = (float)hScale,
                VerticalScale = (float)vScale,
                HorizontalPan = (float)hPan,
                VerticalPan = (float)vPan,
                DeclaredSize = declaredSize,
                Use2InchCut = use2InchCut,
                CombineTwoUp = effectiveCombineTwoUp,
                PrintTwoAtOnce = !selfPairEligible && printTwoAtOnce
            };
            var job = new PrintResultLocalEntity
            {
                CloudSyncedTime = DateTime.UtcNow,
                CurrentSyncStatus = SyncStatus.LocalOnly,
                UpdatedTime = DateTime.UtcNow,
                Deleted = false,
                EventLocalId = eventDbInfo.LocalId,
                EventCloudId = eventDbInfo.CloudId,
                SessionLocalId = sessionDbInfo?.LocalId ?? -1,
                SessionResultCloudId = sessionDbInfo?.CloudId,
                ExecutedPrinterName = CurrentPrinter?.Name,
                Request = request,
                RelatedImageLocalId = resultImage.LocalId,
                JobStatus = PrintJobStatus.Queued,
                TargetPrinterId = selectedPrinter?.Id
            };
            var insertedJob = _printRepository.Insert(job).ResponseObject;
            AttachImageToCloudSyncHandler(resultImage, job);
            return insertedJob;
        }
    }

    /// <summary>
    /// Stores calibration for a printer by Id and Name. The hScale, vScale, hPan and vPan
    /// properties read it back for the current printer when the next job is created.
    /// </summary>
    public void SetPrinterSettings(PrinterViewModel printerView, double verticalScale, double horizontalScale, double verticalPan, double horizontalPan)
    {
        _printerHardwareRepository.UpdatePrinter(
            printerView.Id,
            printerView.Name,
            verticalScale,
            horizontalScale,
            verticalPan,
            horizontalPan);
    }

    /// <summary>
    /// Discovery loop. While an event is selected, each pass refreshes local, online-station, WCM
    /// and PixCut printers and then reconciles the saved selection. Errors are logged and the loop
    /// goes on; only cancellation of the token ends it.
    /// </summary>
    private async Task StartAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("İnternet bağlantı kontrol servisi başlatıldı. Kontrol aralığı: {Interval}", _checkInterval);
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                if (_settingsService.IsEventSelected())
                {
                    UpdateLocalPrinters();
                    await GetWebPrinters();
                    await GetWcmPrinters();
                    GetPixCutPrinters();

                    // When only WCM or PixCut devices are listed, reconciliation is postponed.
                    // Example: passes 1 to 3 increment the counter and skip; from the fourth pass
                    // on, reconciliation runs. The counter is never reset, so this wait happens
                    // once per service lifetime. With no printers at all, every pass skips.
                    bool onlyWcm = Printers.Count > 0 && Printers.All(p => p.IsWcmPrinter || p.IsPixCutPrinter);
                    if (Printers.Count == 0 || (onlyWcm && _reconcileWarmupCycles < WcmReconcileWarmup))
                    {
                        if (onlyWcm) _reconcileWarmupCycles++;
                        await Task.Delay(_checkInterval, stoppingToken);
                        continue;
                    }

                    var savedEntries = _settingsService.GetValue<List<PickerEntry>>("SelectedPrinters");

                    // First run with no saved selection: the derived class picks a default,
                    // falling back to the first listed printer, and that single entry is saved.
                    if (savedEntries == null || savedEntries.Count == 0)
                    {
                        if (Printers.Count > 0)
                        {
                            SetDefaultPrinter();
                            var printer = DefaultPrinter ?? Printers[0];
                            savedEntries = new List<PickerEntry> { new PickerEntry(printer.Id, printer.DisplayName) };
                            await _settingsService.SaveSettingAsync("SelectedPrinters", savedEntries);
                        }
                    }

                    if (savedEntries is not null && savedEntries.Count > 0)
                    {
                        bool changed = false;
                        bool localEnumerated = Printers.Any(p => !p.IsWcmPrinter && !p.IsPixCutPrinter);
                        // A saved entry is dropped only when its printer is not listed and its
                        // absence counts. That means some local printer has been enumerated, or
                        // the entry is itself a WCM or PixCut id. While only WCM or PixCut devices
                        // are listed, saved local entries are kept.
                        foreach (var removed in savedEntries.Where(entry =>
                            !Printers.Any(p => p.Id.Equals(entry.Value))
                            && (localEnumerated || (entry.Value?.StartsWith("wcm://") ?? false) || IsPixCutId(entry.Value)))
                            .ToList())
                        {
                            savedEntries.Remove(removed);
                            var systemRemovedPrinter = SelectedPrinters.FirstOrDefault(p => p.Id.Equals(removed.Value));
                            if (systemRemovedPrinter != null)
                            {
                                SelectedPrinters.Remove(systemRemovedPrinter);
                                _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Info, $"Printer '{removed.DisplayText}' removed from system and deselected.", "Printer Removed");
                            }
                            changed = true;
                        }

                        // Saved ids become selections only on the first reconcile. Ids whose
                        // printer is not listed yet are skipped and not retried later.
                        if (!_selectedPrintersInitialized)
                        {
                            foreach (var entry in savedEntries)
                            {
                                if (!SelectedPrinters.Any(p => p.Id.Equals(entry.Value)))
                                {
                                    var existing = Printers.FirstOrDefault(p => p.Id.Equals(entry.Value));
                                    if (existing != null)
                                    {
                                        SelectedPrinters.Add(existing);
                                        changed = true;
                                    }
                                }
                            }
                            _selectedPrintersInitialized = true;
                        }

                        // Copies each listed printer's online flag onto the selection with the
                        // same Id, showing a dialog on every change of state. WCM printers get a
                        // WCM-specific offline hint.
                        foreach (var selected in SelectedPrinters)
                        {
                            var system = Printers.FirstOrDefault(p => p.Id.Equals(selected.Id));
                            if (system is not null && selected.IsOnline != system.IsOnline)
                            {
                                if (system.IsOnline)
                                {
                                    _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Success, $"Printer '{selected.DisplayName}' is online", "Printer Reconnected!");
                                }
                                else
                                {
                                    _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, selected.IsWcmPrinter ? $"Printer '{selected.DisplayName}' is offline. Please check the WCM connection." : $"Printer '{selected.DisplayName}' is offline. Please check your usb cable.", "Printer Error");
                                }
                                selected.IsOnline = system.IsOnline;
                            }
                        }

                        // Removals above may leave the index out of range; it goes back to 0.
                        if (_currentPrinterIndex >= SelectedPrinters.Count)
                        {
                            _currentPrinterIndex = 0;
                        }

                        if (changed) await SaveSelectedPrintersAsync();

                        if (SelectedPrinters.Count > 0 && CurrentPrinter is null)
                        {
                            _currentPrinterIndex = 0;
                        }

                        InvokePrintersChanged();
                    }
                }

                OnPropertyChanged(nameof(Printers));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Printer kontrolü sırasında hata oluştu");
            }

            await Task.Delay(_checkInterval, stoppingToken);
        }
    }

    /// <summary>
    /// While logged in, polls the API for jobs for each selected, online, non-station printer, by
    /// printer name. Jobs with an unknown CloudId are inserted through GeneratePrintJob. A 401
    /// reply backs off the delay and ends this pass; the first non-401 reply restores the
    /// five-second interval.
    /// </summary>
    private async Task StartCheckOnlineJobsAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("İnternet bağlantı kontrol servisi başlatıldı. Kontrol aralığı: {Interval}", _checkInterval);
        while (!stoppingToken.IsCancellationRequested)
        {
            if (!_auth.IsLoggedIn)
            {
                await Task.Delay(_checkInterval, stoppingToken);
                continue;
            }

            // The delay starts from the current backoff, so while 401s continue each pass waits
            // the backed-off time.
            TimeSpan delay = _onlineJobUnauthorizedBackoff ?? _checkInterval;
            try
            {
                // A snapshot copy is iterated, so selection changes made by other code during the
                // awaits do not disturb the enumeration.
                foreach (var printer in SelectedPrinters.ToList())
                {
                    if (printer.IsOnline && printer.IsOnlineStation == false)
                    {
                        PrintGetOnlineJobRequest request = new PrintGetOnlineJobRequest()
                        {
                            PrinterName = printer.Name
                        };
                        var response = await _apiClientService.SendPostRequest<PrintGetOnlineJobRequest, PrintGetOnlineJobResponse>(
                            "print/getonlinejob", request, 25);
                        if (response != null)
                        {
                            // 401: the session has lapsed. Back off the polling and
                            // log only the transition.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // Example: successive 401s give delays of 30, 60, 120, 240 and 480
                                // s, then 600 s from then on. The trace line is written only when
                                // the delay changes.
                                var next = _onlineJobUnauthorizedBackoff is { } cur
                                     ? TimeSpan.FromSeconds(Math.Min(cur.TotalSeconds * 2, 600))
                                     : TimeSpan.FromSeconds(30);
                                if (_onlineJobUnauthorizedBackoff != next)
                                    System.Diagnostics.Trace.WriteLine(
                                    $"[PRINTPOLL] getonlinejob 401 -> yoklama {next.TotalSeconds:0} sn'de bir (oturum dusmus olabilir)");
                                _onlineJobUnauthorizedBackoff = next;
                                delay = next;
                                break;
                            }
                            if (_onlineJobUnauthorizedBackoff is not null)
                            {
                                System.Diagnostics.Trace.WriteLine("[PRINTPOLL] getonlinejob yeniden basarili -> normal aralik");
                                _onlineJobUnauthorizedBackoff = null;
                                delay = _checkInterval;
                            }
                            if (response.Success && response.PrintJobs != null && response.PrintJobs.Count > 0)
                            {
                                foreach (var job in response.PrintJobs)
                                {
                                    var existing = Repository.GetByCloudId(job.CloudId);
                                    if (!existing.Success)
                                    {

                                        GeneratePrintJob(job);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Printer kontrolü sırasında hata oluştu");
            }

            await Task.Delay(delay, stoppingToken);
        }
    }

    /// <summary>
    /// Drain loop. Each pass takes this device's printable jobs and, when the current printer is
    /// local and online, splits off untargeted strip jobs marked CombineTwoUp. It prints those in
    /// pairs and tracks lone strips waiting for a partner. The remaining jobs then print one by one
    /// on their pinned or current printer. Between passes it waits on a fresh token that
    /// ForcePrintJobWorkNow can cancel.
    /// </summary>
    private async Task StartPrintJobsAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                if (SelectedPrinters.Count != 0)
                {
                    var jobsToPrint = Repository.GetJobsToPrint(DeviceIdentity.DeviceUniqueIdentifier);
                    EnsureUsableCurrentPrinter();







                    // The current printer is read once, so the combine decision and every pair
                    // printed in this pass use the same printer.
                    var currentPrinterForCombine = CurrentPrinter;
                    bool canCombine = currentPrinterForCombine is not null
                        && !currentPrinterForCombine.IsOnlineStation
                        && currentPrinterForCombine.IsOnline;
                    // Combine candidates are ordered by CloudSyncedTime, so the oldest two are
                    // paired first.
                    var combineJobs = canCombine
                        ? jobsToPrint
                            .Where(j => (j.Request?.CombineTwoUp ?? false)
                                        && (j.Request?.DeclaredSize?.IsStrip ?? false)
                                        && string.IsNullOrWhiteSpace(j.TargetPrinterId))
                            .OrderBy(j => j.CloudSyncedTime)
                            .ToList()
                        : new List<PrintResultLocalEntity>();
                    var normalJobs = jobsToPrint.Except(combineJobs).ToList();


                    // Example with five combine jobs: the status goes to (2, false), then (2,
                    // true) while the first pair prints, then (3, false), then (2, true) for the
                    // second pair, and finally (1, false) for the lone fifth job.
                    SetCombineStatus(System.Math.Min(combineJobs.Count, 2), false);

                    while (combineJobs.Count >= 2)
                    {
                        var first = combineJobs[0];
                        var second = combineJobs[1];
                        combineJobs.RemoveRange(0, 2);
                        SetCombineStatus(2, true);
                        await PrintCombinedPairAsync(first, second, currentPrinterForCombine!);
                        SetCombineStatus(combineJobs.Count, false);
                    }

                    // A lone strip gets its wait start saved on the first pass. After 60 s of
                    // waiting, the operator is asked whether to print it alone, at most once every
                    // two minutes. Both timestamps are saved, so the timing survives across
                    // passes.
                    foreach (var lone in combineJobs)
                    {
                        if (lone.PairWaitStartedUtc is null)
                        {
                            lone.PairWaitStartedUtc = DateTime.UtcNow;
                            Repository.Update(lone, false);
                        }
                        else if (DateTime.UtcNow - lone.PairWaitStartedUtc.Value > TimeSpan.FromSeconds(60) &&
                                 (lone.LastPairWarningUtc is null ||
                                  DateTime.UtcNow - lone.LastPairWarningUtc.Value > TimeSpan.FromMinutes(2)))
                        {
                            lone.LastPairWarningUtc = DateTime.UtcNow;
                            Repository.Update(lone, false);
                            WarnAboutUnmatchedPair(lone);
                        }
                    }


                    foreach (var job in normalJobs)
                    {
                        // A job targeted at a printer that is no longer selected is failed. The
                        // printer's name is recorded if it is still listed, otherwise the raw
                        // target id.
                        if (!TryPinPrinterForJob(job))
                        {
                            string? targetName = null;
                            for (int i = 0; i < Printers.Count; i++)
                            {
                                var cand = i < Printers.Count ? Printers[i] : null;
                                if (cand != null && string.Equals(cand.Id, job.TargetPrinterId, StringComparison.OrdinalIgnoreCase)) { targetName = cand.Name; break; }
                            }
                            Repository.UpdatePrintJobStatus(job.LocalId, PrintJobStatus.Failed,
                                DeviceIdentity.DeviceUniqueIdentifier,
                                targetName ?? job.TargetPrinterId);
                            PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("failed", "target_printer_missing", false));
                            continue;
                        }



                        var printerForJob = CurrentPrinter;
                        // With no printer, or a PixCut printer still busy, this pass ends. The
                        // remaining jobs stay queued until the next pass or until the PixCut job's
                        // completion wakes the loop.
                        if (printerForJob is null || (printerForJob.IsPixCutPrinter && printerForJob.IsBusy))
                        {

                            break;
                        }

                        // The job is marked Printing before dispatch. An offline local printer
                        // fails the job instead, while an online station is tried regardless of
                        // IsOnline.
                        Repository.UpdatePrintJobStatus(job.LocalId, PrintJobStatus.Printing);
                        if (printerForJob.IsOnlineStation || printerForJob.IsOnline)
                            await Print(job, printerForJob);
                        else
                        {
                            Repository.UpdatePrintJobStatus(job.LocalId, PrintJobStatus.Failed,
                                DeviceIdentity.DeviceUniqueIdentifier, printerForJob.Name);
                            PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("failed", "printer_offline", printerForJob.IsOnlineStation));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Printer kontrolü sırasında hata oluştu");
            }
            // The old source is disposed and replaced under the same lock ForcePrintJobWorkNow
            // cancels under, so a wake request cancels the token of the coming wait. A cancelled
            // wait just ends early.
            CancellationToken delayToken;
            lock (_printJobLock)
            {
                _ctsPrintJobs.Dispose();
                _ctsPrintJobs = new CancellationTokenSource();
                delayToken = _ctsPrintJobs.Token;
            }
            try
            {
                await Task.Delay(_checkInterval, delayToken);
            }
            catch (OperationCanceledException)
            {

            }
        }
    }

    /// <summary>
    /// Asks the operator to confirm an intentional solo 2-inch cut print for a paired
    /// 2×6 job that never found a partner within 60 s.
    /// </summary>
    private void WarnAboutUnmatchedPair(PrintResultLocalEntity job)
    {
        // The dialog callback may run much later, so it reloads the job by id and prints only if
        // the job is still Queued. It goes through Print(entity, printer), and the combine status
        // listeners are told afterwards.
        int jobLocalId = job.LocalId;
        _userDialogNotifier.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            "An unmatched 2x6 print has been waiting to be paired with another 2x6. Print it alone now?",
            "Waiting for a Match",
            "Print Alone Now", async () =>
        {


            var target = Repository.GetById(jobLocalId);
            if (target is null || target.JobStatus != PrintJobStatus.Queued) return;
            if (!TryPinPrinterForJob(target)) return;
            var p = CurrentPrinter;
            if (p is null) return;
            Repository.UpdatePrintJobStatus(jobLocalId, PrintJobStatus.Printing);
            if (p.IsOnlineStation || p.IsOnline)
                await Print(target, p);
            else
                Repository.UpdatePrintJobStatus(jobLocalId, PrintJobStatus.Failed,
                    DeviceIdentity.DeviceUniqueIdentifier, p.Name);
            CombineStatusChanged?.Invoke(this, EventArgs.Empty);
        },
            "Keep Waiting");
    }


    /// <summary>
    /// Builds a side-by-side composite of two 2-inch-strip jobs and prints
    /// it as a single sheet on the active printer. Both jobs are marked
    /// Printing → Success/Failed in lockstep since the physical artifact is shared.
    /// </summary>
    private async Task PrintCombinedPairAsync(PrintResultLocalEntity a, PrintResultLocalEntity b, PrinterViewModel currentPrinter)
    {
        // Flip BEFORE we compose so the overlay paints "Printing..." while the
        // printer spins up.
        Repository.UpdatePrintJobStatus(a.LocalId, PrintJobStatus.Printing);
        Repository.UpdatePrintJobStatus(b.LocalId, PrintJobStatus.Printing);

        // If either image is missing from the local repository, no composite is made, and both
        // jobs fail without a PrintJobFinished event.
        var bytesA = _imageService.Repository.GetById(a.RelatedImageLocalId)?.GetImageBytes();
        var bytesB = _imageService.Repository.GetById(b.RelatedImageLocalId)?.GetImageBytes();
        var composite = (bytesA is not null && bytesB is not null)
            ? GalriVio.Client.ImageProcessorLibrary.Services.TwoUpPrintComposer.ComposeSideBySide(bytesA, bytesB)
            : null;

        if (composite is null)
        {
            Repository.UpdatePrintJobStatus(a.LocalId, PrintJobStatus.Failed,
                DeviceIdentity.DeviceUniqueIdentifier, currentPrinter.Name);
            Repository.UpdatePrintJobStatus(b.LocalId, PrintJobStatus.Failed,
                DeviceIdentity.DeviceUniqueIdentifier, currentPrinter.Name);
            return;
        }

        // Calibration comes from the first job only. The declared size is the composite's pixel
        // size, named 6x4 when landscape or square and 4x6 otherwise.
        var options = new PrintOptions
        {
            PrinterName = currentPrinter.Name,
            HorizontalScale = (float)(a.Request?.HorizontalScale ?? 1f),
            VerticalScale = (float)(a.Request?.VerticalScale ?? 1f),
            HorizontalPan = (float)(a.Request?.HorizontalPan ?? 0),
            VerticalPan = (float)(a.Request?.VerticalPan ?? 0),
            DeclaredSize = new GalriVio.PrintLibrary.Core.Models.DeclaredPrintSize
            {
                WidthPx = composite.Width,
                HeightPx = composite.Height,



                SizeName = (composite.Width >= composite.Height) ? "6x4" : "4x6"
            },
            Use2InchCut = (a.Request?.Use2InchCut ?? false)
        };

        System.Diagnostics.Trace.WriteLine($"[WCM-DISPATCH] combine printer='{currentPrinter?.Name}' id='{currentPrinter?.Id}' isWcm={currentPrinter?.IsWcmPrinter} cut={options.Use2InchCut} declared={options.DeclaredSize?.SizeName}");

        // A PixCut printer is rejected after composing, and both jobs fail with the same message.
        if (currentPrinter.IsPixCutPrinter)
        {

            PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("failed", "pixcut_unsupported_size", false)
            {
                ErrorMessage = "PixCut sticker printer cannot print combined 2x6 strips (4x7 sticker sheets only)"
            });
            Repository.UpdatePrintJobStatus(a.LocalId, PrintJobStatus.Failed, DeviceIdentity.DeviceUniqueIdentifier, currentPrinter.Name,
                "PixCut sticker printer cannot print combined 2x6 strips (4x7 sticker sheets only)");
            Repository.UpdatePrintJobStatus(b.LocalId, PrintJobStatus.Failed, DeviceIdentity.DeviceUniqueIdentifier, currentPrinter.Name,
                "PixCut sticker printer cannot print combined 2x6 strips (4x7 sticker sheets only)");
            return;
        }

        // WCM printers go through PrintWithWcmAsync and every other printer through the derived
        // class. Both jobs receive the same final status and error text.
        var result = currentPrinter.IsWcmPrinter
            ? await PrintWithWcmAsync(composite.Bytes, options, currentPrinter)
            : await Print(composite.Bytes, options);

        PrintJobFinished?.Invoke(this, new PrintJobFinishedArg(
            result.Success ? "success" : "failed",
            result.Success ? "" : "print_error",
            currentPrinter?.IsOnlineStation ?? false, options.PaperDiagnostics)
        {
            ErrorMessage = result.ErrorMessage,
            Job = DescribeJob(options, currentPrinter)
        });
        var finalStatus = result.Success ? PrintJobStatus.Success : PrintJobStatus.Failed;
        var errMsg = result.Success ? null : (result.ErrorMessage ?? "");
        Repository.UpdatePrintJobStatus(a.LocalId, finalStatus, DeviceIdentity.DeviceUniqueIdentifier, currentPrinter.Name, errMsg);
        Repository.UpdatePrintJobStatus(b.LocalId, finalStatus, DeviceIdentity.DeviceUniqueIdentifier, currentPrinter.Name, errMsg);
    }

    /// <summary>
    /// Dispatches one stored job to a printer. The image is found by RelatedImageLocalId, or
    /// failing that by cloud id; a missing image fails the job. Local, WCM and PixCut printers
    /// receive bytes here. An online station instead gets the job's request retargeted to it and
    /// saved, to be printed remotely.
    /// </summary>
    private async Task<PrintResultLocalEntity?> Print(PrintResultLocalEntity entity, PrinterViewModel printer)
    {
        System.Diagnostics.Trace.WriteLine($"[WCM-DISPATCH] Print(entity) girdi localId={entity?.LocalId} | current='{printer?.Name}' id='{printer?.Id}' isWcm={printer?.IsWcmPrinter} isOnlineStation={printer?.IsOnlineStation} | selected={SelectedPrinters.Count}");
        var imageEntity = _imageService.Repository.GetById(entity.RelatedImageLocalId);
        if (imageEntity is null)
        {
            var imageResult = _imageService.Repository.GetByCloudId(entity.Request.ImageCloudId!);
            if (imageResult is null || !imageResult.Success)
            {
                entity.JobStatus = PrintJobStatus.Failed;
                Repository.UpdatePrintJobStatus(entity.LocalId, PrintJobStatus.Failed);
                PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("failed", "image_missing", printer?.IsOnlineStation ?? false));
                return entity;
            }

            // RemoteOnly means the image has not been downloaded yet; the job goes back to Queued
            // and a later drain pass tries again.
            if (imageResult.ResponseObject!.CurrentSyncStatus == SyncStatus.RemoteOnly)
            {
                entity.JobStatus = PrintJobStatus.Queued;
                Repository.Update(entity, false);
                return entity;
            }

            // Repairs the job's links to the image found by cloud id, and continues with the saved
            // copy when that update succeeds.
            imageEntity = imageResult.ResponseObject;
            entity.RelatedImageLocalId = imageEntity.LocalId;
            entity.Request.ImageCloudId = imageEntity.CloudId;
            var fixedEntityDb = Repository.UpdateImageDbInfo(entity);
            if (fixedEntityDb.Success)
                entity = fixedEntityDb.ResponseObject!;
        }

        if (!printer.IsOnlineStation)
        {
            var imageBytes = imageEntity.GetImageBytes();
            // PixCut runs in the background through StartPixCutJob. The entity is returned while
            // still Printing, and its final status is set when that job ends.
            if (printer.IsPixCutPrinter)
            {
                System.Diagnostics.Trace.WriteLine($"[PIXCUT] is baslatiliyor localId={entity.LocalId} printer='{printer.Name}' id='{printer.Id}' bytes={imageBytes?.Length ?? 0}");
                StartPixCutJob(entity, printer, imageBytes ?? Array.Empty<byte>());
                return entity;
            }

            var options = new PrintOptions(entity.Request);
            options.PrinterName = printer.Name;




            // A strip with the 2-inch cut, on a printer that reports cut support or any WCM
            // printer, is padded with a blank half to a full sheet. The declared size becomes the
            // padded image's, 6x4 or 4x6 by orientation. If padding returns null, the original
            // bytes and size are kept.
            if (entity.Request?.DeclaredSize is { IsStrip: true }
                && entity.Request?.Use2InchCut == true
                && !string.IsNullOrWhiteSpace(printer.Id)
                && (SupportsTwoInchCut(printer.Id) || printer.IsWcmPrinter))
            {
                var padded = ImageProcessorLibrary.Services.TwoUpPrintComposer.ComposeSoloWithBlankHalf(imageBytes, true);
                if (padded is not null)
                {
                    imageBytes = padded.Bytes;
                    options.DeclaredSize = new GalriVio.PrintLibrary.Core.Models.DeclaredPrintSize
                    {
                        WidthPx = padded.Width,
                        HeightPx = padded.Height,
                        SizeName = (padded.Width >= padded.Height) ? "6x4" : "4x6"
                    };
                }
            }

            System.Diagnostics.Trace.WriteLine($"[WCM-DISPATCH] solo printer='{printer?.Name}' id='{printer?.Id}' isWcm={printer?.IsWcmPrinter} cut={options.Use2InchCut} declared={options.DeclaredSize?.SizeName}");
            var result = printer.IsWcmPrinter
                ? await PrintWithWcmAsync(imageBytes, options, printer)
                : await Print(imageBytes, options);
            if (result.Success)
            {
                PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("success", "", printer?.IsOnlineStation ?? false, options.PaperDiagnostics) { Job = DescribeJob(options, printer) });
                return Repository.UpdatePrintJobStatus(entity.LocalId, PrintJobStatus.Success, DeviceIdentity.DeviceUniqueIdentifier, printer.Name).ResponseObject!;
            }
            else
            {
                PrintJobFinished?.Invoke(this, new PrintJobFinishedArg("failed", "print_error", printer?.IsOnlineStation ?? false, options.PaperDiagnostics) { ErrorMessage = result.ErrorMessage, Job = DescribeJob(options, printer) });
                return Repository.UpdatePrintJobStatus(entity.LocalId, PrintJobStatus.Failed, DeviceIdentity.DeviceUniqueIdentifier, printer.Name, result.ErrorMessage ?? "").ResponseObject!;
            }
        }
        // Online-station branch: the request is retargeted to the station's device and printer
        // name. If the image is not yet in the cloud, the job is saved with Update(entity, true)
        // and put back to Queued. Otherwise it is saved with the image's cloud id.
        entity.Request.TargetDeviceUniqueIdentifier = printer.DeviceInfo.DeviceUniqueIdentifier;
        entity.Request.PrinterName = printer.Name;

        if (imageEntity.IsCloudObjectExist is false)
        {
            _printRepository.Update(entity, true);
            _printRepository.UpdatePrintJobStatus(entity.LocalId, PrintJobStatus.Queued);
            return entity;
        }
        entity.Request.TargetDeviceUniqueIdentifier = printer.DeviceInfo.DeviceUniqueIdentifier;
        entity.Request.ImageCloudId = imageEntity.CloudId;
        entity.Request.PrinterName = printer.Name;
        return _printRepository.Update(entity, false).ResponseObject!;
    }

    /// <summary>
    /// Raised from discovery, selection changes and busy-state changes so the UI can redraw printer
    /// lists.
    /// </summary>
    protected void InvokePrintersChanged() => PrintersChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Summarises what was sent, for PrintJobFinished. Transport falls back to "wcm" for WCM
    /// printers when the options recorded none.
    /// </summary>
    private static PrintJobDetails DescribeJob(PrintOptions options, PrinterViewModel? printer) =>
        new(printer?.Name ?? "",
            options.Transport ?? (printer?.IsWcmPrinter == true ? "wcm" : ""),
            options.MediaRequested ?? "",
            options.HorizontalScale,
            options.VerticalScale,
            options.HorizontalPan,
            options.VerticalPan,
            options.SentImageWidthPx,
            options.SentImageHeightPx);

    /// <summary>
    /// Payload of PrintJobFinished. Status is "success" or "failed". Reason is a short code such as
    /// print_error, printer_offline or target_printer_missing, and is empty on success.
    /// PrinterOnlineStation tells whether a remote station was involved.
    /// </summary>
    public record PrintJobFinishedArg(
        string Status,
        string Reason,
        bool PrinterOnlineStation,
        PaperResolveDiagnostics? Paper = null)
    {

        public string? ErrorMessage { get; init; }

        public PrintJobDetails? Job { get; init; }
    }

    public record PrintJobDetails(
        string PrinterName,
        string Transport,
        string MediaRequested,
        float HorizontalScale,
        float VerticalScale,
        float HorizontalPan,
        float VerticalPan,
        int ImageWidthPx,
        int ImageHeightPx);


    public event EventHandler<PrinterScanDiagnosticArg>? PrinterScanDiagnostic;

    /// <summary>
    /// The raise helpers swallow any exception thrown by a listener, so discovery and printing
    /// carry on regardless of subscribers.
    /// </summary>
    protected void RaisePrinterScanDiagnostic(string transport, int found, string detail)
    {
        try { PrinterScanDiagnostic?.Invoke(this, new PrinterScanDiagnosticArg(transport, found, detail)); }
        catch { }
    }

    public record PrinterScanDiagnosticArg(string Transport, int Found, string Detail);



    public event EventHandler<PrintWarningArg>? PrintWarning;

    protected void RaisePrintWarning(string kind, string declared, string loadedMedia, string chosenPaper)
    {
        try { PrintWarning?.Invoke(this, new PrintWarningArg(kind, declared ?? string.Empty, loadedMedia ?? string.Empty, chosenPaper ?? string.Empty)); }
        catch { }
    }

    public record PrintWarningArg(string Kind, string Declared, string LoadedMedia, string ChosenPaper);


    public event EventHandler<PrintJobTrackedArg>? PrintJobTracked;

    protected void RaisePrintJobTracked(PrintJobTrackedArg arg)
    {
        try { PrintJobTracked?.Invoke(this, arg); }
        catch { }
    }

    public record PrintJobTrackedArg(
        string JobState,
        bool Final,
        long ElapsedMs,
        string PrinterState,
        string PrinterReasons,
        string PrinterMessage,
        string UriScheme,
        string MakeModel,
        string Source);

    /// <summary>
    /// Default for platforms that cannot describe a connection: an empty scheme and model.
    /// </summary>
    public virtual Task<PrinterConnectionInfo> DescribePrinterConnectionAsync(PrinterViewModel printer)
        => Task.FromResult(PrinterConnectionInfo.Empty);

    /// <summary>
    /// The spool-level brand of a generic-driver printer, or null when it is not known.
    /// </summary>
    public virtual Task<string?> GetGenericDriverBrandAsync(PrinterViewModel printer)
        => Task.FromResult<string?>(null);

    /// <summary>
    /// Empty is the shared blank value; the extra fields default to empty strings.
    /// </summary>
    public record PrinterConnectionInfo(string UriScheme, string MakeModel)
    {
        public static readonly PrinterConnectionInfo Empty = new("", "");
        public string DocumentFormats { get; init; } = "";
        public string MediaInfo { get; init; } = "";
    }

    /// <summary>Not every printer can cut 2-inch panoramic strips.</summary>
    public enum TwoInchCutSupport
    {
        Yes,
        No,
        Unknown
    }


    /// <summary>
    /// Pair progress for the UI: the number of strips pending (capped at two when a pass starts)
    /// and whether a combined sheet is printing now.
    /// </summary>
    public event EventHandler? CombineStatusChanged;

    public int PendingCombineCount { get; private set; }

    public bool IsCombinePrinting { get; private set; }



    /// <summary>
    /// Raises CombineStatusChanged only when the count or the flag actually changes, so the drain
    /// loop can call it on every pass.
    /// </summary>
    private void SetCombineStatus(int pendingCount, bool isPrinting)
    {
        if (PendingCombineCount == pendingCount && IsCombinePrinting == isPrinting) return;
        PendingCombineCount = pendingCount;
        IsCombinePrinting = isPrinting;
        CombineStatusChanged?.Invoke(this, EventArgs.Empty);
    }
    public async Task SelectPrinterAsync(string printerId)
    {
        await AddSelectedPrinterAsync(printerId);
    }

    /// <summary>
    /// True only for Yes; Unknown counts as unsupported. The base rule treats the argument as an
    /// Id, which is why Print passes printer.Id.
    /// </summary>
    public bool SupportsTwoInchCut(string printerName) =>
        GetTwoInchCutSupport(printerName) == TwoInchCutSupport.Yes;

    public virtual bool TwoInchCutRequiresFourBySix(string printerName) => false;

    /// <summary>
    /// Whether the printer can run a hardware-calibration cut. Defaults to <c>false</c>.
    /// </summary>
    public virtual bool CanCalibrateTwoInchCut(string printerName) => false;



    public enum CutCalibrationResult
    {
        Failed,
        Cancelled,
        CutNotEnabled,
        Captured,
    }


    /// <summary>
    /// Default: calibration capture reports Failed with no summary.
    /// </summary>
    public virtual (CutCalibrationResult result, string? settingsSummary) CaptureTwoInchCutCalibration(string printerName)
        => (CutCalibrationResult.Failed, null);

    public virtual TwoInchCutSupport GetTwoInchCutSupport(string printerName)
        => IsWcmId(printerName) ? TwoInchCutSupport.Yes : TwoInchCutSupport.No;

    /// <summary>
    /// No printer, a blank Id or any online station gives Unknown; everything else defers to the Id
    /// overload.
    /// </summary>
    public TwoInchCutSupport GetTwoInchCutSupport(PrinterViewModel? printer)
    {
        if (printer is null || string.IsNullOrWhiteSpace(printer.Id))
            return TwoInchCutSupport.Unknown;


        if (printer.IsOnlineStation)
            return TwoInchCutSupport.Unknown;

        return GetTwoInchCutSupport(printer.Id);
    }
    public event EventHandler? PrintersChanged;

    public event PropertyChangedEventHandler? PropertyChanged;


    public event EventHandler<PrintJobFinishedArg>? PrintJobFinished;
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Shows a remote station's failure to the operator, keeping only the text before the first "
    /// || ". Example: "Paper out || code 12" shows "Paper out". A separator at position 0 is not
    /// trimmed, and an empty or missing message falls back to a generic text.
    /// </summary>
    internal void OnlineStationPrintEnded(PrintResultLocalEntity? responseObject)
    {

        string? raw = responseObject?.ErrorMessage;
        int sep = raw?.IndexOf(" || ", StringComparison.Ordinal) ?? -1;
        if (sep > 0) raw = raw![..sep];

        string message = string.IsNullOrWhiteSpace(raw)
            ? "The print job failed on the remote print station."
            : raw;
        _userDialogNotifier.ShowDialogMessageAsync(
            UserDialogNotifierType.Error, message, "Print Failed");
    }

    /// <summary>
    /// Case-insensitive prefix checks; a null id never matches.
    /// </summary>
    protected static bool IsWcmId(string? printerId) =>
        printerId != null && printerId.StartsWith("wcm://", StringComparison.OrdinalIgnoreCase);

    protected static bool IsPixCutId(string? printerId) =>
        printerId != null && printerId.StartsWith(PixCutIdPrefix, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Derived classes return a device provider on platforms that support PixCut. The base returns
    /// null, which turns every PixCut feature off.
    /// </summary>
    protected virtual Interfaces.IPixCutDeviceProvider? PixCutDeviceProvider => null;

    /// <summary>
    /// Resolved on first access and then fixed, so later changes to PixCutDeviceProvider are not
    /// seen. The coordinator's log lines go to Trace.
    /// </summary>
    protected PixCutPrintCoordinator? PixCut
    {
        get
        {
            if (!_pixCutResolved)
            {
                _pixCutResolved = true;
                var provider = PixCutDeviceProvider;
                if (provider is not null)
                    _pixCut = new PixCutPrintCoordinator(provider,
                        line => System.Diagnostics.Trace.WriteLine(line));
            }
            return _pixCut;
        }
    }

    public PixCutJobRecord? LastPixCutJob => PixCut?.LastJob;

    public bool IsPixCutSupported => PixCut is not null;

    /// <summary>
    /// A non-PixCut printer or an unsupported platform returns an error tuple without probing.
    /// </summary>
    public Task<(PixCutDeviceInfo? info, PixCutStatus? status, string? error)> ProbePixCutAsync(
        PrinterViewModel? printer)
    {
        var pc = PixCut;
        if (pc is null || printer is not { IsPixCutPrinter: true })
            return Task.FromResult<(PixCutDeviceInfo?, PixCutStatus?, string?)>(
                (null, null, "not a PixCut printer"));
        return pc.ProbeAsync(printer.Id);
    }

    /// <summary>
    /// Without an image, a generated test sheet is used; the current cut settings apply either way.
    /// </summary>
    public PixCutStickerJob BuildPixCutPreview(byte[]? image = null) =>
        PixCutStickerBuilder.Build(image ?? PixCutTestSheet.CreatePng(), ReadPixCutCutOptions());

    /// <summary>
    /// Prints a test sheet outside the job queue. It refuses while the printer is busy and marks it
    /// busy for the duration, so the drain loop holds PixCut jobs back. Afterwards it always clears
    /// busy and wakes the queue.
    /// </summary>
    public async Task<PixCutJobResult> PrintPixCutTestAsync(PrinterViewModel? printer, CancellationToken ct = default)
    {
        var pc = PixCut;
        if (pc is null || printer is not { IsPixCutPrinter: true })
            return new PixCutJobResult(PixCutJobOutcome.NotReady, null, false,
                Array.Empty<int>(), "not a PixCut printer", TimeSpan.Zero);

        if (printer.IsBusy)
            return new PixCutJobResult(PixCutJobOutcome.NotReady, null, false,
                Array.Empty<int>(), "printer is busy with another job", TimeSpan.Zero);

        printer.IsBusy = true;
        InvokePrintersChanged();
        try
        {
            return await pc.PrintTestSheetAsync(printer.Id, ReadPixCutCutOptions(), ct).ConfigureAwait(false);
        }
        finally
        {
            printer.IsBusy = false;
            InvokePrintersChanged();
            ForcePrintJobWorkNow();
        }
    }

    /// <summary>
    /// Reads the _pixCut field directly, so building the zip does not trigger provider resolution.
    /// Without a coordinator, the job record and activity log are passed as null.
    /// </summary>
    public byte[] BuildPixCutDiagnosticsZip(string appVersion, string? note = null,
        IReadOnlyList<(string name, byte[] bytes)>? extraFiles = null)
        => PixCutDiagnostics.BuildZip(LastPixCutJob, appVersion, note, extraFiles, _pixCut?.ActivityLog);

    /// <summary>
    /// Detaches from auth and repository events, stops the loops and the drain wait, then lets the
    /// derived class release its resources. Exceptions from that last step are ignored.
    /// </summary>
    public void Dispose()
    {
        _auth.LoginStatusChanged -= Auth_LoginStatusChanged;
        _printRepository.PrintsMutated -= InvalidatePrintCounts;
        _cts.Cancel();
        _cts.Dispose();
        lock (_printJobLock)
        {
            _ctsPrintJobs.Cancel();
            _ctsPrintJobs.Dispose();
        }


        try { DisposePlatformResources(); } catch { }
    }

    /// <summary>
    /// Empty hook that derived classes override to release their own resources.
    /// </summary>
    protected virtual void DisposePlatformResources()
    {

    }
}
