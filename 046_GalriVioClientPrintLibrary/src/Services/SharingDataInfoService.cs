using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.PrintLibrary.Core.Constants;

namespace GalriVio.Client.PrintLibrary.Services;

/// <summary>
/// Print limits of the current session and event for the sharing and payment screens: the admin
/// limits from settings (per session, per event, per print window) against the prints counted by
/// the printer service, and the paid prints left in the session.
/// A limit setting that is missing, zero or negative means no limit (int.MaxValue).
/// </summary>
public class SharingDataInfoService
{
    private readonly ISharingSession _session;
    private readonly ISettingsService _settingsService;
    private readonly PrinterServiceBase _printerService;

    public SharingDataInfoService(ISharingSession session, ISettingsService settingsService, PrinterServiceBase printerService)
    {
        _session = session;
        _settingsService = settingsService;
        _printerService = printerService;
    }

    private int GetLimit(string key)
    {
        int limit = _settingsService.GetValue<int?>(key) ?? int.MaxValue;
        return limit < 1 ? int.MaxValue : limit;
    }

    private int SessionAdminLimit => GetLimit(PrintSettingsKeys.PrinterLimitPerSession);
    private int EventLimit => GetLimit(PrintSettingsKeys.PrinterLimitPerEvent);

    private long SessionPrintCount
    {
        get
        {
            var session = _session.CurrentResult;
            return session is null ? 0 : _printerService.CountSessionPrint(session.LocalId);
        }
    }

    /// <summary>
    /// Print jobs carry the selected event's id, or -1 with no event selected, so the count uses the
    /// same id.
    /// </summary>
    private long EventPrintCount
    {
        get
        {
            int eventLocalId = _settingsService.IsEventSelected() ? _settingsService.GetEventDbInfo().LocalId : -1;
            return _printerService.CountEventPrint(eventLocalId);
        }
    }

    /// <summary>
    /// True when at least one selected printer is connected (online or an online station).
    /// </summary>
    public bool PrinterSuitable => _printerService.SelectedPrinters.Any(PrinterServiceBase.IsPrinterConnected);

    public long RemainingSessionAdminLimitPrints => Math.Max(0, SessionAdminLimit - SessionPrintCount);

    public bool SessionAdminLimitExceeded => RemainingSessionAdminLimitPrints <= 0;

    /// <summary>
    /// The tighter of the paid prints left and the admin session limit.
    /// </summary>
    public long RemainingSessionPrints => Math.Max(0, Math.Min(_session.RemainingPaidPrints, RemainingSessionAdminLimitPrints));

    /// <summary>
    /// Neither payment nor the admin setting caps the session. An uncapped payment limit is
    /// int.MaxValue, so the paid prints left plus the prints made reach it.
    /// </summary>
    public bool IsSessionUnlimited
        => SessionAdminLimit == int.MaxValue && _session.RemainingPaidPrints + SessionPrintCount >= int.MaxValue;

    public long RemainingEventPrints => Math.Max(0, EventLimit - EventPrintCount);

    public bool EventPrintLimitExceeded => RemainingEventPrints <= 0;

    /// <summary>
    /// Most prints one print request may ask for.
    /// </summary>
    public int WindowLimit => GetLimit(PrintSettingsKeys.PrinterWindowMaximum);

    public bool IsWindowUnlimited => WindowLimit == int.MaxValue;

    /// <summary>
    /// Most prints the session may still buy: what the admin session and event limits leave.
    /// </summary>
    public long MaxPrintQuantityAllowed => Math.Min(RemainingSessionAdminLimitPrints, RemainingEventPrints);
}
