/*
 * Renders the events page entirely from EventsViewModel state: a card for the selected event, the
 * archive table or its loading and empty states, and whichever modals the view model flags as
 * open. Every button goes through On and AddButton, so handlers run as EventCallbacks on this
 * component and re-render it when they finish, while PropertyChanged and culture changes re-render
 * it from outside. Each render helper opens its own region, so its sequence numbers restart at
 * zero regardless of the caller; OpenModal and CloseModal must always be used as a pair.
 * Initialization sets the layout header, subscribes, loads, and may open the wizard; Dispose
 * removes the subscriptions and closes the cloud list before disposing the view model.
 */
using System.ComponentModel;
using System.Globalization;
using GalriVio.Client.SettingsLibrary.Models.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement;

/// <summary>
/// Events page (the settings sub-page "events"): the current event, the list of events, and the
/// modals to create (the wizard), edit, share and export an event and to import events from the
/// cloud. "/events?create=true" opens the wizard once the list is loaded.
/// </summary>
[Route("/events")]
public class Events : ComponentBase, IDisposable
{
    [Inject] private EventsViewModel ViewModel { get; set; } = default!;
    /// <summary>
    /// The shared layout holds the page header and the active menu entry; this page only writes to
    /// it.
    /// </summary>
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Bound from the query string. When the parameter is missing it stays null, and only an
    /// explicit true opens the wizard, so "?create=false" does nothing.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "create")]
    public bool? Create { get; set; }

    /// <summary>
    /// Page-only styles, emitted as raw markup on every render after the shared SettingsStyles
    /// component.
    /// </summary>
    private const string PageStyleMarkup = @"<style>
.archive-table { width: 100%; border-collapse: collapse; }
.archive-table th, .archive-table td { text-align: left; padding: 12px; border-bottom: 1px solid var(--neutral-200); font-size: 14px; vertical-align: middle; }
.archive-table th { font-size: 12px; font-weight: 600; color: var(--neutral-500); }
.archive-table tr.event-row { cursor: pointer; }
.archive-table tr.event-row:hover { background: var(--neutral-50); }
.archive-table tr.event-row.active { background: var(--brand-primary-50, #F4F3FF); }
.event-name { font-weight: 600; color: var(--neutral-900); }
.event-desc { font-size: 12px; color: var(--neutral-500); }
.event-badge { display: inline-block; margin-left: 8px; padding: 2px 8px; border-radius: 999px; font-size: 11px; font-weight: 700; background: #ECFDF3; color: #027A48; }
.event-actions { display: flex; gap: 6px; justify-content: flex-end; flex-wrap: wrap; }
.event-empty { padding: 24px 0; text-align: center; display: flex; flex-direction: column; align-items: center; gap: 8px; }
.event-pick-list { display: flex; flex-direction: column; gap: 8px; }
.event-pick { text-align: left; padding: 12px 14px; border: 1px solid var(--neutral-200); border-radius: 10px; background: #fff; cursor: pointer; font-family: inherit; }
.event-pick.selected { border-color: var(--brand-primary-500); background: var(--brand-primary-50, #F4F3FF); }
.cloud-row { display: flex; align-items: center; justify-content: space-between; gap: 12px; padding: 10px 0; border-bottom: 1px solid var(--neutral-100); }
</style>";

    protected override async Task OnInitializedAsync()
    {
        // These are set before the awaited load, so the header already shows this page while the
        // list is still loading.
        Layout.PageTitle = "Events";
        Layout.PageSubtitle = "EventManagementDescription";
        Layout.ActivePage = "events";
        // Subscribing before InitializeAsync means any PropertyChanged raised during the load
        // already triggers a re-render.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        // Because this is awaited, Blazor renders once before loading finishes; the IsLoading
        // branch in the list covers that gap.
        await ViewModel.InitializeAsync();
        // Opened after the load, so the wizard knows whether this is the very first event.
        if (Create == true && ViewModel.CanCreateEvent)
        {
            ViewModel.OpenCreateModal();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, PageStyleMarkup);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "display: flex; flex-direction: column; flex: 1;");
        // The current-event card appears only when the view model has a selected event. The list
        // below always renders.
        if (ViewModel.SelectedEvent is { } current)
        {
            AddCurrentEvent(builder, 4, current);
        }
        AddEventList(builder, 5);
        builder.CloseElement();

        // Each modal is a sibling after the page column and is gated by its own flag; none of
        // these checks exclude the others.
        if (ViewModel.IsCreateModalOpen) AddCreateModal(builder, 6);
        if (ViewModel.IsEditModalOpen) AddEditModal(builder, 7);
        if (ViewModel.IsShareModalOpen) AddShareModal(builder, 8);
        if (ViewModel.IsExportModalOpen) AddExportModal(builder, 9);
        if (ViewModel.IsCloudModalOpen) AddCloudModal(builder, 10);
    }

    // ── Current event ─────────────────────────────────────────────────────────

    private void AddCurrentEvent(RenderTreeBuilder builder, int sequence, EventArchiveItemModel current)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-card-body");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "section-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "section-header-left");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "section-header-sub");
        builder.AddContent(10, L10n["ActiveEvent"]);
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "section-header-title");
        builder.AddContent(13, current.EventName);
        builder.CloseElement();
        // The description line is skipped when it is null, empty or whitespace, so the header has
        // no blank gap.
        if (!string.IsNullOrWhiteSpace(current.Description))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "event-desc");
            builder.AddContent(16, current.Description);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "section-header-actions");
        // Event settings navigates to a separate route, while the other header buttons open modals
        // or act on the view model in place.
        AddButton(builder, 19, "btn btn-outline btn-md", L10n["EventSettings"], On(() => Nav.NavigateTo("/eventsettings")));
        AddButton(builder, 20, "btn btn-outline btn-md", L10n["Edit"], On(() => ViewModel.OpenEditModal(current)));
        // Share takes no id, unlike Edit and Export, which receive the current event or its
        // LocalId.
        AddButton(builder, 21, "btn btn-outline btn-md", L10n["Share"], On(ViewModel.OpenShareModal));
        AddButton(builder, 22, "btn btn-outline btn-md", L10n["Export"], On(() => ViewModel.OpenExportModal(current.LocalId)));
        // Download appears only when the feature is shown and the selected event has export data.
        // It is the only header button disabled while IsBusy is set; the others, including Stop,
        // pass no disabled flag.
        if (ViewModel.ShowDataExport && ViewModel.SelectedHasExportData)
        {
            AddButton(builder, 23, "btn btn-outline btn-md", L10n["Download"],
                On(() => ViewModel.DownloadDataExportAsync(current.LocalId)), ViewModel.IsBusy);
        }
        AddButton(builder, 24, "btn btn-coral btn-md", L10n["StopBtn"], On(ViewModel.StopCurrentEvent));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "dash-metrics");
        AddMetric(builder, 27, L10n["Media"], current.MediaCount);
        AddMetric(builder, 28, L10n["Shares"], current.ShareCount);
        AddMetric(builder, 29, L10n["Prints"], current.PrintCount);
        AddMetric(builder, 30, L10n["AICredits"], current.AiCreditsSpentCount);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows a label above an integer. ToString uses the default general format, so 1234 renders as
    /// "1234" with no group separator; the culture only affects the minus sign.
    /// </summary>
    private static void AddMetric(RenderTreeBuilder builder, int sequence, string label, int value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dash-metric");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-desc");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "dash-metric-value");
        builder.AddContent(7, value.ToString(CultureInfo.CurrentCulture));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Event list ────────────────────────────────────────────────────────────

    private void AddEventList(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-card-body");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "section-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "section-header-left");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "section-header-title");
        builder.AddContent(10, L10n["EventArchive"]);
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "section-header-sub");
        builder.AddContent(13, L10n["BrowseAndManagePastEvents"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "section-header-actions");
        AddButton(builder, 16, "btn btn-outline btn-md", L10n["ImportEventsFromCloud"], On(ViewModel.OpenCloudModal));
        // The data-tour attribute gives this button a stable hook. The button is disabled rather
        // than hidden when CanCreateEvent is false, and the same rule applies to the empty-state
        // button.
        AddButton(builder, 17, "btn btn-purple-solid btn-md", L10n["CreateNewEvent"],
            On(() => ViewModel.OpenCreateModal(null, "events_header")), !ViewModel.CanCreateEvent, "create-event");
        builder.CloseElement();
        builder.CloseElement();

        // Loading is checked first, so an empty list shows the loading text until the load
        // finishes. The empty state only appears once loading is over and HasEvents is false.
        if (ViewModel.IsLoading)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "event-empty");
            builder.AddContent(20, L10n["Loading"]);
            builder.CloseElement();
        }
        else if (!ViewModel.HasEvents)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "event-empty");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "section-header-title");
            builder.AddContent(25, L10n["NoEventsYet"]);
            builder.CloseElement();
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "section-header-sub");
            // The empty-state description key comes from PageOptions rather than being fixed here.
            // The title key above is fixed.
            builder.AddContent(28, L10n[ViewModel.PageOptions.EmptyStateDescTextKey]);
            builder.CloseElement();
            AddButton(builder, 29, "btn btn-purple-solid btn-md", L10n["CreateFirstEvent"],
                On(() => ViewModel.OpenCreateModal(null, "empty_state")), !ViewModel.CanCreateEvent);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "archive-section");
            builder.OpenElement(32, "table");
            builder.AddAttribute(33, "class", "archive-table");
            builder.OpenElement(34, "thead");
            builder.OpenElement(35, "tr");
            builder.OpenElement(36, "th");
            builder.AddContent(37, L10n["Name"]);
            builder.CloseElement();
            builder.OpenElement(38, "th");
            builder.AddContent(39, L10n["Created"]);
            builder.CloseElement();
            // The third header cell stays empty; it sits above the per-row action buttons.
            builder.OpenElement(40, "th");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(41, "tbody");
            // All rows share one sequence number inside the tbody, so the key that AddEventRow
            // sets from LocalId is what lets the diff match rows by identity when the list is
            // reordered or shrinks.
            foreach (var row in ViewModel.AllEvents)
            {
                AddEventRow(builder, 42, row);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddEventRow(RenderTreeBuilder builder, int sequence, EventArchiveItemModel row)
    {
        var localId = row.LocalId;
        // With no selected event the left side is null, so no row is current and every row gets
        // the select click handler.
        var isCurrent = ViewModel.SelectedEvent?.LocalId == localId;
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        builder.SetKey(localId);
        builder.AddAttribute(1, "class", "event-row" + (isCurrent ? " active" : ""));
        // A click on another event's row makes it current; the action buttons stop the click below.
        if (!isCurrent)
        {
            builder.AddAttribute(2, "onclick", On(() => ViewModel.SelectEvent(localId)));
        }

        builder.OpenElement(3, "td");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "event-name");
        builder.AddContent(6, row.EventName);
        builder.CloseElement();
        if (isCurrent)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "event-badge");
            builder.AddContent(9, L10n["ActiveEvent"]);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(row.Description))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "event-desc");
            builder.AddContent(12, row.Description);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(13, "td");
        // Uses the current culture's short date pattern ("d").
        builder.AddContent(14, row.GeneratedTime.ToString("d", CultureInfo.CurrentCulture));
        builder.CloseElement();

        builder.OpenElement(15, "td");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "event-actions");
        // This is set on the wrapper div, so it covers all four buttons at once. Without it,
        // clicking Duplicate in a non-current row would also select that row.
        builder.AddEventStopPropagationAttribute(18, "onclick", true);
        // Edit and Export stay enabled while busy; Duplicate and Delete are disabled then.
        AddButton(builder, 19, "btn btn-outline-sm", L10n["Edit"], On(() => ViewModel.OpenEditModal(row, "list")));
        AddButton(builder, 20, "btn btn-outline-sm", L10n["Duplicate"], On(() => ViewModel.DuplicateEvent(localId)), ViewModel.IsBusy);
        AddButton(builder, 21, "btn btn-outline-sm", L10n["Export"], On(() => ViewModel.OpenExportModal(localId)));
        AddButton(builder, 22, "btn btn-outline-sm", L10n["Delete"], On(() => ViewModel.OpenDeleteConfirmAsync(localId)), ViewModel.IsBusy);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Create wizard ─────────────────────────────────────────────────────────

    private string WizardStepTitle(int step) => step switch
    {
        1 => L10n["EventDetailsStep"],
        2 => L10n["HowToStartStep"],
        5 => L10n["SelectEventToCopy"],
        _ => ViewModel.InjectedStep(step) is { } injected ? L10n[injected.TitleKey] : "",
    };

    private void AddCreateModal(RenderTreeBuilder builder, int sequence)
    {
        var step = ViewModel.WizardStep;
        builder.OpenRegion(sequence);
        // The title comes from WizardStepTitle. Steps 1, 2 and 5 have fixed keys, and any other
        // step uses the TitleKey of the view model's injected step. A step with no injected entry
        // gets an empty title.
        OpenModal(builder, 0, WizardStepTitle(step), L10n["CreateNewEventModalDesc"], On(ViewModel.CloseCreateModal));

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "modal-body wizard-modal-body");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "form-hint");
        // The counter shows WizardStepPosition rather than the step id, because step ids are not
        // consecutive (1, 2, 5 and injected ids). For example, position 2 of 3 reads "2 / 3".
        builder.AddContent(5, $"{ViewModel.WizardStepPosition} / {ViewModel.WizardTotalSteps}");
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "wizard-step");
        // Steps 1, 2 and 5 are built in. Any other id renders through DynamicComponent only if the
        // view model supplies a component type for it; otherwise the step area stays empty.
        switch (step)
        {
            case 1:
                AddEventInfoForm(builder, 8, ViewModel.NewEventName, v => ViewModel.NewEventName = v,
                    ViewModel.NewEventMotto, v => ViewModel.NewEventMotto = v, ViewModel.IsNewEventNameValid, "EventNamePlaceholderCreate");
                break;
            case 2:
                AddStartChoice(builder, 9);
                break;
            case 5:
                AddCopySourcePicker(builder, 10);
                break;
            default:
                if (ViewModel.InjectedStep(step)?.ComponentType is { } componentType)
                {
                    builder.OpenComponent<DynamicComponent>(11);
                    builder.AddComponentParameter(12, "Type", componentType);
                    // The injected component receives this page's view model as a parameter named
                    // ViewModel, so it must declare a parameter with that name and a compatible
                    // type.
                    builder.AddComponentParameter(13, "Parameters", new Dictionary<string, object> { ["ViewModel"] = ViewModel });
                    builder.CloseComponent();
                }
                break;
        }
        builder.CloseElement();
        // Progress text shows only while busy and non-empty, so leftover text is hidden once the
        // view model is no longer busy.
        if (ViewModel.IsBusy && !string.IsNullOrEmpty(ViewModel.CreateProgressStatus))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "form-hint");
            builder.AddContent(16, ViewModel.CreateProgressStatus);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "modal-footer");
        if (ViewModel.CanWizardGoBack)
        {
            AddButton(builder, 19, "btn btn-outline btn-md", L10n["Back"], On(ViewModel.WizardBack), ViewModel.IsBusy);
        }
        // Back and Cancel are disabled while busy, as is the header close button, so the wizard
        // cannot be left or rewound while an operation runs.
        AddButton(builder, 20, "btn btn-outline btn-md", L10n["Cancel"], On(ViewModel.CloseCreateModal), ViewModel.IsBusy);
        // On the last step the primary button reads Create instead of Next; both labels call
        // WizardNextAsync. The button is disabled when the current step cannot advance or while
        // busy.
        AddButton(builder, 21, "btn btn-purple-solid btn-md", L10n[ViewModel.IsWizardLastStep ? "Create" : "Next"],
            On(WizardNextAsync), !ViewModel.CanWizardGoNext || ViewModel.IsBusy);
        builder.CloseElement();

        CloseModal(builder);
        builder.CloseRegion();
    }

    private async Task WizardNextAsync()
    {
        // True only when the last step created the event (it is then the current event); the
        // guided setup walks the operator through the new event's settings.
        var created = await ViewModel.WizardNext();
        // If an event was created but guided setup is off, the page stays here, and the
        // EventCallback re-render shows the new current event.
        if (created && ViewModel.ShowGuidedSetup)
        {
            Nav.NavigateTo("/eventsetup");
        }
    }

    private void AddStartChoice(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "event-pick-list");
        // StartChoice holds the string "new" or "copy". Each pick is highlighted by comparing
        // against that string, so any other value highlights neither.
        AddPick(builder, 2, L10n["CreateNew"], L10n["CreateNewDesc"], ViewModel.StartChoice == "new",
            On(() => ViewModel.SetStartChoice("new")));
        AddPick(builder, 3, L10n["CopyPreviousEvent"], L10n["CopyPreviousEventDesc"], ViewModel.StartChoice == "copy",
            On(() => ViewModel.SetStartChoice("copy")));
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddCopySourcePicker(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "event-pick-list");
        // Every existing event is offered as a copy source. The local localId gives each click
        // lambda its own row's id.
        foreach (var row in ViewModel.AllEvents)
        {
            var localId = row.LocalId;
            // A null event name is shown as an empty title.
            AddPick(builder, 2, row.EventName ?? "", row.Description, ViewModel.CopyFromEventLocalId == localId,
                On(() => ViewModel.CopyFromEventLocalId = localId));
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a selectable card as a plain button; type "button" keeps it from submitting a
    /// surrounding form. The description line is omitted when it is null or whitespace.
    /// </summary>
    private static void AddPick(RenderTreeBuilder builder, int sequence, string title, string? description, bool selected,
        EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "event-pick" + (selected ? " selected" : ""));
        builder.AddAttribute(3, "onclick", onClick);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "event-name");
        builder.AddContent(6, title);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(description))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "event-desc");
            builder.AddContent(9, description);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>Name and motto inputs, shared by the wizard's first step and the edit modal.</summary>
    private void AddEventInfoForm(RenderTreeBuilder builder, int sequence, string name, Action<string> setName,
        string motto, Action<string> setMotto, bool nameValid, string namePlaceholderKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-form");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "form-group");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", "form-label");
        builder.AddContent(6, L10n["EventNameLabel"]);
        builder.CloseElement();
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "type", "text");
        // The error class and message follow the caller's validity flag rather than a check done
        // here: the wizard passes IsNewEventNameValid and the edit modal passes
        // IsEditEventNameValid.
        builder.AddAttribute(9, "class", "form-input" + (nameValid ? "" : " input-error"));
        builder.AddAttribute(10, "placeholder", L10n[namePlaceholderKey]);
        builder.AddAttribute(11, "value", name);
        // Each keystroke goes through the caller's setter, which is how one form writes to either
        // the wizard's New* fields or the edit modal's Edit* fields. A null value becomes an empty
        // string.
        builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setName(e.Value?.ToString() ?? "")));
        builder.CloseElement();
        if (!nameValid)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "form-error-msg");
            builder.AddContent(15, L10n["EventNameRequired"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "form-group");
        builder.OpenElement(18, "label");
        builder.AddAttribute(19, "class", "form-label");
        builder.AddContent(20, L10n["EventDescriptionLabel"]);
        builder.CloseElement();
        // This textarea edits the value the callers call the motto, shown under the description
        // label.
        builder.OpenElement(21, "textarea");
        builder.AddAttribute(22, "class", "form-input");
        builder.AddAttribute(23, "rows", "3");
        builder.AddAttribute(24, "placeholder", L10n["EventMottoPlaceholder"]);
        builder.AddAttribute(25, "value", motto);
        builder.AddAttribute(26, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setMotto(e.Value?.ToString() ?? "")));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Edit modal ────────────────────────────────────────────────────────────

    private void AddEditModal(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        OpenModal(builder, 0, L10n["EditEvent"], L10n["EditEventDesc"], On(ViewModel.CloseEditModal));
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "modal-body");
        AddEventInfoForm(builder, 3, ViewModel.EditEventName, v => ViewModel.EditEventName = v,
            ViewModel.EditEventMotto, v => ViewModel.EditEventMotto = v, ViewModel.IsEditEventNameValid, "EventNamePlaceholder");
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-footer");
        AddButton(builder, 6, "btn btn-outline btn-md", L10n["Cancel"], On(ViewModel.CloseEditModal));
        // Save is disabled while the name is invalid or an operation runs. Cancel passes no
        // disabled flag, although the header close button still follows IsBusy.
        AddButton(builder, 7, "btn btn-purple-solid btn-md", L10n["Save"], On(ViewModel.ConfirmEditEvent),
            !ViewModel.IsEditEventNameValid || ViewModel.IsBusy);
        builder.CloseElement();
        CloseModal(builder);
        builder.CloseRegion();
    }

    // ── Share modal ───────────────────────────────────────────────────────────

    private void AddShareModal(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        OpenModal(builder, 0, L10n["ShareEvent"], L10n["ShareEventDesc"], On(ViewModel.CloseShareModal));
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "modal-body");
        if (string.IsNullOrEmpty(ViewModel.ShareUrl))
        {
            // No link until the event has been uploaded to the cloud.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-hint");
            builder.AddContent(5, L10n["UploadEvent"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-form");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "text");
            builder.AddAttribute(10, "class", "form-input");
            // The input is read-only, so the link can be selected but not edited; copying goes
            // through the button next to it.
            builder.AddAttribute(11, "readonly", true);
            builder.AddAttribute(12, "value", ViewModel.ShareUrl);
            builder.CloseElement();
            // The label flips to Copied once the view model has recorded the copy.
            AddButton(builder, 13, "btn btn-copy btn-md", L10n[ViewModel.IsShareUrlCopied ? "Copied" : "Copy"], On(CopyShareUrlAsync));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "modal-footer");
        AddButton(builder, 16, "btn btn-outline btn-md", L10n["Close"], On(ViewModel.CloseShareModal));
        builder.CloseElement();
        CloseModal(builder);
        builder.CloseRegion();
    }

    private async Task CopyShareUrlAsync()
    {
        // The clipboard is written through the MAUI platform API. MarkShareUrlCopied runs only
        // after the write completes, so a write that throws leaves the label at Copy.
        await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(ViewModel.ShareUrl);
        ViewModel.MarkShareUrlCopied();
    }

    // ── Export modal ──────────────────────────────────────────────────────────

    private void AddExportModal(RenderTreeBuilder builder, int sequence)
    {
        // ExportState is a string. "loading" and "ready" are handled explicitly, and any other
        // value is treated as no export started yet.
        var state = ViewModel.ExportState;
        builder.OpenRegion(sequence);
        // The subtitle and the two not-ready hint texts use keys from PageOptions; only the ready
        // text uses a fixed key.
        OpenModal(builder, 0, L10n["ExportEvent"], L10n[ViewModel.PageOptions.ExportDescTextKey], On(ViewModel.CloseExportModal));
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "modal-body");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "form-hint");
        builder.AddContent(5, state switch
        {
            "loading" => L10n[ViewModel.PageOptions.PreparingExportDescTextKey],
            "ready" => L10n["ExportReadyDesc"],
            _ => L10n[ViewModel.PageOptions.CreateExportDescTextKey],
        });
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-footer");
        AddButton(builder, 8, "btn btn-outline btn-md", L10n["Cancel"], On(ViewModel.CloseExportModal));
        // When the export is ready, Download replaces the create button. Otherwise Create stays
        // disabled while loading or busy, so a second export cannot be started from here over a
        // running one.
        if (state == "ready")
        {
            AddButton(builder, 9, "btn btn-purple-solid btn-md", L10n["Download"], On(ViewModel.DownloadExportAsync), ViewModel.IsBusy);
        }
        else
        {
            AddButton(builder, 10, "btn btn-purple-solid btn-md", L10n["CreateExportPackage"], On(ViewModel.StartExportAsync),
                ViewModel.IsBusy || state == "loading");
        }
        builder.CloseElement();
        CloseModal(builder);
        builder.CloseRegion();
    }

    // ── Cloud import modal ────────────────────────────────────────────────────

    private void AddCloudModal(RenderTreeBuilder builder, int sequence)
    {
        // The list is read once, so the empty check, the rows and the Import All condition all use
        // the same list during this render.
        var cloudEvents = ViewModel.CloudEvents;
        builder.OpenRegion(sequence);
        OpenModal(builder, 0, L10n["ImportEventsFromCloud"], L10n["ImportEventsFromCloudDesc"], On(ViewModel.CloseCloudModal));
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "modal-body");
        if (cloudEvents.Count == 0)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-hint");
            builder.AddContent(5, L10n["NoCloudEvents"]);
            builder.CloseElement();
        }
        foreach (var cloudEvent in cloudEvents)
        {
            AddCloudRow(builder, 6, cloudEvent);
        }
        // Progress text appears below the rows whenever the view model sets it, independent of
        // IsBusy.
        if (!string.IsNullOrEmpty(ViewModel.ImportProgressText))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-hint");
            builder.AddContent(9, ViewModel.ImportProgressText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "modal-footer");
        AddButton(builder, 12, "btn btn-outline btn-md", L10n["Close"], On(ViewModel.CloseCloudModal));
        // Import All is disabled while busy, or when every cloud row is already imported or
        // importing. All returns true on an empty list, so with no cloud events the button is
        // disabled too.
        AddButton(builder, 13, "btn btn-purple-solid btn-md", L10n["ImportAll"], On(ViewModel.ImportAllCloudEventsAsync),
            ViewModel.IsBusy || cloudEvents.All(e => e.IsImported || e.IsImporting));
        builder.CloseElement();
        CloseModal(builder);
        builder.CloseRegion();
    }

    private void AddCloudRow(RenderTreeBuilder builder, int sequence, EventImportLocalViewModel cloudEvent)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        // Rows are keyed by CloudId, so the diff matches each row to its cloud event as import
        // states change.
        builder.SetKey(cloudEvent.CloudId);
        builder.AddAttribute(1, "class", "cloud-row");
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "event-name");
        builder.AddContent(5, cloudEvent.Title);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "event-desc");
        // The date is shown exactly as the view model provides it; no formatting happens here.
        builder.AddContent(8, cloudEvent.Date);
        builder.CloseElement();
        builder.CloseElement();
        // An imported row shows a badge and no button, so it cannot be imported again from this
        // list.
        if (cloudEvent.IsImported)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "event-badge");
            builder.AddContent(11, L10n["Imported"]);
            builder.CloseElement();
        }
        else
        {
            // Pressing it again while the import runs retries a stuck import.
            AddButton(builder, 12, "btn btn-outline-sm", L10n[cloudEvent.IsImporting ? "Importing" : "Import"],
                On(() => ViewModel.ImportCloudEventAsync(cloudEvent)));
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Shared pieces ─────────────────────────────────────────────────────────

    /// <summary>Opens a region with overlay, dialog and header; <see cref="CloseModal"/> closes dialog, overlay and the region.</summary>
    private void OpenModal(RenderTreeBuilder builder, int sequence, string title, string subtitle, EventCallback<MouseEventArgs> onClose)
    {
        // This leaves the region, the overlay div and the modal div open, so the caller's body and
        // footer are added inside them. CloseModal must follow exactly once to balance the
        // builder.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-overlay open");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-header-left");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-title");
        builder.AddContent(10, title);
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal-subtitle");
        builder.AddContent(13, subtitle);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "modal-close");
        // The close button is disabled while busy, like the other modal buttons that pass IsBusy.
        builder.AddAttribute(17, "disabled", ViewModel.IsBusy);
        builder.AddAttribute(18, "onclick", onClose);
        builder.AddContent(19, "×");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Closes, in order, the modal div, the overlay div and the region opened by OpenModal. Calling
    /// it without a matching OpenModal would unbalance the render tree.
    /// </summary>
    private static void CloseModal(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string text,
        EventCallback<MouseEventArgs> onClick, bool disabled = false, string? tour = null)
    {
        // Each button gets its own region, so callers can place it at any sequence number. Blazor
        // omits the disabled attribute entirely when its value is false.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "disabled", disabled);
        // data-tour is only emitted when a name is given. Its sequence number stays reserved
        // either way, so onclick always keeps sequence 5.
        if (tour is not null)
        {
            builder.AddAttribute(4, "data-tour", tour);
        }
        builder.AddAttribute(5, "onclick", onClick);
        builder.AddContent(6, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// EventCallbacks created with this component as receiver re-render it after the handler runs.
    /// The Func&lt;Task&gt; overload awaits the task first, so async handlers render their final
    /// state.
    /// </summary>
    private EventCallback<MouseEventArgs> On(Action action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    private EventCallback<MouseEventArgs> On(Func<Task> action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// InvokeAsync schedules StateHasChanged on the component's dispatcher, which is required
    /// whenever PropertyChanged is raised from another thread.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // The handlers are removed first, so nothing raised while closing the cloud list or
        // disposing the view model re-renders a component that is going away.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // Leaving the page with the cloud list open would keep the import polling running.
        if (ViewModel.IsCloudModalOpen) ViewModel.CloseCloudModal();
        ViewModel.Dispose();
    }
}
