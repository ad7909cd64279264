/*
 * Renders the animations tab of the screen settings as two labelled sections: four file-picker
 * cards, each bound to one setting key and accepting video or image files, and a switch card bound
 * to GalleryNewSessionFullScreenEnabled with a default of false. Labels and picker texts are read
 * from L10n on each render. For that reason the component subscribes to culture changes and to the
 * view model's property changes in OnInitialized and re-renders through InvokeAsync. Dispose
 * removes both handlers and then disposes the view model.
 */
using System;
using System.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages.ScreenSettings;

public class ScreenSettingsAnimationsTab : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private ScreenSettingsAnimationsViewModel ViewModel { get; set; } = default!;

    /// <summary>
    /// Each position keeps a fixed sequence literal so Blazor's diff can match elements between
    /// renders. Each helper call takes its own outer number (2, 7–10, 13) and opens a region, so
    /// the helpers can restart their inner numbering at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        RenderSectionLabel(builder, 2, "VideoAnimations", "VideoAnimationsDesc");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-cards");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "anim-steps-wrapper");
        // The first string is the stored setting key and the next two are L10n keys. For the first
        // two pickers the setting key differs from the title key; for the last two they are the
        // same string.
        RenderAnimationPicker(builder, 7, "WelcomeScreenAttentionGrabberVideo", "AttentionGrabber", "AttentionGrabberDesc");
        RenderAnimationPicker(builder, 8, "SayCheeseVideo", "SayCheese", "SayCheeseDesc");
        RenderAnimationPicker(builder, 9, "BeforeCapture", "BeforeCapture", "BeforeCaptureDesc");
        RenderAnimationPicker(builder, 10, "AfterCapture", "AfterCapture", "AfterCaptureDesc");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "settings-section");
        RenderSectionLabel(builder, 13, "SharingScreenNewPhotoPop", "SharingScreenNewPhotoPopDesc");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "settings-cards");
        builder.OpenComponent<SwitchSettingComponent>(16);
        builder.AddComponentParameter(17, "Key", "GalleryNewSessionFullScreenEnabled");
        builder.AddComponentParameter(18, "DefaultValue", false);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a settings-label block with a localized title and description. Both strings are
    /// resolved on every render, so a culture change appears at the next StateHasChanged.
    /// </summary>
    private void RenderSectionLabel(RenderTreeBuilder builder, int sequence, string titleKey, string descriptionKey)
    {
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

    /// <summary>
    /// Wraps one FilePickerSettingComponent in a region at the caller's sequence. Every picker gets
    /// the same file-type filter, toggle and restore button; only the key and the texts vary.
    /// </summary>
    private void RenderAnimationPicker(RenderTreeBuilder builder, int sequence, string settingKey, string titleKey, string descriptionKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FilePickerSettingComponent>(0);
        builder.AddComponentParameter(1, "SettingKey", settingKey);
        builder.AddComponentParameter(2, "Title", L10n[titleKey]);
        builder.AddComponentParameter(3, "Description", L10n[descriptionKey]);
        builder.AddComponentParameter(4, "AllowedFileTypes", "Video,Image");
        builder.AddComponentParameter(5, "ShowToggle", true);
        builder.AddComponentParameter(6, "ShowRestoreButton", true);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Both handlers can be raised outside the renderer's context, so StateHasChanged is marshalled
    /// through InvokeAsync.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);
    private async void OnCultureChanged() =>
        await InvokeAsync(StateHasChanged);


    /// <summary>
    /// The handlers are detached before the view model is disposed, so neither event source keeps
    /// calling into this component after it is gone.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
