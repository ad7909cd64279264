/*
 * Renders the white-label microsite tab by building its markup in code over an injected view model
 * that holds all of the tab's values. Settings are loaded once on initialization, before the
 * component listens for view-model and culture changes. Every later change notification re-renders
 * the tab through the renderer's dispatcher. The controls keep no state of their own: the switch,
 * text inputs, file pickers, colour pickers and reset button each pass their new value or action
 * straight to a view-model setter or method. The colour section shows one row per entry in the
 * view model's colour rows, and at most one picker is open at a time, chosen by the view model's
 * single open-popover index.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main.WhiteLabeling;

/// <summary>
/// The "microsite" tab: the microsite switch and link, its texts, logo, background and colours,
/// and a reset to the defaults. Every change goes through the view model, which stores it in the
/// white label.
/// </summary>
public class WhiteLabelingMicrositeTab : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private WhiteLabelingMicrositeViewModel ViewModel { get; set; } = default!;

    protected override void OnInitialized()
    {
        // LoadSettings runs before the handlers are attached, so notifications it raises do not
        // call back into the component. The first render follows initialization and shows the
        // loaded values anyway.
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Switch and preview link.
        builder.OpenElement(0, "div");
        // Sections are numbered in separate blocks starting at 0, 20, 30 and 40. This keeps each
        // block's sequence numbers fixed whichever branch renders inside another block.
        builder.AddAttribute(1, "class", "settings-section");
        AddSectionLabel(builder, 2, "PreviewMicroSite", "PreviewMicroSiteDesc");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-cards");
        builder.OpenComponent<SwitchSettingComponent>(5);
        // The switch only receives its starting value here. Flips come back through ValueChanged,
        // which writes MicrositeEnabled.
        builder.AddComponentParameter(6, "DefaultValue", ViewModel.MicrositeEnabled);
        builder.AddComponentParameter(7, "TextOnKey", "On");
        builder.AddComponentParameter(8, "TextOffKey", "Off");
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => ViewModel.MicrositeEnabled = v));
        builder.CloseComponent();
        // With a microsite URL, the URL itself is the button text. Without one, a helper text is
        // shown instead.
        if (ViewModel.HasMicrositeUrl)
        {
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn btn-outline btn-md");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // The preview is logged first. The returned OpenMicrositeAsync task is then
                // awaited by the event callback before the re-render.
                ViewModel.LogMicrositePreviewOpened();
                return ViewModel.OpenMicrositeAsync();
            }));
            builder.AddContent(14, ViewModel.MicrositeUrl);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "helper-text");
            builder.AddContent(17, L10n["PreviewMicroSiteNoEvent"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Texts.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "settings-section");
        AddSectionLabel(builder, 22, "MicroSiteTexts", "MicroSiteTextsDesc");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "settings-cards");
        AddTextInput(builder, 25, ViewModel.TitlePlaceholder, ViewModel.TitleText, v => ViewModel.TitleText = v);
        AddTextInput(builder, 26, "© 2025", ViewModel.CopyrightText, v => ViewModel.CopyrightText = v);
        AddTextInput(builder, 27, "", ViewModel.CompanyInfo, v => ViewModel.CompanyInfo = v);
        builder.CloseElement();
        builder.CloseElement();

        // Logo and background.
        AddFilePickerSection(builder, 30, "MicroSiteLogo", "UploadLogoMicrosite", "UploadLogoMicrositeDesc", "Image",
            ViewModel.MicroSiteLogoLocalId, ViewModel.MicroSiteLogoToggled, FileType.Image, ViewModel.OnMicroSiteLogoChangedAsync);
        // The background picker accepts images or videos, so its starting file type comes from the
        // view model; the logo picker above always starts as an image. Each picker reports its
        // changes to its own async view-model handler.
        AddFilePickerSection(builder, 31, "BackgroundMedia", "BackgroundMedia", "UploadBackgroundDesc", "Image,Video",
            ViewModel.BackgroundLocalId, ViewModel.BackgroundToggled, ViewModel.BackgroundInitialFileType, ViewModel.OnMicroSiteBackgroundChangedAsync);

        // Colours.
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "settings-section");
        AddSectionLabel(builder, 42, "UIColors", "UIColorsDescMicrosite");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "settings-cards");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "color-row-list");
        // Every row opens a region with the same sequence number, which gives each row a fresh
        // numbering space for AddColorRow's fixed numbers. Rows are matched by position on
        // re-render.
        for (int i = 0; i < ViewModel.ColorRows.Length; i++)
        {
            builder.OpenRegion(47);
            AddColorRow(builder, i);
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "type", "button");
        builder.AddAttribute(50, "class", "btn btn-outline btn-md");
        // Reset is a single view-model call; the tab redraws from the values the view model then
        // holds.
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ResetAll));
        builder.AddContent(52, L10n["ResetToDefaults"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Only the row whose index equals OpenPopoverIndex renders a picker, so one index value allows
    /// at most one open picker. Clicking any swatch calls TogglePopover with that row's index.
    /// </summary>
    private void AddColorRow(RenderTreeBuilder builder, int index)
    {
        // The index is copied so each row's callbacks address their own row.
        ColorRowModel row = ViewModel.ColorRows[index];
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "color-row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "color-row-label");
        builder.AddContent(4, L10n[row.LabelKey]);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "color-row-controls");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "color-value-label");
        // The value label and the swatch both read row.Entry through ColorSettingExtensions, and
        // the same colour string literal is passed to each.
        builder.AddContent(9, ColorSettingExtensions.ToValueLabel(row.Entry, "#7F56D9"));
        builder.CloseElement();
        builder.OpenElement(10, "div");
        // With row 2 open, that row's class reads "color-result-swatch open". Every other row's
        // class ends in a trailing space instead.
        builder.AddAttribute(11, "class", "color-result-swatch " + (ViewModel.OpenPopoverIndex == index ? "open" : ""));
        builder.AddAttribute(12, "style", "background: " + ColorSettingExtensions.ToCssBackground(row.Entry, null, "#7F56D9") + ";");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.TogglePopover(index)));
        builder.CloseElement();
        builder.CloseElement();
        if (ViewModel.OpenPopoverIndex == index)
        {
            builder.OpenComponent<ColorSettingPicker>(14);
            builder.AddComponentParameter(15, "Entry", row.Entry);
            // The callback ignores the entry it receives and saves the row by index through the
            // view model. It then refreshes the colour preview and logs the change, in that order.
            builder.AddComponentParameter(16, "EntryChanged", EventCallback.Factory.Create<ColorSettingEntry>(this, _ =>
            {
                ViewModel.SaveColorRow(index);
                ViewModel.NotifyColorPreview();
                ViewModel.LogColorChanged(index);
            }));
            // Dismissing the picker closes it through the view model; the next render then drops
            // both the picker and the open class.
            builder.AddComponentParameter(17, "OnDismiss", EventCallback.Factory.Create(this, ViewModel.ClosePopover));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void AddTextInput(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<string> setter)
    {
        // The binding is one-way: value is written as an attribute, and each input event calls
        // setter with the new text, turning a null value into an empty string. The callback is
        // bound to this component, so every keystroke also triggers a re-render.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "text");
        builder.AddAttribute(2, "class", "form-input input-wide");
        builder.AddAttribute(3, "placeholder", placeholder);
        builder.AddAttribute(4, "value", value);
        builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setter(e.Value?.ToString() ?? "")));
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddSectionLabel(RenderTreeBuilder builder, int sequence, string titleKey, string descriptionKey)
    {
        // Both arguments are localization keys. They are looked up on every render, so a culture
        // change updates the label text.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-title");
        builder.AddContent(4, L10n[titleKey]);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-label-desc");
        builder.AddContent(7, L10n[descriptionKey]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddFilePickerSection(RenderTreeBuilder builder, int sequence, string settingKey, string titleKey, string descriptionKey,
        string allowedFileTypes, int initialLocalId, bool initialToggled, FileType initialFileType, Func<FileSettingEntry?, Task> onValueChanged)
    {
        // The picker is passed UseSettingsStore false, with its toggle and restore button shown.
        // The starting file id, toggle state and file type are passed only as initial values, and
        // every change is forwarded to onValueChanged. The title key is localized twice: once for
        // the section label and once for the picker's Title.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        AddSectionLabel(builder, 2, titleKey, descriptionKey);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-cards");
        builder.OpenComponent<FilePickerSettingComponent>(5);
        builder.AddComponentParameter(6, "SettingKey", settingKey);
        builder.AddComponentParameter(7, "Title", L10n[titleKey]);
        builder.AddComponentParameter(8, "Description", L10n[descriptionKey]);
        builder.AddComponentParameter(9, "AllowedFileTypes", allowedFileTypes);
        builder.AddComponentParameter(10, "UseSettingsStore", false);
        builder.AddComponentParameter(11, "InitialLocalId", initialLocalId);
        builder.AddComponentParameter(12, "InitialToggled", initialToggled);
        builder.AddComponentParameter(13, "InitialFileType", initialFileType);
        builder.AddComponentParameter(14, "ShowToggle", true);
        builder.AddComponentParameter(15, "ShowRestoreButton", true);
        // The lambda adapts the Func into the typed event callback the picker takes, and the
        // callback's task is awaited before the re-render.
        builder.AddComponentParameter(16, "OnValueChanged", EventCallback.Factory.Create<FileSettingEntry>(this, e => onValueChanged(e)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's dispatcher, whichever thread raised the
    /// change.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Both handlers are unhooked before the view model is disposed, so nothing it raises while
        // being disposed reaches this component.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
