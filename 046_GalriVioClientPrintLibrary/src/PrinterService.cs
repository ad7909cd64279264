using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.PrintLibrary.Enums;
using GalriVio.Client.PrintLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.PrintLibrary;

/// <summary>
/// The printer service of this machine. Printers are devices: network (WCM), web and PixCut
/// printers are found and driven by <see cref="PrinterServiceBase"/>; this machine has no local
/// (spooler) printers, so the local part reports none and a local print fails.
/// </summary>
public class PrinterService : PrinterServiceBase, IPrintService
{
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

    /// <summary>There is no local default printer; the current default is kept.</summary>
    public override PrinterViewModel SetDefaultPrinter(int timeoutMs = 1000) => DefaultPrinter;

    public override Task<PrintResult> Print(byte[] imageData, PrintOptions printOptions) =>
        Task.FromResult(new PrintResult(false, PrintLocalResultCode.UnknownError, "No local printer on this machine."));

    /// <summary>No local printers to enumerate.</summary>
    public override void UpdateLocalPrinters()
    {
    }
}
