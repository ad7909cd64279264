/*
 * Backs a Blazor print-settings page. It mirrors the printer service's selected printers as tabs,
 * loads and saves each printer's scale and pan values, and restores each printer's test-print
 * paper choice. Event-level print options are stored through the settings service. The service's
 * PrintersChanged event refreshes the connected and available lists, and each refresh recomputes
 * the two-inch cut gate and starts background generic-driver checks. Slider changes are written
 * after a 250 ms pause, and Dispose writes any pending change and unhooks the event. Test prints
 * and cut calibration report back through toasts and telemetry.
 */
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.PrintLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using System.Drawing.Printing;
using System.Globalization;
using GalriVio.PrintLibrary.Core.Constants;
using GalriVio.PrintLibrary.Core.Models;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for the Print Settings page. Manages printer discovery, selection,
/// and per-printer display fine-tuning (H/V scale and position).
/// </summary>
public class PrintSettingsViewModel : ObservableObject, IDisposable
{
    private readonly ISettingsService _settingsService;
    private readonly PrinterServiceBase _printerService;
    private readonly PrinterHardwareRepository _hardwareRepository;
    private readonly ImageProcessorLocalService _imageService;
    private readonly ToastService _toast;
    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// Collaborators are stored as given. None are checked for null here.
    /// </summary>
    public PrintSettingsViewModel(
        ISettingsService settingsService,
        PrinterServiceBase printerService,
        PrinterHardwareRepository hardwareRepository,
        ImageProcessorLocalService imageService,
        ToastService toast,
        IAppTelemetry telemetry)
    {
        _settingsService = settingsService;
        _printerService = printerService;
        _hardwareRepository = hardwareRepository;
        _imageService = imageService;
        _toast = toast;
        _telemetry = telemetry;

        // The event subscription keeps this instance referenced by the printer service until
        // Dispose removes the handler.
        _printerService.PrintersChanged += OnPrintersChanged;
    }

    // --- Printer Data ---

    private void OnPrintersChanged(object? sender, EventArgs e)
    {
        LogPrinterState("OnPrintersChanged");

        // Fresh connection may have finished querying cut support —
        // wipe cached results so the warning and tooltip show the
        // printer's actual capability.
        lock (_cutSupportCache)
        {
            _cutSupportCache.Clear();
        }

        // The connected tabs are refreshed first. The available list changes only while the
        // add-printer modal is open.
        RefreshConnectedPrinters();
        RefreshAvailablePrintersFromService();
    }

    private void LogPrinterState(string caller)
    {
    }

    /// <summary>
    /// Fills the backing fields directly rather than through the setters, so loading neither saves
    /// the values back nor logs telemetry. Nothing is read when no event is selected. Any exception
    /// leaves the field defaults in place so the page still renders. The stored auto-print count is
    /// taken as is, without the 1 to 5 clamp the setter applies.
    /// </summary>
    public void LoadSettings()
    {
        try
        {
            if (!_settingsService.IsEventSelected())
                return;

            // A missing setting falls back to these defaults: print button on, auto print off, one
            // copy, two-inch cut off.
            _printButtonEnabled = _settingsService.GetValue<bool?>("PrinterEnabled") ?? true;
            _autoPrintEnabled = _settingsService.GetValue<bool?>("PrinterAutoPrintEnabled") ?? false;
            _autoPrintCount = _settingsService.GetValue<int?>("PrinterAutoPrintCount") ?? 1;
            _twoInchCutEnabled = _settingsService.GetValue<bool?>("Printer2InchCutEnabled") ?? false;

            LogPrinterState("LoadSettings");
            RefreshConnectedPrinters();
            // An empty property name tells bindings that every property may have changed, which
            // covers the fields set above without their setters.
            OnPropertyChanged(string.Empty);
        }
        catch
        {
            // ignored
        }
    }

    private List<PrinterViewModel> _connectedPrinters = new();
    public List<PrinterViewModel> ConnectedPrinters
    {
        get => _connectedPrinters;
        set => SetProperty(ref _connectedPrinters, value);
    }

    /// <summary>
    /// Copies the service's selected printers into a new list, so SetProperty sees a new reference
    /// and raises a change even when the members are the same.
    /// </summary>
    private void RefreshConnectedPrinters()
    {
        var selected = _printerService.SelectedPrinters.ToList();
        ConnectedPrinters = selected;

        // The cut gate and the driver warnings are re-derived from the new list, so they must run
        // after ConnectedPrinters is assigned.
        UpdateCanUseTwoInchCut();
        UpdateGenericDriverWarnings();

        // Keeps the tab index in range. With three printers and tab 2 selected, removing one
        // leaves a count of 2, so the index resets to 0. With no printers the index is left alone
        // and SelectedPrinter reads null.
        if (SelectedPrinterIndex >= selected.Count && selected.Count > 0)
            SelectedPrinterIndex = 0;

        // Slider values are reloaded only when the selected printer differs from the one whose
        // values are shown. A refresh for the same printer therefore leaves the sliders untouched.
        if (selected.Count > 0 && SelectedPrinter != null && SelectedPrinter.Id != _loadedFineTunePrinterId)
            LoadFineTuneForCurrentPrinter();
    }

    private void RefreshAvailablePrintersFromService()
    {
        if (ShowAddPrinterModal)
        {
            // Drops entries with an empty id or name, then lists online printers first and sorts
            // by name within each group.
            AvailablePrinters = _printerService.Printers
                .Where(p => !string.IsNullOrEmpty(p.Id) && !string.IsNullOrEmpty(p.Name))
                .OrderByDescending(p => p.IsOnline)
                .ThenBy(p => p.Name)
                .ToList();
        }
    }

    // --- Printer Tabs ---

    private int _selectedPrinterIndex;
    public int SelectedPrinterIndex
    {
        get => _selectedPrinterIndex;
        set => SetProperty(ref _selectedPrinterIndex, value);
    }

    /// <summary>
    /// Recomputed on every read from the current list and index. It returns null when the index is
    /// out of range.
    /// </summary>
    public PrinterViewModel? SelectedPrinter =>
        ConnectedPrinters.Count > SelectedPrinterIndex && SelectedPrinterIndex >= 0
            ? ConnectedPrinters[SelectedPrinterIndex] : null;

    // --- Add Printer Modal ---

    private bool _showAddPrinterModal;
    public bool ShowAddPrinterModal
    {
        get => _showAddPrinterModal;
        set => SetProperty(ref _showAddPrinterModal, value);
    }

    private List<PrinterViewModel> _availablePrinters = new();
    public List<PrinterViewModel> AvailablePrinters
    {
        get => _availablePrinters;
        set => SetProperty(ref _availablePrinters, value);
    }

    public void OpenAddPrinterModal()
    {
        // Uses the same filter and ordering as the refresh from PrintersChanged, so both paths
        // show the modal list alike.
        AvailablePrinters = _printerService.Printers
            .Where(p => !string.IsNullOrEmpty(p.Id) && !string.IsNullOrEmpty(p.Name))
            .OrderByDescending(p => p.IsOnline)
            .ThenBy(p => p.Name)
            .ToList();
        _telemetry.Log("printer_add_modal_opened", ("available_printer_count", AvailablePrinters.Count));
        ShowAddPrinterModal = true;
    }

    public void CloseAddPrinterModal()
    {
        _telemetry.Log("printer_add_modal_closed");
        ShowAddPrinterModal = false;
    }

    /// <summary>
    /// Ignores a printer whose id is already selected, so adding twice does nothing.
    /// </summary>
    public async void AddPrinter(PrinterViewModel printer)
    {
        if (_printerService.SelectedPrinters.Any(p => p.Id == printer.Id))
            return;

        await _printerService.AddSelectedPrinterAsync(printer.Id);
        RefreshConnectedPrinters();
        ShowAddPrinterModal = false;

        // Describing the connection is best effort. If the call throws, the empty info is logged
        // instead.
        var connection = PrinterServiceBase.PrinterConnectionInfo.Empty;
        try { connection = await _printerService.DescribePrinterConnectionAsync(printer); } catch { }
        _telemetry.Log("printer_added",
            ("is_online", printer.IsOnline),
            ("is_online_station", printer.IsOnlineStation),
            ("connected_printer_count", _printerService.SelectedPrinters.Count),
            ("printer_name", printer.Name ?? ""),
            ("kind", printer.IsWcmPrinter ? "wcm" : printer.IsCupsPrinter ? "cups" : printer.IsOnlineStation ? "station" : "os"),
            ("uri_scheme", connection.UriScheme),
            ("make_model", connection.MakeModel),
            ("document_formats", TelemetryScrub.Scrub(connection.DocumentFormats)),
            ("media_info", TelemetryScrub.Scrub(connection.MediaInfo)));
    }

    public async void RemovePrinter(PrinterViewModel printer)
    {
        await _printerService.RemoveSelectedPrinterAsync(printer.Id);

        // Forgets the driver answer, so re-adding this printer runs the generic-driver check
        // again.
        lock (_genericDriverBrands)
            _genericDriverBrands.Remove(printer.Id);

        RefreshConnectedPrinters();
        _telemetry.Log("printer_removed",
            ("is_online", printer.IsOnline),
            ("connected_printer_count", _printerService.SelectedPrinters.Count),
            ("printer_name", printer.Name ?? ""));
    }

    /// <summary>
    /// Asks the service to rescan local printers. Unlike the other two paths, it assigns the full
    /// service list without the id and name filter or the online-first sort.
    /// </summary>
    public void RefreshPrinterList()
    {
        _printerService.UpdateLocalPrinters();
        AvailablePrinters = _printerService.Printers.ToList();
        _telemetry.Log("printer_list_refreshed", ("available_printer_count", AvailablePrinters.Count));
    }

    // --- Per-Printer Display Fine-Tuning (H/V Scale & Position) ---

    private double _horizontalPosition = 0;
    /// <summary>
    /// Pan values are kept in the stored unit and rounded to two decimals on load. Each setter
    /// persists only when the value actually changed.
    /// </summary>
    public double HorizontalPosition
    {
        get => _horizontalPosition;
        set
        {
            if (SetProperty(ref _horizontalPosition, value))
                PersistFineTuning();
        }
    }

    private double _verticalPosition = 0;
    public double VerticalPosition
    {
        get => _verticalPosition;
        set
        {
            if (SetProperty(ref _verticalPosition, value))
                PersistFineTuning();
        }
    }

    /// <summary>
    /// Scales are shown as percentages. 100 here stands for a stored factor of 1.0.
    /// </summary>
    private double _horizontalScale = 100;
    public double HorizontalScale
    {
        get => _horizontalScale;
        set
        {
            if (SetProperty(ref _horizontalScale, value))
                PersistFineTuning();
        }
    }

    private double _verticalScale = 100;
    public double VerticalScale
    {
        get => _verticalScale;
        set
        {
            if (SetProperty(ref _verticalScale, value))
                PersistFineTuning();
        }
    }

    /// <summary>
    /// Reloads the slider values even when the same tab is chosen again.
    /// </summary>
    public void SelectPrinterTab(int index)
    {
        _telemetry.Log("printer_tab_selected", ("index", index));
        SelectedPrinterIndex = index;
        LoadFineTuneForCurrentPrinter();
    }

    /// <summary>
    /// Set while the load method assigns the sliders, so the loaded values are not scheduled for
    /// saving.
    /// </summary>
    private bool _suppressFineTunePersist;
    /// <summary>
    /// Id of the printer whose values the sliders currently hold. The refresh path compares against
    /// it.
    /// </summary>
    private string? _loadedFineTunePrinterId;

    private void LoadFineTuneForCurrentPrinter()
    {
        var printer = SelectedPrinter;
        if (printer == null) return;

        // Reads the hardware row by printer id and name.
        var entity = _hardwareRepository.GetPrinter(printer.Id, printer.Name);

        _suppressFineTunePersist = true;
        HorizontalPosition = Math.Round(entity.HorizontalPan, 2);
        VerticalPosition = Math.Round(entity.VerticalPan, 2);
        // Converts stored factors to percentages. For example, 0.9875 becomes 98.75, and 1.00456
        // becomes 100.46 after rounding to two places.
        HorizontalScale = Math.Round(entity.HorizontalScale * 100, 2);
        VerticalScale = Math.Round(entity.VerticalScale * 100, 2);
        // Cleared right after the four assignments, so later user changes are saved again.
        _suppressFineTunePersist = false;

        _loadedFineTunePrinterId = printer.Id;

        // Restore the printer's last-choice test print size, if it has one. A
        // brand-new row's empty column falls back to the selector's own Default.
        if (!string.IsNullOrEmpty(entity.TestPrintPaperName)
            && !string.Equals(entity.TestPrintPaperName, _selectedTestPrintPaperName, StringComparison.OrdinalIgnoreCase))
        {
            // Assigns the field directly so the selector's setter does not write the same value
            // back to the database.
            _selectedTestPrintPaperName = entity.TestPrintPaperName;
            OnPropertyChanged(nameof(SelectedTestPrintIndex));
            OnPropertyChanged(nameof(SelectedTestPrintFile));
        }
    }

    /// <summary>
    /// Token for the most recent pending save. Each slider change cancels the one before it.
    /// </summary>
    private CancellationTokenSource? _persistDebounceCts;

    /// <summary>
    /// Debounces saving. During a drag that changes a value every 50 ms, each change cancels the
    /// previous 250 ms wait, so one write happens after the drag pauses. The save task is started
    /// without awaiting it.
    /// </summary>
    private void PersistFineTuning()
    {
        if (_suppressFineTunePersist) return;
        if (SelectedPrinter == null) return;

        _persistDebounceCts?.Cancel();
        _persistDebounceCts?.Dispose();
        var cts = new CancellationTokenSource();
        _persistDebounceCts = cts;
        _ = DebouncedPersistAsync(cts.Token);
    }

    private async Task DebouncedPersistAsync(CancellationToken ct)
    {
        // A cancelled delay throws, and that ends this pending save without writing.
        try { await Task.Delay(250, ct); } catch (OperationCanceledException) { return; }

        // Also covers a cancel that arrives after the delay has finished but before this point.
        if (ct.IsCancellationRequested)
            return;

        // Reads SelectedPrinter and the slider values when the wait ends, not when the change was
        // made.
        _telemetry.Log("print_finetune_changed",
            ("printer_name", SelectedPrinter?.Name ?? ""),
            ("h_scale", HorizontalScale),
            ("v_scale", VerticalScale),
            ("h_pan", HorizontalPosition),
            ("v_pan", VerticalPosition));
        FlushFineTuning();
    }

    /// <summary>
    /// Writes the current slider values to the DB immediately. Safe to call
    /// when the user navigates away mid-drag — writes the in-memory value,
    /// doesn't wait for the debounce timer.
    /// </summary>
    private void FlushFineTuning()
    {
        var printer = SelectedPrinter;
        if (printer == null) return;

        // Turns percentages back into factors, so 98.75 becomes 0.9875. Arguments are passed in
        // the order vertical scale, horizontal scale, vertical pan, horizontal pan.
        _printerService.SetPrinterSettings(
            printer,
            VerticalScale / 100.0,
            HorizontalScale / 100.0,
            VerticalPosition,
            HorizontalPosition);
    }

    // --- Test Print (hardware verification page) ---

    private bool _isTestPrinting;
    public bool IsTestPrinting
    {
        get => _isTestPrinting;
        set => SetProperty(ref _isTestPrinting, value);
    }

    // --- Print Preview modal state ---

    private bool _showPrintPreviewModal;
    public bool ShowPrintPreviewModal
    {
        get => _showPrintPreviewModal;
        set
        {
            // Telemetry is logged only when the modal actually changes to open.
            if (SetProperty(ref _showPrintPreviewModal, value) && value)
                _telemetry.Log("print_preview_opened");
        }
    }

    /// <summary>
    /// The chosen preset is kept by name rather than by index and matched case-insensitively. It is
    /// shared by all tabs and replaced on load when a printer has its own stored choice.
    /// </summary>
    private string? _selectedTestPrintPaperName;

    /// <summary>
    /// Index of the test-print preset the user picked (or that was restored from
    /// their per-printer choice). Falls back to the first preset when no known
    /// preset is selected.
    /// </summary>
    public int SelectedTestPrintIndex
    {
        // Falls back to index 0 when no name is set or the name is not in the list.
        get => FindTestPrintIndex(_selectedTestPrintPaperName) is var i && i >= 0 ? i : 0;
        set
        {
            // Out-of-range indices are ignored. Re-picking the current name also returns early, so
            // the database is not written needlessly.
            var list = TestPrintFiles;
            if (value < 0 || value >= list.Count) return;

            var name = list[value].Name;
            if (string.Equals(name, _selectedTestPrintPaperName, StringComparison.OrdinalIgnoreCase))
                return;

            _selectedTestPrintPaperName = name;
            OnPropertyChanged(nameof(SelectedTestPrintIndex));
            OnPropertyChanged(nameof(SelectedTestPrintFile));
            // The new choice is stored against the printer selected at this moment.
            PersistTestPrintPaper(name);
        }
    }

    /// <summary>
    /// Linear, case-insensitive search. It returns -1 for a null or empty name or when nothing
    /// matches.
    /// </summary>
    private int FindTestPrintIndex(string? paperName)
    {
        if (string.IsNullOrEmpty(paperName)) return -1;

        var list = TestPrintFiles;
        for (var i = 0; i < list.Count; i++)
        {
            if (string.Equals(list[i].Name, paperName, StringComparison.OrdinalIgnoreCase))
                return i;
        }

        return -1;
    }

    private void PersistTestPrintPaper(string paperName)
    {
        var printer = SelectedPrinter;
        // With no printer selected, the choice stays only in memory.
        if (printer == null) return;

        _hardwareRepository.UpdateTestPrintPaper(printer.Id, printer.Name, paperName);
    }

    /// <summary>
    /// Exposes the service's collection instance itself, so changes made by the service show here.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<TestPrintFileViewModel> TestPrintFiles
        => _printerService.TestPrintFiles;

    public TestPrintFileViewModel? SelectedTestPrintFile
    {
        get
        {
            var files = TestPrintFiles;
            // Null only when the preset list is empty, because the index otherwise falls back to
            // an existing entry.
            return files.Count > SelectedTestPrintIndex ? files[SelectedTestPrintIndex] : null;
        }
    }

    /// <summary>
    /// Looks up the key in the "Settings" localization group.
    /// </summary>
    private static string L(string key) => LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue(key, "Settings");

    /// <summary>
    /// Builds a DeclaredPrintSize from a test-print paper preset name in inches
    /// ("WxH", e.g. "6x8"), using a 300 DPI pixel size.
    /// Returns null if the name is missing or unparseable.
    /// </summary>
    private static DeclaredPrintSize? BuildTestDeclaredSize(string? paperName)
    {
        if (string.IsNullOrWhiteSpace(paperName))
            return null;

        // Lowercasing lets "4X6" split like "4x6". Anything that does not give exactly two parts,
        // such as "6x8x2" or "A4", yields null.
        var parts = paperName.Trim().ToLowerInvariant().Split('x');
        if (parts.Length != 2)
            return null;

        if (!double.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var wIn))
            return null;
        if (!double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var hIn))
            return null;

        // Zero or negative sizes yield null, so "0x6" gets no declared size.
        if (wIn <= 0 || hIn <= 0)
            return null;

        const double Dpi = 300.0;
        // At 300 DPI, "6x8" becomes 1800 by 2400 pixels and "4.5x6" becomes 1350 by 1800. SizeName
        // keeps the name as given, untrimmed.
        return new DeclaredPrintSize
        {
            WidthPx = (int)Math.Round(wIn * Dpi),
            HeightPx = (int)Math.Round(hIn * Dpi),
            SizeName = paperName
        };
    }

    /// <summary>
    /// Checks run in a fixed order: a printer must be selected, native support ends the flow with
    /// success, and a printer that cannot be calibrated is warned about. Only then is the capture
    /// attempted. The capture runs on the calling thread.
    /// </summary>
    public void ExecuteCalibrateTwoInchCut()
    {
        var printer = SelectedPrinter;

        if (printer == null || string.IsNullOrWhiteSpace(printer.Id))
        {
            _telemetry.Log("print_calibrate_two_inch_result", ("result", "no_printer"));
            _toast.Show(L("TwoInchCutNoPrinter"), null, ToastType.Error);
            return;
        }

        // The 2-inch cut already works on this printer — no need to calibrate.
        if (_printerService.SupportsTwoInchCut(printer.Id))
        {
            _telemetry.Log("print_calibrate_two_inch_result", ("result", "already_supported"));
            _toast.Show(L("TwoInchCutReady"), null, ToastType.Success);
            return;
        }

        // This printer cannot be calibrated for the 2-inch cut.
        if (!_printerService.CanCalibrateTwoInchCut(printer.Id))
        {
            _telemetry.Log("print_calibrate_two_inch_result", ("result", "not_supported"));
            _toast.Show(L("TwoInchCutNotSupported"), null, ToastType.Warning);
            return;
        }

        try
        {
            // Only a Captured result with non-blank detail counts as success.
            var (result, detail) = _printerService.CaptureTwoInchCutCalibration(printer.Id);

            if (result == PrinterServiceBase.CutCalibrationResult.CutNotEnabled)
            {
                _telemetry.Log("print_calibrate_two_inch_result", ("result", "cut_not_enabled"));
                _toast.Show(L("TwoInchCutNotEnabledInDialog"), null, ToastType.Warning);
                return;
            }

            // Any other result, including Cancelled, shows the cancelled toast. Telemetry still
            // separates "cancelled" from "failed".
            if (result != PrinterServiceBase.CutCalibrationResult.Captured || string.IsNullOrWhiteSpace(detail))
            {
                _telemetry.Log("print_calibrate_two_inch_result",
                    ("result", result == PrinterServiceBase.CutCalibrationResult.Cancelled ? "cancelled" : "failed"));
                _toast.Show(L("TwoInchCutCalibrateCancelled"), null, ToastType.Info);
                return;
            }

            // A successful capture changes the printer's cut support — drop
            // the cache entry and re-evaluate the whole connected set.
            lock (_cutSupportCache)
            {
                _cutSupportCache.Remove(printer.Id);
            }

            // Rechecks all connected printers, so the gate turns on if this printer now reports
            // support.
            UpdateCanUseTwoInchCut();

            _telemetry.Log("print_calibrate_two_inch_result", ("result", "calibrated"));
            _toast.Show(L("TwoInchCutReady"), null, ToastType.Success);
        }
        catch (Exception ex)
        {
            _telemetry.Log("print_calibrate_two_inch_result", ("result", "error"), ("error", ex.GetType().Name));
            _toast.Show(L("Error") + ": " + ex.Message, null, ToastType.Error);
        }
    }

    /// <summary>
    /// Prints a photo at the selected test-preset size on the selected printer
    /// and reports whether the job succeeded, failed or is still queued.
    /// </summary>
    public async void ExecuteTestPrint()
    {
        if (IsTestPrinting)
            return;

        var selectedFile = SelectedTestPrintFile;
        if (selectedFile == null)
        {
            _toast.Show(L("TestPrintNoFile"), null, ToastType.Error);
            return;
        }

        IsTestPrinting = true;

        _telemetry.Log("print_test_started",
            ("paper", selectedFile.Name ?? ""),
            ("has_selected_printer", SelectedPrinter != null));

        var testResult = "unknown";
        var testError = "";

        try
        {
            // The preset's image is read from the local image repository by its local id.
            var image = _imageService.Repository.GetById(selectedFile.ImageLocalId);
            if (image == null)
            {
                testResult = "image_not_found";
                _toast.Show(L("TestPrintImageNotFound"), null, ToastType.Error);
                return;
            }

            // An unparseable preset name passes a null declared size to the job.
            var declared = BuildTestDeclaredSize(selectedFile.Name);

            var job = _printerService.GeneratePrintJob(
                image,
                null,
                SelectedPrinter,
                declaredSize: declared
            );

            // A job that fails at creation is reported at once, without polling.
            if (job.JobStatus == GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Failed)
            {
                testResult = "failed";
                testError = job.ErrorMessage ?? "";
                _toast.Show(L("TestPrintFailed"), null, ToastType.Error);
                return;
            }

            // Polls for up to about 30 seconds for a final status.
            var resultStatus = await WaitForPrintJobResultAsync(job.LocalId, TimeSpan.FromSeconds(30));
            if (resultStatus == GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Success)
            {
                testResult = "success";
                _toast.Show(L("TestPrintCompleted"), null, ToastType.Success);
                return;
            }

            if (resultStatus == GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Failed)
            {
                testResult = "failed";
                // The job row is read again so the logged error reflects the failure recorded
                // after creation.
                var post = _printerService.Repository.GetById(job.LocalId);
                testError = post?.ErrorMessage ?? "";
                _toast.Show(L("TestPrintFailed"), null, ToastType.Error);
                return;
            }

            // Any status other than Success or Failed, including a row never found, is reported as
            // still queued.
            testResult = "queued";
            _toast.Show(L("TestPrintSentToQueue"), null, ToastType.Info);
        }
        catch (Exception ex)
        {
            testResult = "error:" + ex.GetType().Name;
            testError = ex.Message;
            _toast.Show(L("Error") + ": " + ex.Message, null, ToastType.Error);
        }
        finally
        {
            // Always clears the flag and logs exactly one result for runs that got past the file
            // check, including the early image-not-found return.
            IsTestPrinting = false;
            _telemetry.Log("print_test_result",
                ("result", testResult),
                ("error_message", TelemetryScrub.Scrub(testError)));
        }
    }

    /// <summary>
    /// Elapsed time is counted in whole intervals, not by the clock, so slow repository reads
    /// stretch the real wait. With 30 s and 500 ms this is at most 60 reads. It returns the last
    /// status seen, or Queued if the row was never found.
    /// </summary>
    private async Task<GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus> WaitForPrintJobResultAsync(int jobLocalId, TimeSpan timeout)
    {
        // Starts as Queued, so a row that never appears yields Queued.
        var result = GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Queued;
        var elapsed = TimeSpan.Zero;
        var interval = TimeSpan.FromMilliseconds(500);

        while (elapsed < timeout)
        {
            var updated = _printerService.Repository.GetById(jobLocalId);

            if (updated != null)
            {
                result = updated.JobStatus;
                // Only Success or Failed end the wait early. Any other status is kept and polling
                // continues.
                if (result == GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Success
                    || result == GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus.Failed)
                    return result;
            }

            await Task.Delay(interval);
            elapsed += interval;
        }

        return result;
    }

    // --- Stripe info modal state ---

    private bool _showStripeInfoModal;
    public bool ShowStripeInfoModal
    {
        get => _showStripeInfoModal;
        set
        {
            // Telemetry is logged only when the modal actually changes to open.
            if (SetProperty(ref _showStripeInfoModal, value) && value)
                _telemetry.Log("stripe_info_opened");
        }
    }

    // --- Per-Printer Settings (Lab options) ---

    private bool _printButtonEnabled = true;
    public bool PrintButtonEnabled
    {
        get => _printButtonEnabled;
        set
        {
            // The save is started without awaiting. Telemetry follows only a real change.
            if (SetProperty(ref _printButtonEnabled, value))
            {
                _settingsService.SaveSettingAsync("PrinterEnabled", value);
                _telemetry.Log("print_button_enabled_toggled", ("enabled", value));
            }
        }
    }

    private bool _autoPrintEnabled = true;
    public bool AutoPrintEnabled
    {
        get => _autoPrintEnabled;
        set
        {
            if (SetProperty(ref _autoPrintEnabled, value))
            {
                _telemetry.Log("setting_changed", ("setting_key", nameof(PrintSettingsKeys.PrinterAutoPrintEnabled)));
                _settingsService.SaveSettingAsync("PrinterAutoPrintEnabled", value);
            }
        }
    }

    private int _autoPrintCount = 1;
    public int AutoPrintCount
    {
        get => _autoPrintCount;
        set
        {
            // Limits the count to 1 through 5, so 0 becomes 1 and 9 becomes 5. When the count is
            // already 5, setting 8 clamps to 5, so nothing changes and nothing is saved.
            var clamped = Math.Clamp(value, 1, 5);
            if (SetProperty(ref _autoPrintCount, clamped))
            {
                _telemetry.Log("setting_changed", ("setting_key", nameof(PrintSettingsKeys.PrinterAutoPrintCount)));
                _settingsService.SaveSettingAsync("PrinterAutoPrintCount", clamped);
            }
        }
    }

    private bool _twoInchCutEnabled;
    public bool TwoInchCutEnabled
    {
        get => _twoInchCutEnabled;
        set
        {
            // Unlike the other options, this toggle logs no telemetry.
            if (SetProperty(ref _twoInchCutEnabled, value))
                _settingsService.SaveSettingAsync("Printer2InchCutEnabled", value);
        }
    }

    // Warning-gate — does any connected printer report native 2-inch cut?
    // Cached per printer id.
    private bool _canUseTwoInchCut;
    public bool CanUseTwoInchCut
    {
        get => _canUseTwoInchCut;
        // Only the update method below sets this gate.
        private set => SetProperty(ref _canUseTwoInchCut, value);
    }

    /// <summary>
    /// Recomputes the can-use-2-inch-cut gate from the connected-printer set:
    /// true if at least one printer currently reports native 2-inch cut.
    /// </summary>
    private void UpdateCanUseTwoInchCut()
    {
        var anyCutSupport = false;

        try
        {
            anyCutSupport = ConnectedPrinters.Any(p =>
                p != null
                && !string.IsNullOrWhiteSpace(p.Id)
                && QueryCutSupportCached(p.Id));
        }
        catch
        {
            // A printer can't be queried — treat as no cut support.
        }

        CanUseTwoInchCut = anyCutSupport;
    }

    /// <summary>
    /// Per-printer-id memo of <see cref="PrinterServiceBase.SupportsTwoInchCut"/>.
    /// Only positive results are cached — a previously-unsupported printer needs a
    /// re-check after a later calibration. Cleared whenever the printer set changes.
    /// </summary>
    private readonly Dictionary<string, bool> _cutSupportCache = new();

    /// <summary>
    /// The lock is released during the service query, so two callers can query the same id at once.
    /// Both then store the same true value.
    /// </summary>
    private bool QueryCutSupportCached(string printerName)
    {
        lock (_cutSupportCache)
        {
            if (_cutSupportCache.TryGetValue(printerName, out var cached))
                return cached;
        }

        var supported = false;

        try
        {
            supported = _printerService.SupportsTwoInchCut(printerName);
        }
        catch
        {
            // Query failed — treat as not supported (no cache).
        }

        // Unsupported results are not stored, so such printers are queried again on every update.
        if (supported)
        {
            lock (_cutSupportCache)
            {
                _cutSupportCache[printerName] = true;
            }
        }

        return supported;
    }

    // Generic-driver warning cache (printer id -> vendor brand name, or null
    // when the vendor's own driver IS installed -> no warning).
    private readonly Dictionary<string, string?> _genericDriverBrands = new();
    /// <summary>
    /// Ids whose check is in progress. The id set and the dictionary are guarded by the same lock.
    /// </summary>
    private readonly HashSet<string> _genericDriverChecking = new();

    /// <summary>
    /// The vendor name to warn about for this printer — non-null exactly when
    /// the printer runs a generic driver while its own vendor driver is
    /// missing — or null when there is nothing to warn about (the driver is
    /// installed, the check hasn't answered yet, or this is a Station).
    /// Pre-populated in the background, so the warning cell can bind this
    /// during render without querying the spooler inline.
    /// </summary>
    public string? GetGenericDriverBrand(PrinterViewModel? printer)
    {
        if (string.IsNullOrWhiteSpace(printer?.Id))
            return null;

        // Locked because background checks write the dictionary.
        lock (_genericDriverBrands)
        {
            return _genericDriverBrands.TryGetValue(printer.Id, out var brand) ? brand : null;
        }
    }

    private void UpdateGenericDriverWarnings()
    {
        foreach (var printer in ConnectedPrinters)
        {
            // Stations and printers without an id are never checked.
            if (printer == null || printer.IsOnlineStation || string.IsNullOrWhiteSpace(printer.Id))
                continue;

            var id = printer.Id;

            lock (_genericDriverBrands)
            {
                // Skips ids that already have an answer. Add also returns false for an id already
                // being checked, and otherwise marks the id as checking in the same locked step.
                if (_genericDriverBrands.ContainsKey(id) || !_genericDriverChecking.Add(id))
                    continue;
            }

            // Each check runs in the background without awaiting it, so a slow spooler query does
            // not delay the refresh.
            _ = CheckGenericDriverAsync(printer, id);
        }
    }

    private async Task CheckGenericDriverAsync(PrinterViewModel printer, string id)
    {
        string? brand = null;
        bool answered = false;

        try
        {
            // ConfigureAwait(false) lets the rest of this method run off the caller's context,
            // which is why the shared state below is locked.
            brand = await _printerService.GetGenericDriverBrandAsync(printer).ConfigureAwait(false);
            answered = true;
        }
        catch
        {
            // Spooler unreadable — no warning (don't cache, so the check retries).
        }

        lock (_genericDriverBrands)
        {
            // The in-progress mark is always cleared. Only an answered query is stored, so a
            // failed one is retried on the next refresh.
            _genericDriverChecking.Remove(id);
            if (answered)
                _genericDriverBrands[id] = brand;
        }

        // Telemetry and the binding refresh happen only when there is a brand to warn about.
        if (brand == null)
            return;

        _telemetry.Log("printer_generic_driver_warning",
            ("brand", brand), ("printer_name", printer.Name ?? ""));

        // Refresh the bindings so the warning cell picks up the new brand.
        OnPropertyChanged(nameof(ConnectedPrinters));
    }

    // --- OS Printer Settings ---

    /// <summary>
    /// Whether the OS printer-specific settings entry point is enabled. Always
    /// true, so every printer row shows the button.
    /// </summary>
    public bool CanOpenOsPrinterSettings => true;

    /// <summary>
    /// Opens the Windows printer settings dialog for the given printer.
    /// Online stations have no OS settings and are skipped.
    /// </summary>
    public void OpenPrinterSettings(PrinterViewModel printer)
    {
        // Telemetry is logged before the station check, so station clicks are counted too.
        if (printer == null) return;

        _telemetry.Log("printer_os_settings_opened", ("is_online_station", printer.IsOnlineStation));

        try
        {
            if (printer.IsOnlineStation)
                // Station exposes no settings dialog of its own.
                return;

            // Double quotes are removed so the name stays inside the one quoted /n argument.
            var safeName = (printer.Name ?? "").Replace("\"", "");
            // rundll32 with printui.dll's PrintUIEntry and /e opens the Windows printing
            // preferences for the printer named by /n.
            var psi = new ProcessStartInfo
            {
                FileName = "rundll32.exe",
                Arguments = $"printui.dll,PrintUIEntry /e /n \"{safeName}\"",
                UseShellExecute = true
            };
            // Any failure to start the process is swallowed, so nothing is shown and no error
            // appears.
            Process.Start(psi);
        }
        catch
        {
            // ignored
        }
    }

    public void Dispose()
    {
        // Unhooked first, so a late PrintersChanged cannot refresh a disposed instance.
        _printerService.PrintersChanged -= OnPrintersChanged;

        // Flushes before cancelling, because cancelling would make the check false. A debounce
        // that already ran is not cancelled either, so in that case the same values are written
        // once more.
        if (_persistDebounceCts != null && !_persistDebounceCts.IsCancellationRequested)
            FlushFineTuning();

        // The cancel makes a still-waiting save return without writing a second time.
        _persistDebounceCts?.Cancel();
        _persistDebounceCts?.Dispose();
        _persistDebounceCts = null;
    }
}
