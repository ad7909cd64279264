/*
 * Tracks the current photo-booth session and exposes its workflow state as computed flags:
 * disclaimer, lead form, payment pages, template selection, capture progress and interactive
 * prompts. The session is never cached; it is re-read from the session repository on each access
 * through its local id, and capture results come from the current session processor. Template
 * selection and payment callers reach the same state through explicit interface members. Print
 * allowances combine the session's payment options, the printer's per-session print count and an
 * admin setting into one remaining-prints figure.
 */
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Enums;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GalriVio.Client.SessionManagementLibrary.Services;

public partial class SessionManagerService : IReferenceOwner, INotifyPropertyChanged, ISessionSyncHost, ISessionJobBoard, ITemplateSelectionSession, IPaymentSession
{
    /// <summary>
    /// Reads the entity fresh from the repository by local id rather than from the current session,
    /// so any stored session can be reloaded.
    /// </summary>
    Client.SessionManagementLibrary.Data.Models.Entities.SessionResultEntity IPaymentSession.Reload(int localId) => _sessionRepository.GetById(localId);

    private readonly SessionRepository _sessionRepository;
    private readonly ICaptureService _captureService;
    private readonly ISettingsService _settingsService;
    private readonly IReadOnlyList<ISessionMediaTransformer> _transformers;
    private readonly TemplateService _templateService;
    private readonly CaptureResultRepository _captureResultRepository;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    private readonly IUserDialogNotifier _userNotifier;
    private readonly ILocalizationService _localization;
    private readonly EventManagementService _eventManagement;
    private readonly IServiceProvider _serviceProvider;
    private readonly IUiDispatcher _uiDispatcher;
    private readonly PrinterServiceBase _printerService;
    private readonly WhiteLabelService _whiteLabel;
    private readonly IAuthReadOnly _auth;

    private readonly GalriVio.Client.CommonLibrary.Services.LatestWinsCoalescer<UpdateRequest> _updateGalleryCoalescer;

    private const string MediaReferenceTargetImage = "Image";
    private const string MediaReferenceTargetVideo = "Video";

    public const string BadgeLeadRowPrefix = "badge:";

    /// <summary>
    /// Source of the capture results and process results; when it is null, the capture properties
    /// report null, zero or false.
    /// </summary>
    private SessionProcessor? _currentSessionProcessor;

    private IDeviceLicenseInfoManager? _licenseManager;
    private EventHandler? _templateSelectionStateChanged;

    /// <summary>
    /// True only while no session local id is set, because the current session getter returns null
    /// exactly then.
    /// </summary>
    public bool IsHomeScreen => _currentSession == null;
    /// <summary>
    /// Needs a Completed status and at least one result media; a null ResultMedias yields false,
    /// since a null count is not greater than zero. Any payment page still pending keeps the
    /// session from counting as completed.
    /// </summary>
    public bool IsSessionCompleted => _currentSession != null &&
                                       _currentSession.ProcessStatus == SessionProcessStatus.Completed &&
                                       _currentSession.ResultMedias?.Count > 0 &&
                                       !IsAfterCapturePaymentNeeded &&
                                       !IsStartScreenPaymentQrPageNeeded &&
                                       !IsStartScreenPaymentCompletedNeeded;

    public bool IsDisclaimerNeeded
    {
        get
        {
            // Copied to a local once because every read of the current session is a repository
            // lookup; all checks below then use the same entity.
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            // The disclaimer stays needed until an acceptance time is recorded.
            return session.DisclaimerOptions.DisclamerExist && (!session.DisclamerAcceptedTime.HasValue);
        }
    }

    /// <summary>
    /// The global CaptureLeads setting must be on, and both the global CaptureLeadTiming and the
    /// session's own timing must be AtStartScreen. A missing CaptureLeads value reads as null and
    /// counts as off.
    /// </summary>
    public bool IsStartScreenLeadFormNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session?.LeadFormOptions == null || session.LeadFormResults == null)
                return false;

            // Check if lead capture is enabled at all
            if (!(_settingsService.GetValue<bool?>("CaptureLeads") ?? false))
                return false;

            // Check if show start timing is selected
            if (_settingsService.GetValue<PageTimingOption>("CaptureLeadTiming") != PageTimingOption.AtStartScreen)
                return false;

            // Check if this session has lead form with start timing
            if (!session.LeadFormOptions.LeadFormExist)
                return false;

            if (session.LeadFormOptions.TimingOption != PageTimingOption.AtStartScreen)
                return false;

            // Check if already submitted
            return !session.LeadFormResults.LeadFormSubmitted;
        }
    }

    /// <summary>
    /// A generated payment QR counts as payment already started, so this turns false and
    /// IsStartScreenPaymentQrPageNeeded takes over.
    /// </summary>
    public bool IsStartScreenPaymentNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            // Payment not enabled for this session
            if (!session.PaymentOptions.PaymentActive)
                return false;

            // Payment timing is not Start (before capture)
            if (session.PaymentOptions.PaymentTimingOption != PageTimingOption.AtStartScreen)
                return false;

            // Payment already completed or started
            return !session.PaymentResults.SessionPricePaid && !session.PaymentResults.PaymentQrGenerated;
        }
    }

    /// <summary>
    /// Ignores the payment timing and the paid state: whenever payment is active, it follows only
    /// the PaymentQrGenerated flag.
    /// </summary>
    public bool IsStartScreenPaymentQrPageNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            // Payment not enabled for this session
            if (!session.PaymentOptions.PaymentActive)
                return false;

            return session.PaymentResults.PaymentQrGenerated;
        }
    }

    /// <summary>
    /// Shows the completion page after the price is paid, until the finish button is recorded as
    /// clicked.
    /// </summary>
    public bool IsStartScreenPaymentCompletedNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            // Payment not enabled for this session
            if (!session.PaymentOptions.PaymentActive)
                return false;

            return session.PaymentResults.SessionPricePaid && !session.PaymentResults.FinishButtonClicked;
        }
    }
    
    /// <summary>
    /// Same test as the start-screen payment check, but for AtSharingScreen timing.
    /// </summary>
    public bool IsAfterCapturePaymentNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            // Payment not enabled for this session
            if (!session.PaymentOptions.PaymentActive)
                return false;

            // Payment timing is not after capture
            if (session.PaymentOptions.PaymentTimingOption != PageTimingOption.AtSharingScreen)
                return false;

            // Payment already completed or started
            return !session.PaymentResults.SessionPricePaid && !session.PaymentResults.PaymentQrGenerated;
        }
    }

    /// <summary>
    /// Falls back to Photo when no session is active.
    /// </summary>
    public SessionStartModeFormat SessionStartModeFormat => _currentSession?.SessionStartFormat ?? SessionStartModeFormat.Photo;

    public bool IsTemplateNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            // A template counts as chosen if either the local id or a non-empty cloud id is set.
            return session.SelectedTemplateLocalId == null && string.IsNullOrEmpty(session.SelectedTemplateCloudId); // template is not set
        }
    }

    /// <summary>
    /// Only Gif sessions that still generate a GIF need a GIF template; every other case returns
    /// false.
    /// </summary>
    public bool IsGifTemplateNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            // GIF template needed for Gif mode unless GIF generation is turned off
            if (!session.GenerateNoGif && session.SessionStartFormat == SessionStartModeFormat.Gif)
            {
                return session.SelectedGifTemplateLocalId == null && string.IsNullOrEmpty(session.SelectedGifTemplateCloudId);
            }
            return false;
        }
    }

    /// <summary>
    /// Needs a Video or Boomerang session with no video print template chosen, at least one capture
    /// at LocalCaptureCompleted or later, and at least one video print template for the current
    /// event.
    /// </summary>
    public bool IsVideoPrintTemplateNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            if (session.SessionStartFormat != SessionStartModeFormat.Video && session.SessionStartFormat != SessionStartModeFormat.Boomerang)
                return false;

            if (session.SelectedVideoPrintTemplateLocalId != null || !string.IsNullOrEmpty(session.SelectedVideoPrintTemplateCloudId))
                return false;

            // Need the capture to be done before asking for template selection
            var results = captureResultEntities;
            if (results == null || !results.Any(x => x.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted))
                return false;

            return _templateService.VideoPrintTemplatesOfCurrentEvent.Count > 0;
        }
    }

    bool ITemplateSelectionSession.IsSelectionNeeded => IsTemplateNeeded || IsGifTemplateNeeded || IsVideoPrintTemplateNeeded;

    /// <summary>
    /// With no session it reports Template. Example: a Video session with the template chosen and a
    /// video print template still needed gives VideoPrint; the same session with no template chosen
    /// gives Effect.
    /// </summary>
    TemplateSelectionKind ITemplateSelectionSession.CurrentKind
    {
        get
        {
            SessionResultEntity? session = CurrentResult;
            if (session is null) return TemplateSelectionKind.Template;
            // Gif asks for the template first, then the effect. Video and boomerang show the
            // effect picker unless the template is chosen and a video print template is still
            // needed.
            return session.SessionStartFormat switch
            {
                SessionStartModeFormat.Photo => TemplateSelectionKind.Template,
                SessionStartModeFormat.Gif => IsTemplateNeeded ? TemplateSelectionKind.Template : TemplateSelectionKind.Effect,
                SessionStartModeFormat.Video or SessionStartModeFormat.Boomerang =>
                    (IsTemplateNeeded || !IsVideoPrintTemplateNeeded) ? TemplateSelectionKind.Effect : TemplateSelectionKind.VideoPrint,
                _ => TemplateSelectionKind.Template,
            };
        }
    }

    void ITemplateSelectionSession.SelectTemplate(int templateJunctionLocalId) => SetTemplateByJuncId(templateJunctionLocalId);

    void ITemplateSelectionSession.CancelSelection()
    {
        ClearSession(true, false);
    }

    /// <summary>
    /// Handlers are stored in a private field so the class can raise the interface event itself.
    /// </summary>
    event EventHandler ITemplateSelectionSession.SelectionStateChanged
    {
        add => _templateSelectionStateChanged += value;
        remove => _templateSelectionStateChanged -= value;
    }

    /// <summary>
    /// Past PreviewReady, a Completed session never needs a prompt; any other later state defers to
    /// the processor, and no processor means false. Before that, the prompt is skipped once result
    /// media preparation has started or prompt parameters are set; otherwise the prompt needs
    /// decide.
    /// </summary>
    public bool IsInteractivePromptSelectionNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session == null)
                return false;

            if (session.ProcessStatus > SessionProcessStatus.PreviewReady)
                return session.ProcessStatus == SessionProcessStatus.Completed ? false : (_currentSessionProcessor?.IsWaitingForInteractivePrompt() ?? false);

            if (session.ResultMediaPrepareStarted) // render timeout - after render we do not need interactive prompt anymore
                return false;

            if (session.IsInteractivePromptParametersSet)
                return false;

            return GetInteractivePromptNeeds().NeedsAny;
        }
    }

    /// <summary>
    /// Returns the first capture not yet locally completed, in list order. A single-pose video or
    /// boomerang returns null once any capture completes, even if other entries are still pending.
    /// </summary>
    public CaptureResultEntity? CaptureResultToComplete
    {
        get
        {
            if (captureResultEntities == null)
                return null;

            if (IsSinglePoseVideoOrBoomerangCapture && captureResultEntities.Any(x => x.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted))
                return null;

            return captureResultEntities?.Where(x => x.ProcessStatus < GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted).FirstOrDefault();
        }
    }

    /// <summary>
    /// Unlike CaptureResultToComplete, entries whose CaptureApproved is false also count as needing
    /// capture. A single-pose video or boomerang only needs capture until one entry reaches
    /// LocalCaptureCompleted.
    /// </summary>
    public bool IsCaptureNeeded
    {
        get
        {
            if (captureResultEntities == null) return false;

            if (IsSinglePoseVideoOrBoomerangCapture)
                return !captureResultEntities.Any(x => x.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted);

            return captureResultEntities?.Where(x => x.ProcessStatus < GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted || x.CaptureApproved == false).Count() > 0;
        }
    }

    /// <summary>
    /// Video or Boomerang with RequestedCaptureCount exactly 1; with no session, the format checks
    /// fail and this is false.
    /// </summary>
    private bool IsSinglePoseVideoOrBoomerangCapture =>
        (_currentSession?.SessionStartFormat == SessionStartModeFormat.Video ||
         _currentSession?.SessionStartFormat == SessionStartModeFormat.Boomerang) &&
        (_currentSession?.RequestedCaptureCount ?? 0) == 1;

    /// <summary>
    /// Mirrors the start-screen lead form check, with AtSharingScreen as the required timing on
    /// both the setting and the session.
    /// </summary>
    public bool IsShareScreenLeadFormNeeded
    {
        get
        {
            SessionResultEntity? session = _currentSession;
            if (session?.LeadFormOptions == null || session.LeadFormResults == null)
                return false;

            // Check if lead capture is enabled at all
            if (!(_settingsService.GetValue<bool?>("CaptureLeads") ?? false))
                return false;

            // Check if after-capture timing is selected
            if (_settingsService.GetValue<PageTimingOption>("CaptureLeadTiming") != PageTimingOption.AtSharingScreen)
                return false;

            // Check if this session has lead form with after-capture timing
            if (!session.LeadFormOptions.LeadFormExist)
                return false;

            if (session.LeadFormOptions.TimingOption != PageTimingOption.AtSharingScreen)
                return false;

            // Check if already submitted
            return !session.LeadFormResults.LeadFormSubmitted;
        }
    }

    /// <summary>
    /// Considers only capture and the main template; GIF, video print and payment needs are not
    /// part of this check.
    /// </summary>
    public bool SessionNeedsSatisfied => !IsCaptureNeeded && !IsTemplateNeeded;
    /// <summary>
    /// Thumbnails are numbered from 1 in capture-list order, e.g. the third capture becomes number
    /// 3.
    /// </summary>
    public List<ThumbnailInfo>? CapturedThumbnails => captureResultEntities?.Select((x, i) => new ThumbnailInfo(i + 1, x.ResultMediaLocalId)).ToList();
    /// <summary>
    /// Zero when there is no session or no local template id.
    /// </summary>
    public int SelectedTemplateLocalId => _currentSession?.SelectedTemplateLocalId ?? 0;

    public int CaptureResultCount => captureResultEntities?.Count() ?? 0;

    public SessionResultEntity? CurrentResult => _currentSession;

    /// <summary>
    /// Written from other threads is possible, hence volatile; readers get copies through
    /// CurrentEventInfo.
    /// </summary>
    volatile EntityDbInfo? currentEventInfo = null;
    int _importingSessionCount;

    public EntityDbInfo? CurrentEventInfo
    {
        // Builds a new EntityDbInfo from the field's values, so callers never hold the stored
        // instance.
        get => currentEventInfo is null ? null : new EntityDbInfo(currentEventInfo?.LocalId ?? 0, currentEventInfo?.CloudId, currentEventInfo?.generatedTime);
    }

    private List<CaptureResultEntity>? captureResultEntities => _currentSessionProcessor?.captureResultEntities;

    /// <summary>
    /// Setting this switches the current session; null returns every session-based property to its
    /// home-screen value.
    /// </summary>
    public int? _sessionLocalId = null;

    List<CaptureResultEntity>? reusedCaptureResults = null;
    SessionLeadFormResults? _reusedLeadFormResults = null;
    CaptureResultEntity? lastCapturedEntity = null;

    /// <summary>
    /// Each access performs a repository lookup, which is why the properties above copy it to a
    /// local first.
    /// </summary>
    private SessionResultEntity? _currentSession
    {
        get => (_sessionLocalId != null) ? _sessionRepository.GetById((int)_sessionLocalId) : null;
    }

    public static string ActivationShareUrl => SessionShareUrl.Current;

    public ObservableCollection<ProcessResult>? ProcessResults => _currentSessionProcessor?.ProcessResults;

    public event EventHandler<SessionResultEntity>? SessionCreated;
    public event EventHandler<SessionResultEntity>? SessionChanged;
    public event EventHandler<SessionResultEntity>? PreviewRenderCompleted;
    public event EventHandler<SessionResultEntity>? ResultRenderCompleted;
    public event EventHandler<SessionResultEntity>? SessionCompleted;
    public event EventHandler<SessionResultEntity>? SessionSyncedToCloud;
    public event EventHandler<GalriVio.Client.TemplateManagementLibrary.Models.Entities.TemplateLocalEntity>? SessionTemplateSelected;
    public event EventHandler<SessionResultEntity>? SessionEffectSelected;
    public event EventHandler<SessionResultEntity>? OldSessionSelected;
    public event EventHandler<SessionResultEntity>? CaptureRetryRequested;


    /// <summary>
    /// The setter raises change notifications for the two dependent properties as well, and only
    /// when the value actually changes.
    /// </summary>
    public int ImportingSessionCount
    {
        get => _importingSessionCount;
        private set
        {
            if (_importingSessionCount != value)
            {
                _importingSessionCount = value;
                OnPropertyChanged(nameof(ImportingSessionCount));
                OnPropertyChanged(nameof(TotalSessionCountForGallery));
                OnPropertyChanged(nameof(IsImportingSessions));
            }
        }
    }

    /// <summary>
    /// Counts imports still in progress together with the sessions already in the event gallery.
    /// </summary>
    public int TotalSessionCountForGallery => SessionResultsGalleryOfEvent.Count + ImportingSessionCount;
    public bool IsImportingSessions => ImportingSessionCount > 0;

    public SessionRepository Repository => _sessionRepository;

    ISessionPaymentProvider? _paymentProvider = null;
    bool _paymentProviderResolved = false;

    /// <summary>
    /// Resolved lazily on first use; the flag also caches a null result, so a missing registration
    /// is looked up only once.
    /// </summary>
    ISessionPaymentProvider? PaymentProvider
    {
        get
        {
            if (!_paymentProviderResolved)
            {
                _paymentProvider = _serviceProvider.GetService<ISessionPaymentProvider>();
                _paymentProviderResolved = true;
            }
            return _paymentProvider;
        }
    }

    public bool EventCreditsLimitEnabled => EventCreditsLimit > 0;
    /// <summary>
    /// A value of zero or below leaves the credits limit disabled.
    /// </summary>
    public int EventCreditsLimit => _settingsService.GetValue<int>("MaxCreditsLimit");

    /// <summary>
    /// No options or inactive payment means unlimited. For any pricing option other than Option1,
    /// an unpaid session price gives 0. A zero or missing print price, or Option3, gives unlimited;
    /// otherwise the paid print count is the limit. Example: Option2, price paid, print price 5,
    /// two paid prints gives a limit of 2.
    /// </summary>
    public int SessionPaymentLimit
    {
        get
        {
            var session = CurrentResult;
            SessionPaymentOptions? options = session?.PaymentOptions;
            SessionPaymentResults? paymentResults = session?.PaymentResults;
            if (options is null) return int.MaxValue;
            if (!options.PaymentActive) return int.MaxValue;
            if (options.FeaturePricingOption != FeaturePricingOption.Option1)
            {
                if (paymentResults?.SessionPricePaid != true) return 0;
            }
            if (options.PrintPrice.GetValueOrDefault() == 0) return int.MaxValue;
            if (options.FeaturePricingOption == FeaturePricingOption.Option3) return int.MaxValue;
            return paymentResults?.PrintPaidCount ?? 0;
        }
    }

    /// <summary>
    /// Prints already made for the current session, as counted by the printer service; zero without
    /// a session or printer service.
    /// </summary>
    public long SessionPrintCountCalculate
    {
        get
        {
            if (CurrentResult is null) return 0;
            return _printerService?.CountSessionPrint(CurrentResult.LocalId) ?? 0;
        }
    }

    /// <summary>
    /// Clamped at zero. Example: a limit of 2 with 3 prints made gives 0, not -1. The subtraction
    /// is done in long, so int.MaxValue minus the count cannot overflow.
    /// </summary>
    public long RemainingSessionPaymentPrints => Math.Max(0, SessionPaymentLimit - SessionPrintCountCalculate);

    /// <summary>
    /// A missing setting or any value below 1 means no admin limit.
    /// </summary>
    int SessionPrintAdminLimit
    {
        get
        {
            int limit = _settingsService?.GetValue<int?>("PrinterLimitPerSession") ?? int.MaxValue;
            if (limit < 1) limit = int.MaxValue;
            return limit;
        }
    }

    public long RemainingSessionAdminLimitPrints => Math.Max(0, SessionPrintAdminLimit - SessionPrintCountCalculate);

    /// <summary>
    /// The smaller of the two allowances wins. Example: 2 paid prints left and 5 admin prints left
    /// gives 2.
    /// </summary>
    public long RemainingSessionPrints => Math.Max(0, Math.Min(RemainingSessionPaymentPrints, RemainingSessionAdminLimitPrints));
}
