/*
 * Renders the app-branding tab: a white-label switch, a promo-hiding switch when the dashboard
 * options report promo sections, an app-name text box, and image pickers for the app logo and
 * square logo. OnInitialized loads the view model's settings before the first render reads them,
 * then subscribes to view-model and culture changes so the tab re-renders. Switches and the text
 * box write view-model properties directly, while the pickers forward their entries to async
 * view-model handlers. Dispose unsubscribes but leaves the view model undisposed.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main.WhiteLabeling;

public class WhiteLabelingAppTab : ComponentBase, IDisposable
{
    [Inject] private WhiteLabelingPageOptions WhiteLabelOptions { get; set; } = default!;
    [Inject] private DashboardPageOptions DashboardOptions { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private WhiteLabelingAppViewModel ViewModel { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        AddSectionLabel(builder, 2, "EnableWhiteLabel", "EnableWhiteLabelDesc");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-cards");
        builder.OpenComponent<SwitchSettingComponent>(5);
        // Every render passes the view model's current value. Changes come back only through
        // ValueChanged.
        builder.AddComponentParameter(6, "DefaultValue", ViewModel.WhiteLabelEnabled);
        builder.AddComponentParameter(7, "TextOnKey", "On");
        builder.AddComponentParameter(8, "TextOffKey", "Off");
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnEnableWhiteLabelToggled));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        if (DashboardOptions.HasPromoSections)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "settings-section");
            AddSectionLabel(builder, 12, "HidePromoSections", "HidePromoSectionsDesc");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "settings-cards");
            builder.OpenComponent<SwitchSettingComponent>(15);
            builder.AddComponentParameter(16, "DefaultValue", ViewModel.HidePromoSections);
            builder.AddComponentParameter(17, "TextOnKey", "On");
            builder.AddComponentParameter(18, "TextOffKey", "Off");
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnHidePromoSectionsToggled));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "settings-section");
        AddSectionLabel(builder, 22, "AppName", null);
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "settings-cards");
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "type", "text");
        builder.AddAttribute(27, "class", "form-input");
        builder.AddAttribute(28, "placeholder", WhiteLabelOptions.AppNamePlaceholder);
        builder.AddAttribute(29, "style", "max-width: 320px;");
        builder.AddAttribute(30, "value", BindConverter.FormatValue(ViewModel.AppName));
        // The binder fires on every keystroke ("oninput") and writes the text into AppName. The
        // third argument is the current value the binder is built against.
        builder.AddAttribute(31, "oninput", EventCallback.Factory.CreateBinder(this, value => ViewModel.AppName = value, ViewModel.AppName));
        // Marks "value" as the attribute this event updates, so the renderer keeps the input's DOM
        // value consistent with the bound value during diffing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Each picker section is wrapped in its own region. Sequence numbers 40 and 41 only have
        // to stay distinct from the others at this level.
        AddFilePickerSection(builder, 40, "AppLogo", "UploadCustomAppLogo",
            ViewModel.AppLogoLocalId, ViewModel.AppLogoToggled, OnAppLogoEntryChanged);

        AddFilePickerSection(builder, 41, "AppSquareLogo", "UploadCustomAppSquareLogo",
            ViewModel.AppSquareLogoLocalId, ViewModel.AppSquareLogoToggled, OnAppSquareLogoEntryChanged);
    }

    /// <summary>
    /// A null descriptionKey omits the description element entirely, as for the "AppName" section.
    /// </summary>
    private void AddSectionLabel(RenderTreeBuilder builder, int sequence, string titleKey, string? descriptionKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-title");
        builder.AddContent(4, L10n[titleKey]);
        builder.CloseElement();
        if (descriptionKey is not null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "settings-label-desc");
            builder.AddContent(7, L10n[descriptionKey]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddFilePickerSection(RenderTreeBuilder builder, int sequence, string settingKey, string descriptionKey,
        int initialLocalId, bool initialToggled, Func<FileSettingEntry, Task> onValueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        // The label's description key is derived from the setting key, e.g. "AppLogo" becomes
        // "AppLogoDesc". The descriptionKey parameter is used only for the picker's own
        // Description.
        AddSectionLabel(builder, 2, settingKey, settingKey + "Desc");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-cards");
        builder.OpenComponent<FilePickerSettingComponent>(5);
        builder.AddComponentParameter(6, "SettingKey", settingKey);
        builder.AddComponentParameter(7, "Title", L10n["ChangeDefaultLogo"]);
        builder.AddComponentParameter(8, "Description", L10n[descriptionKey]);
        builder.AddComponentParameter(9, "AllowedFileTypes", "Image");
        builder.AddComponentParameter(10, "UseSettingsStore", false);
        // The initial id and toggle state are read from the view model at each render of this tab.
        builder.AddComponentParameter(11, "InitialLocalId", initialLocalId);
        builder.AddComponentParameter(12, "InitialToggled", initialToggled);
        builder.AddComponentParameter(13, "ShowToggle", true);
        builder.AddComponentParameter(14, "ShowRestoreButton", true);
        builder.AddComponentParameter(15, "OnValueChanged", EventCallback.Factory.Create<FileSettingEntry>(this, onValueChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        // Settings load before subscribing, so property changes raised during loading trigger no
        // extra render. The first render happens after OnInitialized anyway.
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged       += OnCultureChanged;
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() =>
        await InvokeAsync(StateHasChanged);


    /// <summary>
    /// Awaiting the view model means the EventCallback re-render happens only after the logo change
    /// has been handled.
    /// </summary>
    private async Task OnAppLogoEntryChanged(FileSettingEntry entry) =>
        await ViewModel.OnAppLogoChangedAsync(entry);

    private async Task OnAppSquareLogoEntryChanged(FileSettingEntry entry) =>
        await ViewModel.OnAppSquareLogoChangedAsync(entry);

    /// <summary>
    /// This sets the property synchronously; the bound EventCallback re-renders the tab afterwards.
    /// </summary>
    private void OnEnableWhiteLabelToggled(bool isOn) =>
        ViewModel.WhiteLabelEnabled = isOn;

    private void OnHidePromoSectionsToggled(bool isOn) =>
        ViewModel.HidePromoSections = isOn;

    /// <summary>
    /// Only the event subscriptions are removed; the view model is not disposed here, unlike on the
    /// page.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged       -= OnCultureChanged;
    }
}
