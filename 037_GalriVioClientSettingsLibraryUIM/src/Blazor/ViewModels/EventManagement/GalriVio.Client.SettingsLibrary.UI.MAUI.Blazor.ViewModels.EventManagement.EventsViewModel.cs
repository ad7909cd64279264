/*
 * Backs an events page: it lists the local events, mirrors the service's current event with
 * per-event statistics, and runs a multi-step create wizard plus edit, duplicate, delete,
 * share-link, data-export and cloud-import actions. The constructor subscribes to service and
 * statistics events, Dispose removes those subscriptions, and InitializeAsync performs the first
 * load. Reads and statistic recomputes run in Task.Run, and results from background work are
 * posted back with MainThread.BeginInvokeOnMainThread. The current event lives in
 * EventManagementService, and SelectedEvent is a view-model snapshot of it that is rebuilt after
 * every change. An IsBusy flag keeps most mutating actions from overlapping.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models.ViewModels;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;

/// <summary>
/// Uses ObservableObject.SetProperty, which raises PropertyChanged only when the value differs and
/// returns true in that case. Several setters use that return value to raise notifications for
/// derived properties.
/// </summary>
public class EventsViewModel : ObservableObject, IDisposable
{
    private readonly EventManagementService _eventManagementService;
    private readonly IDeviceLicenseInfoManager _deviceLicenseInfoManager;
    private readonly IPaywallService _paywallService;
    private readonly AiConsentService _aiConsent;

    private readonly IEventStatistics _eventStatistics;
    private readonly BlazorUserDialogService _userDialogs;
    private readonly SettingsL10n _l10n;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Optional. When it is absent, the share link falls back to the built-in default host.
    /// </summary>
    private readonly WhiteLabelService? _whiteLabelService;

    /// <summary>
    /// The list is replaced as a whole, never mutated, so SetProperty sees a new reference and
    /// notifies. It holds only events that are neither Deleted nor NotReadyToUse.
    /// </summary>
    private List<EventArchiveItemModel> _allEvents = [];
    public List<EventArchiveItemModel> AllEvents
    {
        get => _allEvents;
        private set => SetProperty(ref _allEvents, value);
    }

    /// <summary>
    /// A snapshot built from the service's CurrentEvent, or null when no event is current. It is
    /// rebuilt whenever that event or its statistics change.
    /// </summary>
    private EventArchiveItemModel? _selectedEvent;
    public EventArchiveItemModel? SelectedEvent
    {
        get => _selectedEvent;
        private set => SetProperty(ref _selectedEvent, value);
    }

    /// <summary>
    /// Set only by LoadDataAsync, and reset in its finally block.
    /// </summary>
    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    /// <summary>
    /// Guard shared by create, edit, duplicate, delete, both exports and bulk import. While one of
    /// them runs, the others return early.
    /// </summary>
    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    private bool _isCreateModalOpen;
    public bool IsCreateModalOpen
    {
        get => _isCreateModalOpen;
        private set => SetProperty(ref _isCreateModalOpen, value);
    }

    /// <summary>
    /// Holds a step number, not an index. 1, 2 and 5 are built-in steps, and any other number is an
    /// injected step's Order.
    /// </summary>
    private int _wizardStep = 1;
    public int WizardStep
    {
        get => _wizardStep;
        private set
        {
            // These three properties are computed from WizardStep, so they have to be notified by
            // hand.
            if (SetProperty(ref _wizardStep, value))
            {
                OnPropertyChanged(nameof(CanWizardGoNext));
                OnPropertyChanged(nameof(IsWizardLastStep));
                OnPropertyChanged(nameof(WizardStepPosition));
            }
        }
    }

    private string _newEventName = "";
    public string NewEventName
    {
        get => _newEventName;
        // Step 1 can only be passed with a non-blank name, so CanWizardGoNext is re-notified.
        set { if (SetProperty(ref _newEventName, value)) OnPropertyChanged(nameof(CanWizardGoNext)); }
    }

    private string _newEventMotto = "";
    public string NewEventMotto
    {
        get => _newEventMotto;
        set => SetProperty(ref _newEventMotto, value);
    }

    /// <summary>
    /// Either "new" or "copy". Only "copy" adds step 5 to the visible steps when copying is
    /// allowed.
    /// </summary>
    private string _startChoice = "new";
    public string StartChoice
    {
        get => _startChoice;
        set
        {
            // Switching the choice adds or removes step 5, which changes the total step count and
            // the current position.
            if (SetProperty(ref _startChoice, value))
            {
                OnPropertyChanged(nameof(CanWizardGoNext));
                OnPropertyChanged(nameof(WizardTotalSteps));
                OnPropertyChanged(nameof(WizardStepPosition));
            }
        }
    }

    /// <summary>
    /// Required to leave step 5, and passed to creation as the copy source. OpenCreateModal can
    /// preset it while StartChoice stays "new"; creation still passes it on.
    /// </summary>
    private int? _copyFromEventLocalId;
    public int? CopyFromEventLocalId
    {
        get => _copyFromEventLocalId;
        set { if (SetProperty(ref _copyFromEventLocalId, value)) OnPropertyChanged(nameof(CanWizardGoNext)); }
    }

    private OutputOrientation _selectedOrientation = OutputOrientation.Landscape;
    public OutputOrientation SelectedOrientation
    {
        get => _selectedOrientation;
        set => SetProperty(ref _selectedOrientation, value);
    }

    /// <summary>
    /// A mutable object shared with injected steps and with the host's first-event defaults. They
    /// edit it in place, so NotifyEventTypeSelectionChanged must be called afterwards.
    /// </summary>
    private EventTypeSelection _eventTypeSelection = new();
    public EventTypeSelection EventTypeSelection
    {
        get => _eventTypeSelection;
        private set => SetProperty(ref _eventTypeSelection, value);
    }

    /// <summary>
    /// A localized status text shown while creation runs. ConfirmCreateEventAsync clears it on
    /// every exit path.
    /// </summary>
    private string _createProgressStatus = "";
    public string CreateProgressStatus
    {
        get => _createProgressStatus;
        private set => SetProperty(ref _createProgressStatus, value);
    }

    /// <summary>
    /// A plain auto-property with no setter notification. OnImportProgressChanged raises
    /// PropertyChanged for it by hand.
    /// </summary>
    public string ImportProgressText { get; private set; } = "";

    /// <summary>False when the page hides the event setup experience.</summary>
    public bool ShowGuidedSetup => _setupOptions.ShowGuidedSetup;

    /// <summary>
    /// Never null. The constructor substitutes default options when none are injected.
    /// </summary>
    public EventsPageOptions PageOptions { get; }

    /// <summary>
    /// Sorted by Order once, in the constructor, so every later enumeration follows that order.
    /// </summary>
    private readonly List<EventWizardStepInfo> _wizardSteps;
    private readonly EventWizardOptions _wizardOptions;
    private readonly EventSetupOptions _setupOptions;
    /// <summary>
    /// Set by OpenCreateModal and CreateFirstEventQuickAsync. It changes which steps
    /// VisibleWizardSteps returns.
    /// </summary>
    private bool _isFirstEventFlow;
    public IReadOnlyList<EventWizardStepInfo> WizardSteps => _wizardSteps;

    /// <summary>A feature-injected step by its order number, for header rendering; null for built-in steps.</summary>
    public EventWizardStepInfo? InjectedStep(int step) => _wizardSteps.FirstOrDefault(s => s.Order == step);
    /// <summary>
    /// True when the current step equals the last visible step number. For example, with visible
    /// steps [1, 2, 3] and WizardStep 3 it is true. It is false for an empty list.
    /// </summary>
    public bool IsWizardLastStep
    {
        get { var v = VisibleWizardSteps; return v.Count > 0 && WizardStep == v[^1]; }
    }

    /// <summary>True when the current wizard is in the auto-setup "first event" flow (no existing events).</summary>
    public bool IsFirstEventFlow => _isFirstEventFlow;

    /// <summary>Ordered step numbers the wizard will actually walk.</summary>
    private List<int> VisibleWizardSteps
    {
        // Rebuilt on each access. The list order is the walking order, not numeric order. For
        // example, with copying allowed, StartChoice "copy" and injected Orders 3 and 4, the
        // result is [1, 2, 5, 3, 4].
        get
        {
            // First-event flow: show only the steps flagged for it, when there are any.
            if (_isFirstEventFlow)
            {
                // Only flagged injected steps are used, in Order order. Built-in steps, including
                // name entry, are left out entirely. If no step is flagged, the full list below is
                // used instead.
                var firstEventSteps = _wizardSteps.Where(s => s.ShowInFirstEventFlow).Select(s => s.Order).ToList();
                if (firstEventSteps.Count > 0)
                    return firstEventSteps;
            }

            var v = new List<int> { 1 }; // event info
            if (_wizardOptions.AllowCopyFromExistingEvent)
            {
                v.Add(2); // content source (copy vs new)
                if (StartChoice == "copy") v.Add(5); // pick-an-event sub-step, only when copying
            }
            // Injected steps follow in order. Creation runs on the last visible step.
            v.AddRange(_wizardSteps.Select(s => s.Order));
            return v;
        }
    }

    /// <summary>
    /// Counts visible steps. The [1, 2, 5, 3, 4] example gives 5.
    /// </summary>
    public int WizardTotalSteps => VisibleWizardSteps.Count;
    public int WizardStepPosition
    {
        // One-based position in the visible list. WizardStep 5 in [1, 2, 5, 3, 4] gives index 2,
        // so position 3. A step that is not visible, such as 5 after switching back to "new",
        // reports 1.
        get { var i = VisibleWizardSteps.IndexOf(WizardStep); return i < 0 ? 1 : i + 1; }
    }

    /// <summary>
    /// False on the first visible step, and also when the current step is not visible, because
    /// IndexOf then returns -1.
    /// </summary>
    public bool CanWizardGoBack => VisibleWizardSteps.IndexOf(WizardStep) > 0;
    public bool CanWizardGoNext
    {
        get
        {
            // Built-in steps have fixed rules. An injected step without a CanGoNext delegate
            // always allows advancing. A step number that is neither built-in nor injected yields
            // false.
            return WizardStep switch
            {
                1 => !string.IsNullOrWhiteSpace(NewEventName),
                2 => true, // either choice (new = no source selection needed)
                5 => CopyFromEventLocalId.HasValue,
                _ => InjectedStep(WizardStep) is { } step && (step.CanGoNext?.Invoke(this) ?? true),
            };
        }
    }

    private bool _isEditModalOpen;
    /// <summary>
    /// Captured by OpenEditModal and used by ConfirmEditEvent as the event to update.
    /// </summary>
    private int _editingLocalId;
    private string _editEventName = "";
    private string _editEventMotto = "";
    public bool IsEditModalOpen
    {
        get => _isEditModalOpen;
        private set => SetProperty(ref _isEditModalOpen, value);
    }
    public string EditEventName
    {
        get => _editEventName;
        set => SetProperty(ref _editEventName, value);
    }
    public string EditEventMotto
    {
        get => _editEventMotto;
        set => SetProperty(ref _editEventMotto, value);
    }

    /// <summary>
    /// Derived from AllEvents, whose setter does not notify it. RefreshAllEvents and
    /// OnCurrentEventChanged raise its notification by hand.
    /// </summary>
    public bool HasEvents => AllEvents.Count > 0;
    /// <summary>
    /// True only when the full license chain yields a user Id. Any null link along that chain gives
    /// false.
    /// </summary>
    public bool CanCreateEvent => _deviceLicenseInfoManager?.Current?.LicenseData?.User?.Id != null;
    public bool IsAiConsentGiven => _aiConsent.IsAccepted;

    public bool IsNewEventNameValid => !string.IsNullOrWhiteSpace(NewEventName);
    public bool IsEditEventNameValid => !string.IsNullOrWhiteSpace(EditEventName);

    /// <summary>
    /// Optional collaborators fall back to fresh option objects, so later code never null-checks
    /// the options. The export provider and white-label service remain nullable.
    /// </summary>
    public EventsViewModel(
        EventManagementService eventManagementService,
        IDeviceLicenseInfoManager deviceLicenseInfoManager,
        IEventStatistics eventStatistics,
        BlazorUserDialogService userDialogs,
        SettingsL10n l10n,
        IAppTelemetry telemetry,
        IPaywallService paywallService,
        AiConsentService aiConsent,
        IEnumerable<EventWizardStepInfo>? wizardSteps = null,
        EventWizardOptions? wizardOptions = null,
        EventSetupOptions? setupOptions = null,
        EventsPageOptions? pageOptions = null,
        WhiteLabelService? whiteLabelService = null,
        IEventExportProvider? exportProvider = null)
    {
        _exportProvider = exportProvider;
        // Sort steps by their declared position so header dots and body switch index steps consistently.
        _wizardSteps = (wizardSteps ?? []).OrderBy(s => s.Order).ToList();
        _wizardOptions = wizardOptions ?? new EventWizardOptions();
        _setupOptions = setupOptions ?? new EventSetupOptions();
        PageOptions = pageOptions ?? new EventsPageOptions();
        _whiteLabelService = whiteLabelService;
        _paywallService = paywallService;
        _aiConsent = aiConsent;
        _eventManagementService = eventManagementService;
        _deviceLicenseInfoManager = deviceLicenseInfoManager;
        _eventStatistics = eventStatistics;
        _userDialogs = userDialogs;
        _l10n = l10n;
        _telemetry = telemetry;
        // Each subscription here has a matching removal in Dispose. Both lists must stay in step,
        // or the service will keep calling into a disposed instance.
        _eventManagementService.CurrentEventChanged += OnCurrentEventChanged;
        _eventManagementService.EventEdited += OnEventEdited;
        _eventManagementService.EventImportCompleted += OnEventImportCompleted;
        _eventStatistics.StatisticsChanged += OnStatisticsChanged;
        _eventManagementService.ImportEvents.CollectionChanged += OnImportEventsChanged;
        _eventManagementService.ImportProgressChanged += OnImportProgressChanged;
    }

    /// <summary>
    /// With 3 pulled of 10, the localized "ImportMediaProgress" format receives 3 and 10. A total
    /// of 0 or less clears the text.
    /// </summary>
    private void OnImportProgressChanged(object? sender, EventArgs e)
    {
        var pulled = _eventManagementService.ImportPulledCount;
        var total = _eventManagementService.ImportTotalCount;
        ImportProgressText = total > 0
            ? string.Format(_l10n["ImportMediaProgress"], pulled, total)
            : "";
        OnPropertyChanged(nameof(ImportProgressText));
    }

    /// <summary>
    /// Entry point for the page. It runs the first load, including any automatic selection of the
    /// last used event.
    /// </summary>
    public async Task InitializeAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// Loads the filtered list in the background and assigns AllEvents and SelectedEvent after the
    /// await. It then either auto-selects an event, which goes through SetCurrentEvent and the
    /// CurrentEventChanged handler, or refreshes the statistics of the existing selection directly.
    /// </summary>
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        int? autoSelectId = null;
        try
        {
            (List<EventLocalEntity> entities, int? autoSelected) = await Task.Run(() =>
            {
                var events = _eventManagementService.GetEventsList().Where(x => !x.Deleted && !x.NotReadyToUse).ToList();
                // An event is picked only when none is current and at least one exists, so an open
                // event is never replaced. A null last-selected event means nothing is
                // auto-selected.
                var defaultId = _eventManagementService.CurrentEvent == null && events.Count > 0
                    ? _eventManagementService.GetLastSelectedEvent()?.LocalId
                    : null;
                return (events, defaultId);
            });

            AllEvents = entities.Select(x => x.GetViewModel()).ToList();
            SelectedEvent = _eventManagementService.CurrentEvent?.GetViewModel();
            autoSelectId = autoSelected;
        }
        finally
        {
            // Reset even if the load throws. The exception then propagates and the selection step
            // below is skipped.
            IsLoading = false;
        }

        // Runs after IsLoading is cleared, so the page leaves its loading state before the
        // selection handler finishes.
        if (autoSelectId.HasValue)
        {
            await Task.Run(() => _eventManagementService.SetCurrentEvent(autoSelectId.Value));
        }
        else
        {
            await RefreshSelectedEventAsync();
        }
    }

    /// <summary>
    /// Recomputes per-event stats for the currently selected event once, off the main thread, then
    /// updates SelectedEvent.
    /// </summary>
    private async Task RefreshSelectedEventAsync()
    {
        // Captures the current event before awaiting, so the reference check below can detect a
        // switch that happened meanwhile.
        var current = _eventManagementService.CurrentEvent;
        if (current == null)
        {
            SelectedEvent = null;
            return;
        }
        // Local stats first; the server-side AI credit counter is applied afterwards when available.
        var (vm, hasExport) = await Task.Run(() =>
        {
            // The counts are written onto the entity itself, so this view model and any later
            // GetViewModel call reflect them.
            current.MediaCount = _eventStatistics.GetMediaCount(current.LocalId);
            current.ShareCount = _eventStatistics.GetSharesCount(current.LocalId);
            current.PrintCount = _eventStatistics.GetPrintsCount(current.LocalId);
            current.AiCreditsSpentCount = _eventStatistics.GetAiCredits(current.LocalId);
            return (current.GetViewModel(), ComputeHasExportData(current.LocalId));
        });
        // Drops the stale result if the user switched events while the background work ran.
        if (_eventManagementService.CurrentEvent == current)
        {
            SelectedEvent = vm;
            SelectedHasExportData = hasExport;
        }
        // Not awaited, so the local counts show immediately. The method checks again itself
        // whether its event is still current.
        _ = ApplyServerAiCreditsAsync(current);
    }

    /// <summary>
    /// Skipped for events without a CloudId. ConfigureAwait(false) may resume off the UI thread,
    /// which is why the update is posted to the main thread. A null server value keeps the local
    /// count.
    /// </summary>
    private async Task ApplyServerAiCreditsAsync(EventLocalEntity? ev)
    {
        if (ev == null || string.IsNullOrEmpty(ev.CloudId)) return;
        try
        {
            var server = await _eventStatistics.GetServerAiCreditsAsync(ev.CloudId).ConfigureAwait(false);
            if (!server.HasValue) return;
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                // The user may have switched events while the network call was pending.
                if (_eventManagementService.CurrentEvent != ev) return;
                ev.AiCreditsSpentCount = server.Value;
                SelectedEvent = ev.GetViewModel();
            });
        }
        catch { /* offline / not synced — keep local value */ }
    }

    /// <summary>
    /// Synchronously refreshes only the AllEvents list (e.g. after a duplicate/delete).
    /// </summary>
    private void RefreshAllEvents()
    {
        // Runs synchronously on the caller's thread and uses the same Deleted and NotReadyToUse
        // filter as the other loaders.
        AllEvents = _eventManagementService.GetEventsList()
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .Select(x => x.GetViewModel())
            .ToList();
        OnPropertyChanged(nameof(HasEvents));
    }

    /// <summary>
    /// Only row clicks log the row's counts, and an id missing from the list logs zeros.
    /// SelectedEvent is not set here; it updates when the service raises CurrentEventChanged.
    /// </summary>
    public void SelectEvent(int localId, string source = "row_click")
    {
        if (source == "row_click")
        {
            var row = AllEvents.FirstOrDefault(e => e.LocalId == localId);
            _telemetry.Log("event_selected", ("source", source),
                ("media_count", row?.MediaCount ?? 0), ("share_count", row?.ShareCount ?? 0),
                ("print_count", row?.PrintCount ?? 0));
        }
        else
        {
            _telemetry.Log("event_selected", ("source", source));
        }
        _eventManagementService.SetCurrentEvent(localId);
    }

    public void StopCurrentEvent() => _eventManagementService.CloseCurrentEvent();

    /// <summary>
    /// Resets every wizard field on each open. It is a first-event flow only when there are no
    /// events and no copy source, and then the localized default name is prefilled so step 1 can
    /// pass.
    /// </summary>
    public void OpenCreateModal(int? copyFromLocalId = null, string source = "")
    {
        _isFirstEventFlow = AllEvents.Count == 0 && !copyFromLocalId.HasValue;
        NewEventName = _isFirstEventFlow ? _l10n["FirstEventDefaultName"] : "";
        NewEventMotto = "";
        StartChoice = "new";
        CopyFromEventLocalId = copyFromLocalId;
        SelectedOrientation = OutputOrientation.Landscape;
        EventTypeSelection = new EventTypeSelection();
        // Type defaults are applied after the fresh selection object is created, so they land on
        // the object used for creation.
        if (_isFirstEventFlow)
        {
            // Apply the host's type presets for a first event.
            _wizardOptions.ApplyFirstEventTypeDefaults?.Invoke(EventTypeSelection);
        }
        // Computed after _isFirstEventFlow and StartChoice are set, since both shape the list. In
        // the first-event flow this can start on an injected step and skip name entry.
        var visible = VisibleWizardSteps;
        WizardStep = visible.Count > 0 ? visible[0] : 1;
        IsCreateModalOpen = true;
        // An empty source logs no start event.
        if (!string.IsNullOrEmpty(source))
            _telemetry.Log("event_create_started", ("source", source), ("event_count", AllEvents.Count),
                ("is_first_event", _isFirstEventFlow));
    }

    /// <summary>
    /// First-event shortcut: creates the first event straight away with the default name and the host's
    /// first-event type presets, without walking the wizard.
    /// </summary>
    public async Task<bool> CreateFirstEventQuickAsync()
    {
        if (IsBusy) return false;
        await LoadDataAsync();
        if (AllEvents.Count > 0 || _wizardOptions.ApplyFirstEventTypeDefaults == null) return false;

        _isFirstEventFlow = true;
        NewEventName = _l10n["FirstEventDefaultName"];
        NewEventMotto = "";
        StartChoice = "new";
        CopyFromEventLocalId = null;
        SelectedOrientation = OutputOrientation.Landscape;
        EventTypeSelection = new EventTypeSelection();
        _wizardOptions.ApplyFirstEventTypeDefaults(EventTypeSelection);
        _telemetry.Log("event_create_started", ("source", "welcome_quick_start"),
            ("event_count", 0), ("is_first_event", true));
        return await ConfirmCreateEventAsync();
    }

    /// <summary>
    /// Field values are left as they are; the next OpenCreateModal resets them.
    /// </summary>
    public void CloseCreateModal()
    {
        _telemetry.Log("event_create_cancelled", ("wizard_step", WizardStep));
        IsCreateModalOpen = false;
    }

    /// <summary>Returns true when the wizard should close (create succeeded).</summary>
    public async Task<bool> WizardNext()
    {
        // Returns false without moving when the current step's rule fails, so the UI can call this
        // freely.
        if (!CanWizardGoNext) return false;
        _telemetry.Log("event_create_step_advanced",
            ("wizard_step", WizardStep), ("start_choice", StartChoice),
            ("orientation", SelectedOrientation.ToString()), ("is_last_step", IsWizardLastStep));
        var visible = VisibleWizardSteps;
        var i = visible.IndexOf(WizardStep);
        // A current step that is no longer visible stops the wizard from moving.
        if (i < 0) return false;
        // Creation runs only from the last visible step. For example, with [1, 2, 3] and
        // WizardStep 3, this returns the creation result.
        if (i == visible.Count - 1)
        {
            return await ConfirmCreateEventAsync();
        }
        WizardStep = visible[i + 1];
        return false;
    }

    /// <summary>
    /// Moves to the previous visible step by list position. With [1, 2, 5, 3] and WizardStep 3, it
    /// moves to 5, not to 2.
    /// </summary>
    public void WizardBack()
    {
        if (!CanWizardGoBack) return;
        var fromStep = WizardStep;
        // Walk the visible list (not raw numbers).
        var visible = VisibleWizardSteps;
        var i = visible.IndexOf(WizardStep);
        if (i > 0) WizardStep = visible[i - 1];
        _telemetry.Log("wizard_back", ("wizard_step", fromStep));
    }

    /// <summary>
    /// Choosing "new" clears any copy source, so a source picked earlier is not passed to creation.
    /// </summary>
    public void SetStartChoice(string choice)
    {
        StartChoice = choice;
        if (choice == "new") CopyFromEventLocalId = null;
        _telemetry.Log("wizard_start_choice", ("choice", choice));
    }

    public void SetOrientation(OutputOrientation orientation)
    {
        SelectedOrientation = orientation;
        _telemetry.Log("wizard_orientation_selected", ("orientation", orientation.ToString()));
    }

    /// <summary>
    /// Raises change notifications after the shared type selection was modified from outside,
    /// e.g. by an injected wizard step.
    /// </summary>
    public void NotifyEventTypeSelectionChanged()
    {
        OnPropertyChanged(nameof(EventTypeSelection));
        OnPropertyChanged(nameof(CanWizardGoNext));
    }

    /// <summary>
    /// Counts public bool properties that are true. A selection with three true flags gives 3, and
    /// properties of other types are ignored. The count is used only for telemetry.
    /// </summary>
    private static int CountSelectedEventTypes(EventTypeSelection selection)
        => typeof(EventTypeSelection).GetProperties()
            .Count(p => p.PropertyType == typeof(bool) && p.GetValue(selection) is true);

    /// <summary>
    /// Both the wizard and the quick start end here. Yielding once returns control to the caller,
    /// so the busy state can render before the rest of the method continues.
    /// </summary>
    private async Task<bool> ConfirmCreateEventAsync()
    {
        if (!IsNewEventNameValid || IsBusy) return false;
        IsBusy = true;
        await Task.Yield();

        try
        {
            var input = new CreateNewEventInput
            {
                EventInformation = new EventInfo
                {
                    EventName = NewEventName.Trim(),
                    EventMotto = NewEventMotto.Trim(),
                    CreatedTime = DateTime.Now,
                    LastActivityTime = DateTime.Now
                },
                EventToCopyFromLocalId = CopyFromEventLocalId,
                OutputOrientation = SelectedOrientation,
                EventTypeSelection = EventTypeSelection
            };
            // An empty string is passed when no licensed user Id is available.
            var licenseId = _deviceLicenseInfoManager?.Current?.LicenseData?.User?.Id ?? string.Empty;

            CreateProgressStatus = _l10n["CreatingStepBuilding"];
            // Off the main thread so the UI stays responsive.
            var newEvent = await Task.Run(() => _eventManagementService.CreateNewEvent(input, licenseId));
            // A null result logs the failure and returns false, which leaves the modal open for
            // another try.
            if (newEvent == null)
            {
                _telemetry.Log("event_create_failed", ("orientation", SelectedOrientation.ToString()), ("has_copy_source", CopyFromEventLocalId.HasValue));
                return false;
            }
            _telemetry.Log("event_created", ("orientation", SelectedOrientation.ToString()), ("start_choice", StartChoice),
                ("is_first_event", _isFirstEventFlow), ("has_copy_source", CopyFromEventLocalId.HasValue),
                ("event_type_count", CountSelectedEventTypes(EventTypeSelection)));

            CreateProgressStatus = _l10n["CreatingStepSettings"];
            // Selecting the new event raises CurrentEventChanged, which reloads the list and the
            // statistics.
            await Task.Run(() => _eventManagementService.SetCurrentEvent(newEvent.LocalId));

            IsCreateModalOpen = false;
            return true;
        }
        finally
        {
            // Runs on every exit, including exceptions, which still propagate to the caller.
            IsBusy = false;
            CreateProgressStatus = "";
        }
    }

    /// <summary>
    /// The model's Description feeds the motto field, and a null name or description becomes empty.
    /// </summary>
    public void OpenEditModal(EventArchiveItemModel model, string source = "current_event")
    {
        _telemetry.Log("event_edit_opened", ("source", source), ("has_description", !string.IsNullOrWhiteSpace(model.Description)));
        _editingLocalId = model.LocalId;
        EditEventName = model.EventName ?? "";
        EditEventMotto = model.Description ?? "";
        IsEditModalOpen = true;
    }

    public void CloseEditModal()
    {
        _telemetry.Log("event_edit_cancelled");
        IsEditModalOpen = false;
    }

    /// <summary>
    /// Runs synchronously. The list and selection are not refreshed here; OnEventEdited updates
    /// them when the service reports the edit. If the service throws, the modal stays open and
    /// IsBusy is still reset.
    /// </summary>
    public void ConfirmEditEvent()
    {
        if (!IsEditEventNameValid || IsBusy) return;

        IsBusy = true;
        _telemetry.Log("event_edit_saved", ("has_description", !string.IsNullOrWhiteSpace(EditEventMotto)));
        try
        {
            _eventManagementService.EditEventInfo(_editingLocalId, new EventInfo
            {
                EventName = (EditEventName ?? "").Trim(),
                EventMotto = (EditEventMotto ?? "").Trim(),
                CreatedTime = DateTime.Now,
                LastActivityTime = DateTime.Now
            });
            IsEditModalOpen = false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Runs synchronously. The list is refreshed and telemetry is logged only when the service
    /// returns a copy.
    /// </summary>
    public void DuplicateEvent(int localId)
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            var duplicated = _eventManagementService.DuplicateEvent(localId);
            if (duplicated != null)
            {
                RefreshAllEvents();
                _telemetry.Log("event_duplicated", ("event_count", AllEvents.Count));
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Deletion happens only through the confirm callback when the user picks Delete; Cancel has no
    /// callback. A missing event gets an empty name in the message.
    /// </summary>
    public async Task OpenDeleteConfirmAsync(int localId)
    {
        if (IsBusy) return;
        _telemetry.Log("event_delete_confirm_opened", ("event_count", AllEvents.Count));
        var eventName = AllEvents.FirstOrDefault(e => e.LocalId == localId)?.EventName ?? string.Empty;
        var title = _l10n["Delete"];
        var message = _l10n.F("DeleteEventConfirmation", eventName);
        await _userDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            message,
            title,
            _l10n["Delete"],
            () => DeleteEventConfirmedAsync(localId),
            _l10n["Cancel"],
            null);
    }

    /// <summary>
    /// Synchronous work wrapped in a Task to fit the dialog callback. It checks IsBusy again, since
    /// other actions may have started while the dialog was open.
    /// </summary>
    private Task DeleteEventConfirmedAsync(int localId)
    {
        if (IsBusy) return Task.CompletedTask;
        IsBusy = true;
        try
        {
            _eventManagementService.DeleteEvent(localId);
            RefreshAllEvents();
        }
        finally
        {
            IsBusy = false;
        }
        return Task.CompletedTask;
    }

    // ── Share modal ───────────────────────────────────────────────────────────

    private bool _isShareModalOpen;
    public bool IsShareModalOpen
    {
        get => _isShareModalOpen;
        private set => SetProperty(ref _isShareModalOpen, value);
    }

    private string _shareUrl = "";
    public string ShareUrl
    {
        get => _shareUrl;
        private set => SetProperty(ref _shareUrl, value);
    }

    private bool _isShareUrlCopied;
    public bool IsShareUrlCopied
    {
        get => _isShareUrlCopied;
        private set => SetProperty(ref _isShareUrlCopied, value);
    }

    /// <summary>
    /// The link is empty for an event without a CloudId. The base and "e/" are joined with no
    /// separator added, so the base is expected to end with a slash.
    /// </summary>
    public void OpenShareModal()
    {
        if (SelectedEvent == null) return;
        var cloudId = SelectedEvent.CloudId;
        _telemetry.Log("share_modal_opened", ("has_cloud_id", !string.IsNullOrEmpty(cloudId)));
        // Brand the link from this white-label's configured share domain; fall back
        // to the public host when none is configured.
        var baseUrl = _whiteLabelService?.GetCustomShareBaseUrlOrNull() ?? "https://v3.eventshare.example/";
        ShareUrl = string.IsNullOrEmpty(cloudId) ? "" : $"{baseUrl}e/{cloudId}";
        IsShareUrlCopied = false;
        IsShareModalOpen = true;
    }

    public void CloseShareModal()
    {
        _telemetry.Log("share_modal_closed");
        IsShareModalOpen = false;
    }

    /// <summary>
    /// Cleared again on each OpenShareModal.
    /// </summary>
    public void MarkShareUrlCopied() => IsShareUrlCopied = true;

    // ── Export modal & data export ────────────────────────────────────────────

    private readonly IEventExportProvider? _exportProvider;
    /// <summary>
    /// Set by OpenExportModal and read later by DownloadExportAsync, so the download targets the
    /// event the modal was opened for.
    /// </summary>
    private int _exportingLocalId;

    private bool _isExportModalOpen;
    public bool IsExportModalOpen
    {
        get => _isExportModalOpen;
        private set => SetProperty(ref _isExportModalOpen, value);
    }

    /// <summary>
    /// Takes the values "create", "loading" and "ready".
    /// </summary>
    private string _exportState = "create";
    public string ExportState
    {
        get => _exportState;
        private set => SetProperty(ref _exportState, value);
    }

    /// <summary>
    /// Whether the export action is available at all (feature flag AND an exporter is registered).
    /// </summary>
    public bool ShowDataExport => PageOptions.ShowDataExportAction && _exportProvider != null;

    private bool _selectedHasExportData;
    public bool SelectedHasExportData
    {
        get => _selectedHasExportData;
        private set => SetProperty(ref _selectedHasExportData, value);
    }

    /// <summary>
    /// Called from background threads as well. It reports false when there is no provider or when
    /// HasData throws, and only the exception type name is traced.
    /// </summary>
    private bool ComputeHasExportData(int eventLocalId)
    {
        if (_exportProvider == null) return false;
        try { return _exportProvider.HasData(eventLocalId); }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("[EXPORT] HasData failed: " + ex.GetType().Name);
            return false;
        }
    }

    /// <summary>
    /// The built file is disposed at the end of the try. A null file logs built and saved as false.
    /// Exceptions are logged, not rethrown, and IsBusy is reset on every path.
    /// </summary>
    public async Task DownloadDataExportAsync(int localId)
    {
        if (IsBusy || _exportProvider == null) return;
        _telemetry.Log("export_data_clicked");
        IsBusy = true;
        try
        {
            using var file = await _exportProvider.BuildAsync(localId, default);
            var saved = false;
            if (file != null)
                saved = await _eventManagementService.SaveExportFileAsync(file.FileName, file.Content);
            _telemetry.Log("export_product_file", ("built", file != null), ("saved", saved));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("[EXPORT] product export failed: " + ex.GetType().Name);
            _telemetry.Log("export_product_file", ("built", false), ("saved", false), ("error", ex.GetType().Name));
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Resets the state to "create" so each opening starts from the first screen.
    /// </summary>
    public void OpenExportModal(int localId)
    {
        _exportingLocalId = localId;
        ExportState = "create";
        IsExportModalOpen = true;
        _telemetry.Log("export_modal_opened");
    }

    public void CloseExportModal()
    {
        _telemetry.Log("export_modal_closed", ("export_state", ExportState));
        IsExportModalOpen = false;
    }

    /// <summary>
    /// Moves ExportState to "loading" and then to "ready". The archive itself is produced by
    /// DownloadExportAsync.
    /// </summary>
    public async Task StartExportAsync()
    {
        if (IsBusy) return;
        _telemetry.Log("export_package_create", ("export_state", ExportState));
        IsBusy = true;
        ExportState = "loading"; // switch UI immediately
        try
        {
            await Task.Delay(1000);
            ExportState = "ready";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Uses the id captured when the modal opened. The modal closes on success and failure alike,
    /// and exceptions propagate.
    /// </summary>
    public async Task DownloadExportAsync()
    {
        if (IsBusy) return;
        _telemetry.Log("export_downloaded");
        IsBusy = true;
        try { await _eventManagementService.ExportEventAsZipAsync(_exportingLocalId); }
        finally
        {
            IsBusy = false;
            IsExportModalOpen = false;
        }
    }

    // ── Cloud sync modal ──────────────────────────────────────────────────────

    /// <summary>Fired after a cloud event finishes importing, with the event's cloud id.</summary>
    public event EventHandler<string>? CloudImportCompleted;

    private bool _isCloudModalOpen;
    public bool IsCloudModalOpen
    {
        get => _isCloudModalOpen;
        private set => SetProperty(ref _isCloudModalOpen, value);
    }

    /// <summary>
    /// Exposes the service's live collection directly. Changes reach the page through
    /// OnImportEventsChanged.
    /// </summary>
    public IReadOnlyList<EventImportLocalViewModel> CloudEvents => _eventManagementService.ImportEvents;

    /// <summary>
    /// Polling runs only while the modal is open; CloseCloudModal stops it.
    /// </summary>
    public void OpenCloudModal()
    {
        IsCloudModalOpen = true;
        _eventManagementService.StartImportPolling();
    }

    public void CloseCloudModal()
    {
        _telemetry.Log("cloud_sync_closed", ("cloud_event_count", CloudEvents.Count));
        IsCloudModalOpen = false;
        _eventManagementService.StopImportPolling();
    }

    /// <summary>
    /// An imported item is ignored, and an in-flight item triggers a retry. Otherwise the item is
    /// flagged as importing, and on success the flag stays set until OnEventImportCompleted marks
    /// it imported; only a failure clears it here.
    /// </summary>
    public async Task ImportCloudEventAsync(EventImportLocalViewModel evt)
    {
        if (evt.IsImported) return;
        if (evt.IsImporting)
        {
            // Re-acting on an in-flight import retries an import that got stuck.
            _eventManagementService.RetryStuckImport(evt.CloudId);
            return;
        }
        evt.IsImporting = true;
        // An empty property name signals that all properties changed, which redraws item flags the
        // page does not observe individually.
        OnPropertyChanged(string.Empty);
        try
        {
            await _eventManagementService.ImportEventByCloudIdAsync(evt.CloudId);
            // Import completion is handled by the EventImportCompleted subscription.
        }
        catch
        {
            evt.IsImporting = false;
            OnPropertyChanged(string.Empty);
        }
    }

    /// <summary>
    /// Takes a snapshot of pending items, flags them all first so the UI shows every one as
    /// importing at once, and then imports them one after another. A failure resets only that item
    /// and the loop continues.
    /// </summary>
    public async Task ImportAllCloudEventsAsync()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            var pending = CloudEvents.Where(e => !e.IsImported && !e.IsImporting).ToList();
            foreach (var e in pending)
                e.IsImporting = true;
            OnPropertyChanged(string.Empty);

            foreach (var evt in pending)
            {
                try { await _eventManagementService.ImportEventByCloudIdAsync(evt.CloudId); }
                catch { evt.IsImporting = false; OnPropertyChanged(string.Empty); }
            }
        }
        finally { IsBusy = false; }
    }

    // ── Event handlers ────────────────────────────────────────────────────────

    private void OnCurrentEventChanged(object? sender, EventLocalEntity? e)
    {
        SelectedEvent = e?.GetViewModel();
        SelectedHasExportData = false; // reset until the background recompute below finishes
        _ = Task.Run(() =>
        {
            try
            {
                // Recompute stats for the selected event and reload the event list off the main thread.
                var hasExportData = false;
                if (e != null)
                {
                    e.MediaCount = _eventStatistics.GetMediaCount(e.LocalId);
                    e.ShareCount = _eventStatistics.GetSharesCount(e.LocalId);
                    e.PrintCount = _eventStatistics.GetPrintsCount(e.LocalId);
                    e.AiCreditsSpentCount = _eventStatistics.GetAiCredits(e.LocalId);
                    hasExportData = ComputeHasExportData(e.LocalId);
                }
                var selectedVm = e?.GetViewModel();
                var all = _eventManagementService.GetEventsList().Where(x => !x.Deleted && !x.NotReadyToUse).Select(x => x.GetViewModel()).ToList();
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    AllEvents = all;
                    OnPropertyChanged(nameof(HasEvents));
                    // The list is always applied, but the selection only if this event is still
                    // current. This stops a slow recompute from overwriting a newer selection.
                    if (_eventManagementService.CurrentEvent == e) { SelectedEvent = selectedVm; SelectedHasExportData = hasExportData; _ = ApplyServerAiCreditsAsync(e); }
                });
            }
            catch { /* best-effort */ }
        });
    }

    /// <summary>
    /// Updates the selection only when the edited event is the selected one, and always refreshes
    /// the list.
    /// </summary>
    private void OnEventEdited(object? sender, EventLocalEntity e)
    {
        if (SelectedEvent?.LocalId == e.LocalId)
            SelectedEvent = e.GetViewModel();
        RefreshAllEvents();
    }

    /// <summary>
    /// Posted to the main thread because the item flags and the list feed the UI. The item is
    /// matched by CloudId, and a missing item is skipped.
    /// </summary>
    private void OnEventImportCompleted(object? sender, EventLocalEntity e)
    {
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            var imported = _eventManagementService.ImportEvents.FirstOrDefault(x => x.CloudId == e.CloudId);
            if (imported != null)
            {
                imported.IsImporting = false;
                imported.IsImported = true;
                imported.SetVisualPropertiesChanged();
            }
            // Not awaited, so CloudImportCompleted can fire before the reloaded list is applied.
            _ = LoadDataAsync();
            CloudImportCompleted?.Invoke(this, e.CloudId);
        });
    }

    /// <summary>
    /// Ignores changes for events that are not current. It recomputes synchronously on the raising
    /// thread and rebuilds the selection from local counts.
    /// </summary>
    private void OnStatisticsChanged(object? sender, int eventLocalId)
    {
        var current = _eventManagementService.CurrentEvent;
        if (current?.LocalId != eventLocalId) return;

        current.MediaCount = _eventStatistics.GetMediaCount(current.LocalId);
        current.ShareCount = _eventStatistics.GetSharesCount(current.LocalId);
        current.PrintCount = _eventStatistics.GetPrintsCount(current.LocalId);
        current.AiCreditsSpentCount = _eventStatistics.GetAiCredits(current.LocalId);
        SelectedEvent = current.GetViewModel();
        SelectedHasExportData = ComputeHasExportData(current.LocalId);
    }

    /// <summary>
    /// Replacing or changing items in the service collection re-notifies CloudEvents, so bound
    /// lists refresh.
    /// </summary>
    private void OnImportEventsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        => OnPropertyChanged(nameof(CloudEvents));

    /// <summary>
    /// Removes the six subscriptions made in the constructor, after which service events no longer
    /// reach this instance.
    /// </summary>
    public void Dispose()
    {
        _eventManagementService.CurrentEventChanged -= OnCurrentEventChanged;
        _eventManagementService.EventEdited -= OnEventEdited;
        _eventManagementService.EventImportCompleted -= OnEventImportCompleted;
        _eventStatistics.StatisticsChanged -= OnStatisticsChanged;
        _eventManagementService.ImportEvents.CollectionChanged -= OnImportEventsChanged;
        _eventManagementService.ImportProgressChanged -= OnImportProgressChanged;
    }
}
