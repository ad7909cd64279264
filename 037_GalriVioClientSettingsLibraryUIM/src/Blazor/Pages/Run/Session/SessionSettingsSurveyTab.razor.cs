/*
 * Renders the session survey settings tab and forwards every edit to the injected survey view
 * model. The whole tab sits inside a feature gate, and its content is built by hand: an enable
 * switch, then the title, subtitle, show-when and form-element sections while the survey is
 * enabled, then any extra injected sections. Button clicks, text changes and delete dialogs call
 * view-model methods. Drag reordering comes back from a JavaScript drag manager that is set up
 * after the first render. View-model property changes and culture changes trigger a re-render
 * until Dispose unsubscribes and releases the view model.
 */
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.Survey;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Run.Session;

public class SessionSettingsSurveyTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Every registered SessionSurveySectionInfo is injected here. BuildSurveyContent renders each
    /// one by its ComponentType, sorted by Order, whether or not the survey itself is enabled.
    /// </summary>
    [Inject] private IEnumerable<SessionSurveySectionInfo> ExtraSections { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private BlazorUserDialogService UserDialogs { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private SessionSettingsSurveyViewModel ViewModel { get; set; } = default!;
    /// <summary>
    /// When empty, the after-capture option text comes from L10n. Otherwise AfterCaptureLabelKey is
    /// looked up in this named resource through LocalizationService.
    /// </summary>
    [Parameter] public string AfterCaptureLabelResource { get; set; } = string.Empty;
    [Parameter] public string AfterCaptureLabelKey { get; set; } = "AfterCapture";

    /// <summary>
    /// These are the buttons shown in the form-elements section, in this order. Each one's caption
    /// and default field label come from the localization key "Field" plus the enum name, such as
    /// "FieldEmail".
    /// </summary>
    private static readonly SurveyFieldType[] FieldTags =
    {
        SurveyFieldType.Name,
        SurveyFieldType.Email,
        SurveyFieldType.Phone,
        SurveyFieldType.Text,
        SurveyFieldType.Multiple,
        SurveyFieldType.Options
    };

    private string ResolveAfterCaptureLabel()
    {
        return string.IsNullOrEmpty(AfterCaptureLabelResource)
            ? L10n[AfterCaptureLabelKey]
            : LocalizationService.GetValue(AfterCaptureLabelKey, AfterCaptureLabelResource);
    }

    /// <summary>
    /// This stays null until the first render creates it for the drag manager. Dispose releases it.
    /// </summary>
    private DotNetObjectReference<SessionSettingsSurveyTab>? _dotNetRef;
    /// <summary>
    /// This guard keeps InitDragManager from registering the drag manager more than once.
    /// </summary>
    private bool _jsInitialized = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The feature gate receives BuildSurveyContent as its ChildContent, so none of the survey
        // UI is built unless the gate renders its child content.
        builder.OpenComponent<FeatureGate>(0);
        builder.AddComponentParameter(1, "Feature", "leadcapturesurveys");
        builder.AddComponentParameter(2, "TelemetrySource", "survey_tab");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildSurveyContent);
        builder.CloseComponent();
    }

    private void BuildSurveyContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        AddSectionLabel(builder, 2, "EnableSurveyTitle", "EnableSurveyDesc", false);
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-cards");
        builder.OpenComponent<SwitchSettingComponent>(6);
        builder.AddComponentParameter(7, "Key", "CaptureLeads");
        builder.AddComponentParameter(8, "DefaultValue", ViewModel.SurveyEnabled);
        builder.AddComponentParameter(9, "TextOnKey", "On");
        builder.AddComponentParameter(10, "TextOffKey", "Off");
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnSurveyToggled));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The switch writes SurveyEnabled through OnSurveyToggled. The view model's
        // PropertyChanged then triggers a re-render, which adds or drops these four sections.
        if (ViewModel.SurveyEnabled)
        {
            // Each helper opens its own region, so the helpers can reuse sequence numbers starting
            // at 0 without clashing with this method's numbers.
            BuildTextSection(builder, 12, "SurveyTitleLabel", "SurveyTitleDesc", true,
                "SurveyFormPlaceholder", ViewModel.SurveyTitle, OnTitleChanged);
            BuildTextSection(builder, 13, "SurveySubtitleLabel", "SurveySubtitleDesc", false,
                "SurveySubtitlePlaceholder", ViewModel.SurveySubtitle, OnSubtitleChanged);
            BuildShowWhenSection(builder, 14);
            BuildFormElementsSection(builder, 15);
        }

        foreach (SessionSurveySectionInfo section in ExtraSections.OrderBy(s => s.Order))
        {
            builder.OpenComponent<DynamicComponent>(16);
            builder.AddComponentParameter(17, "Type", section.ComponentType);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds the title/description block used at the top of each section. When required is true, a
    /// red-asterisk span is appended after the title.
    /// </summary>
    private void AddSectionLabel(RenderTreeBuilder builder, int sequence, string titleKey, string descKey, bool required)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-title");
        builder.AddContent(4, L10n[titleKey]);
        if (required)
        {
            builder.AddContent(5, " ");
            builder.AddMarkupContent(6, "<span class=\"required\">*</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "settings-label-desc");
        builder.AddContent(10, L10n[descKey]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The input's value comes from the view model on each render. The change handler runs only on
    /// the input's change event, not on every keystroke.
    /// </summary>
    private void BuildTextSection(RenderTreeBuilder builder, int sequence, string titleKey, string descKey, bool required,
        string placeholderKey, string value, Action<ChangeEventArgs> onChange)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        AddSectionLabel(builder, 2, titleKey, descKey, required);
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-cards");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "class", "form-input");
        builder.AddAttribute(9, "placeholder", L10n[placeholderKey]);
        builder.AddAttribute(10, "value", value);
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildShowWhenSection(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        AddSectionLabel(builder, 2, "SurveyFormLabel", "SurveyFormDesc", false);
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-cards");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "form-group");

        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "form-label");
        builder.AddContent(10, L10n["WhenToShowSurvey"]);
        builder.AddContent(11, " ");
        builder.AddMarkupContent(12, "<span class=\"required\">*</span>");
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "select-wrapper");
        builder.OpenElement(16, "select");
        builder.AddAttribute(17, "class", "form-select");
        // The select shows the view model's current choice. Its two option values are the only
        // ones OnShowWhenChanged stores.
        builder.AddAttribute(18, "value", ViewModel.ShowSurveyWhen);
        builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnShowWhenChanged));
        builder.OpenElement(20, "option");
        builder.AddAttribute(21, "value", "AtStartScreen");
        builder.AddContent(22, L10n["AtStartScreen"]);
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");
        builder.OpenElement(24, "option");
        builder.AddAttribute(25, "value", "AtSharingScreen");
        // The option value stays "AtSharingScreen", but its visible text comes from
        // ResolveAfterCaptureLabel, so hosts can relabel it without changing the stored value.
        builder.AddContent(26, ResolveAfterCaptureLabel());
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n");
        builder.AddMarkupContent(28, "<svg class=\"select-arrow\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" width=\"16\" height=\"16\"><polyline points=\"6 9 12 15 18 9\"></polyline></svg>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildFormElementsSection(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        AddSectionLabel(builder, 2, "FormElementsTitle", "FormElementsDesc", false);
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-cards");
        builder.AddAttribute(6, "style", "flex: 1;");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "form-element-tags");
        foreach (SurveyFieldType type in FieldTags)
        {
            // This per-iteration copy is what the click lambda captures, so each button adds its
            // own field type.
            SurveyFieldType fieldType = type;
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "form-element-tag");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { AddField(fieldType); }));
            builder.AddContent(12, L10n[$"Field{fieldType}"]);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n");
        }
        builder.CloseElement();

        // Each field renders as a SurveyFieldRow. If the field has sub-items, those render right
        // after it as sibling SurveyFieldSubItem components that carry the parent's index in
        // FieldIndex.
        for (int fieldIndex = 0; fieldIndex < ViewModel.Fields.Count; fieldIndex++)
        {
            int index = fieldIndex;
            SurveyFormField field = ViewModel.Fields[index];

            builder.OpenComponent<SurveyFieldRow>(14);
            builder.AddComponentParameter(15, "Field", field);
            builder.AddComponentParameter(16, "Index", index);
            // The callbacks capture the field object itself rather than its index, so they still
            // act on the right field after a reorder.
            builder.AddComponentParameter(17, "OnToggleRequired", EventCallback.Factory.Create(this, () => { ViewModel.ToggleRequired(field); }));
            builder.AddComponentParameter(18, "OnDelete", EventCallback.Factory.Create(this, () => RequestDeleteAsync(field)));
            builder.AddComponentParameter(19, "OnLabelSaved", EventCallback.Factory.Create<string>(this, value => { ViewModel.OnFieldLabelChanged(field, value); }));
            builder.CloseComponent();

            if (field.HasSubItems)
            {
                for (int subIndex = 0; subIndex < field.SubItems.Count; subIndex++)
                {
                    int itemIndex = subIndex;
                    SurveySubItem subItem = field.SubItems[itemIndex];

                    builder.OpenComponent<SurveyFieldSubItem>(20);
                    builder.AddComponentParameter(21, "SubItem", subItem);
                    builder.AddComponentParameter(22, "Index", itemIndex);
                    builder.AddComponentParameter(23, "FieldIndex", index);
                    builder.AddComponentParameter(24, "OnAdd", EventCallback.Factory.Create(this, () => { ViewModel.AddSubItem(field); }));
                    builder.AddComponentParameter(25, "OnDelete", EventCallback.Factory.Create(this, () => RequestDeleteSubItemAsync(field, subItem)));
                    builder.AddComponentParameter(26, "OnValueSaved", EventCallback.Factory.Create<string>(this, value => { ViewModel.OnSubItemValueChanged(subItem, value); }));
                    builder.CloseComponent();
                }
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The new field's initial label is the same localized text shown on its type button.
    /// </summary>
    private void AddField(SurveyFieldType type)
    {
        string label = L10n[$"Field{type}"];
        ViewModel.AddField(type, label);
    }

    /// <summary>
    /// The field is removed only if the user picks Delete in the warning dialog. Cancel has no
    /// action. The re-render runs after the dialog call returns, whichever button was chosen.
    /// </summary>
    private async Task RequestDeleteAsync(SurveyFormField field)
    {
        string fieldTypeLabel = L10n[$"Field{field.FieldType}"];
        string title = L10n.F("DeleteFieldTitleFormat", fieldTypeLabel);
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n["DeleteFieldDesc"],
            title,
            L10n["Delete"],
            () => { ViewModel.RemoveField(field); return Task.CompletedTask; },
            L10n["Cancel"],
            null);
        await InvokeAsync(StateHasChanged);
    }

    private async Task RequestDeleteSubItemAsync(SurveyFormField parent, SurveySubItem subItem)
    {
        // The option's current value is placed into the dialog title, so the user sees which
        // option is being deleted.
        string title = L10n.F("DeleteOptionTitleFormat", subItem.Value);
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            L10n["DeleteFieldDesc"],
            title,
            L10n["Delete"],
            () => { ViewModel.RemoveSubItem(parent, subItem); return Task.CompletedTask; },
            L10n["Cancel"],
            null);
        await InvokeAsync(StateHasChanged);
    }

    protected override void OnInitialized()
    {
        // Settings are loaded before the handlers are subscribed. Any PropertyChanged events
        // raised during loading do not reach this component.
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The drag manager is started only after the first render, once the markup it works
            // with exists in the page.
            await InitDragManager();
        }
    }

    private async Task InitDragManager()
    {
        if (_jsInitialized) return;
        _jsInitialized = true;
        _dotNetRef = DotNetObjectReference.Create(this);
        // JavaScript receives this component's reference and the name of the [JSInvokable] method
        // it should call back after a drop.
        await JS.InvokeVoidAsync("DragManager.init", _dotNetRef, "OnDragReordered");
    }

    [JSInvokable]
    public void OnDragReordered(string group, int fromIndex, int toIndex)
    {
        if (group == "fields")
        {
            ViewModel.ReorderField(fromIndex, toIndex);
        }
        else if (group.StartsWith("fields-"))
        {
            if (int.TryParse(group.Replace("fields-", ""), out int outerIndex))
            {
                ViewModel.ReorderSubItem(outerIndex, fromIndex, toIndex);
            }
        }

        // The re-render goes through InvokeAsync so that it runs on the component's dispatcher. It
        // is not awaited.
        InvokeAsync(StateHasChanged);
    }

    private void OnSurveyToggled(bool value) => ViewModel.SurveyEnabled = value;
    /// <summary>
    /// A null event value clears the title to an empty string. The subtitle handler below does the
    /// same.
    /// </summary>
    private void OnTitleChanged(ChangeEventArgs e) => ViewModel.SurveyTitle = e.Value?.ToString() ?? string.Empty;
    private void OnSubtitleChanged(ChangeEventArgs e) => ViewModel.SurveySubtitle = e.Value?.ToString() ?? string.Empty;
    private void OnShowWhenChanged(ChangeEventArgs e)
    {
        // Both "AtSharingScreen" and "AfterCapture" are stored as "AtSharingScreen". Any other
        // value, including null, becomes "AtStartScreen".
        string value = e.Value?.ToString() ?? "AtStartScreen";
        ViewModel.ShowSurveyWhen = (value == "AtSharingScreen" || value == "AfterCapture")
            ? "AtSharingScreen"
            : "AtStartScreen";
    }

    /// <summary>
    /// Every view-model property change re-renders the whole tab, whatever property changed.
    /// </summary>
    private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Re-rendering after a culture change re-reads every L10n lookup, so labels switch language
    /// without reloading the settings.
    /// </summary>
    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Detaches both event handlers, then asks the drag manager to tear down, then releases the
    /// .NET reference it was given. Last, it disposes the injected view model.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // The call is not awaited, so only exceptions raised while starting it are caught here.
        try { JS.InvokeVoidAsync("DragManager.destroy"); } catch { }
        _dotNetRef?.Dispose();
        ViewModel.Dispose();
    }
}
