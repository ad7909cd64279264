using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.PrintLibrary.Enums;
using GalriVio.Client.PrintLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.PrintLibrary.Services.PixCut;
using GalriVio.Client.SettingsLibrary.Interfaces;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.PrintLibrary;

/// <summary>
/// The printer service of this machine. Printers are devices: network (WCM), web and PixCut
/// printers are found and driven by <see cref="PrinterServiceBase"/>. This machine has no local
/// (spooler) printers and no PixCut driver, so the local part reports none and a local print fails,
/// unless the environment variable STUB_PRINTER_FOLDER names a folder: then it has one local printer,
/// "Folder printer (folder name)", its default, which writes each job there as the image files the job
/// sends (one per copy) and reports it printed; and PixCut's cut printer is the code's own simulator
/// (<see cref="PixCutSimulatorProvider"/>).
/// </summary>
public class PrinterService : PrinterServiceBase, IPrintService
{
    public const string FolderSetting = "STUB_PRINTER_FOLDER";

    /// <summary>The folder the folder printer writes to, or null when the setting is unset.</summary>
    private static string? PrintFolder =>
        Environment.GetEnvironmentVariable(FolderSetting)?.Trim() is { Length: > 0 } folder ? Path.GetFullPath(folder) : null;

    private static string FolderPrinterName(string folder) => $"Folder printer ({Path.GetFileName(folder)})";

    private static int _jobNumber;

    public PrinterService(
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
        : base(settingsService, printRepository, printerHardwareRepository, imageService, apiClientService,
            deviceIdentity, userDialogNotifier, logger, auth, uiDispatcher)
    {
    }

    /// <summary>No local printer driver, so there are no driver paper names to translate.</summary>
    public override void TranslatePaper()
    {
    }

    /// <summary>There is no system printer dialog here; nothing is selected.</summary>
    public override Task<bool> OpenSelectPrinterDialogAsync() => Task.FromResult(false);

    /// <summary>The folder printer, when listed, is the local default; else the current default is kept.</summary>
    public override PrinterViewModel SetDefaultPrinter(int timeoutMs = 1000)
    {
        var folder = PrintFolder;
        var local = folder is null ? null : Printers.FirstOrDefault(p => p.Name == FolderPrinterName(folder));
        if (local is not null) DefaultPrinter = local;
        return DefaultPrinter;
    }

    public override async Task<PrintResult> Print(byte[] imageData, PrintOptions printOptions)
    {
        var folder = PrintFolder;
        if (folder is null || printOptions.PrinterName != FolderPrinterName(folder))
            return new PrintResult(false, PrintLocalResultCode.UnknownError, "No local printer on this machine.");
        if (imageData is not { Length: > 0 })
            return new PrintResult(false, PrintLocalResultCode.NoImageData, "No image data.");
        Directory.CreateDirectory(folder);
        string extension = imageData is [0x89, 0x50, 0x4E, 0x47, ..] ? ".png" : ".jpg";
        string job = $"print-{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _jobNumber)}";
        int copies = printOptions.PrintTwoAtOnce ? 2 : 1;
        for (int copy = 1; copy <= copies; copy++)
            await File.WriteAllBytesAsync(Path.Combine(folder, $"{job}-{copy}{extension}"), imageData);
        printOptions.Transport = "folder";
        return new PrintResult(true, PrintLocalResultCode.Ok, "");
    }

    /// <summary>The folder printer is the only local printer, listed while the setting names its folder.</summary>
    public override void UpdateLocalPrinters()
    {
        var folder = PrintFolder;
        if (folder is not null && !Printers.Any(p => p.Name == FolderPrinterName(folder)))
        {
            Printers.Add(new PrinterViewModel(FolderPrinterName(folder), true, "Ready", 0, 0) { ResourcePath = folder });
            InvokePrintersChanged();
        }
    }

    /// <summary>No PixCut driver here: the code's own simulator stands in while the folder printer is set.</summary>
    protected override IPixCutDeviceProvider? PixCutDeviceProvider =>
        PrintFolder is null ? null : new PixCutSimulatorProvider();
}
