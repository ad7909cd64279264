/*
 * Renders the white-labeling settings page: two style components, an optional add-on notice, then
 * either a plan-locked banner or a tab strip with the selected tab's component. The view model
 * supplies the permission flag, add-on status, end date and stored tab, and the page options
 * decide whether a microsite tab exists. A tab click pauses autoplay videos through JS interop,
 * then writes the tab to the view model. View-model PropertyChanged and localization
 * CultureChanged events re-render the page. OnInitialized sets the layout titles and subscribes to
 * both events; Dispose unsubscribes and disposes the view model.
 */
using System;
using System.ComponentModel;
using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main.WhiteLabeling;

[Route("/whitelabeling")]
public class WhiteLabeling : ComponentBase, IDisposable
{
    [Inject] private WhiteLabelingPageOptions PageOptions { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private WhiteLabelingViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();
        builder.OpenComponent<WhiteLabelingStyles>(1);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "display: flex; flex-direction: column; flex: 1;");

        // Only three combinations produce a notice. Not allowed with Ended shows the ended card,
        // and not allowed with Unverified shows the unverified card. Allowed with Active shows the
        // active-until card, but only when an end date exists. Any other pairing, such as allowed
        // with Ended, renders no notice.
        if (!ViewModel.IsAllowed && ViewModel.AddOnStatus == FeatureAddOnStatus.Ended)
        {
            AddAddOnNotice(builder, 4, "FeatureAddOnEndedTitle", "FeatureAddOnEndedBody");
        }
        else if (!ViewModel.IsAllowed && ViewModel.AddOnStatus == FeatureAddOnStatus.Unverified)
        {
            AddAddOnNotice(builder, 5, "FeatureAddOnUnverifiedTitle", "FeatureAddOnUnverifiedBody");
        }
        else if (ViewModel.IsAllowed && ViewModel.AddOnStatus == FeatureAddOnStatus.Active)
        {
            if (ViewModel.AddOnEndsAtLocal is { } addOnEndDate)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "settings-card");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "settings-card-body");
                // The "d" format gives the short date pattern of the current culture. That text
                // fills the first placeholder of the localized template.
                builder.AddContent(10, string.Format(L10n["FeatureAddOnActiveUntil"], addOnEndDate.ToString("d")));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        if (!ViewModel.IsAllowed)
        {
            builder.OpenComponent<PlanLockedBanner>(11);
            builder.AddComponentParameter(12, "PlanHintFeature", "whitelabeling");
            builder.AddComponentParameter(13, "OnUpgrade", EventCallback.Factory.Create(this, new Action(ViewModel.OpenPaywall)));
            builder.CloseComponent();
        }
        else
        {
            var activeTab = ViewModel.ActiveTab;
            // A stored "microsite" tab is mapped to "domain" only for this render while the
            // microsite tab is hidden; ViewModel.ActiveTab keeps its value. An unrecognised tab
            // value highlights no button and renders no tab body.
            if (activeTab == "microsite" && !PageOptions.ShowMicrositeTab)
            {
                activeTab = "domain";
            }

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "settings-card sticky-tabs");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "settings-card-body");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "settings-tabs");
            AddTabButton(builder, 20, "domain", "DomainTab", activeTab);
            builder.AddMarkupContent(21, " ");
            AddTabButton(builder, 22, "app", "AppTab", activeTab);
            if (PageOptions.ShowMicrositeTab)
            {
                AddTabButton(builder, 23, "microsite", "MicrositeTab", activeTab);
            }
            builder.CloseElement();

            if (activeTab == "domain")
            {
                builder.OpenComponent<WhiteLabelingDomainTab>(24);
                builder.CloseComponent();
            }
            else if (activeTab == "app")
            {
                builder.OpenComponent<WhiteLabelingAppTab>(25);
                builder.CloseComponent();
            }
            else if (activeTab == "microsite")
            {
                builder.OpenComponent<WhiteLabelingMicrositeTab>(26);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The region gives the helper its own sequence numbering from 0. The caller passes 4 or 5, so
    /// the ended and unverified notices stay distinct during diffing.
    /// </summary>
    private void AddAddOnNotice(RenderTreeBuilder builder, int sequence, string titleKey, string bodyKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-card-body");
        builder.OpenElement(4, "strong");
        builder.AddContent(5, L10n[titleKey]);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddContent(7, L10n[bodyKey]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddTabButton(RenderTreeBuilder builder, int sequence, string tab, string labelKey, string? activeTab)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        // When the tab is not active, the class keeps a trailing space, e.g. "settings-tab ".
        builder.AddAttribute(1, "class", "settings-tab " + (activeTab == tab ? "active" : ""));
        // The lambda captures this call's tab string. Because the callback is bound to this
        // component, Blazor re-renders it after the handler returns.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetWhiteLabelTab(tab)));
        builder.AddContent(3, L10n[labelKey]);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        Layout.PageTitle    = "WhiteLabeling";
        Layout.PageSubtitle = "WhiteLabelingDescription";
        Layout.ActivePage   = "whitelabeling";
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged       += OnCultureChanged;
    }

    /// <summary>
    /// The handler is async void because it is an event handler. InvokeAsync moves StateHasChanged
    /// onto the renderer's dispatcher in case the event is raised off that thread.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() =>
        await InvokeAsync(StateHasChanged);

    private void SetWhiteLabelTab(string tab)
    {
        // Clicking the tab that is already active does nothing, so no JS call is made.
        if (ViewModel.ActiveTab == tab)
        {
            return;
        }

        try
        {
            // The returned task is discarded, so the call is not awaited. The empty catch covers
            // only exceptions thrown synchronously while starting the call.
            _ = JS.InvokeVoidAsync("pauseAllAutoplayVideos");
        }
        catch
        {
        }

        // The tab is set after the pause request has been issued.
        ViewModel.ActiveTab = tab;
    }

    /// <summary>
    /// Leaving the page also requests that autoplay videos pause. Unsubscribing stops the events
    /// from re-rendering this disposed component. The page disposes the injected view model itself.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _ = JS.InvokeVoidAsync("pauseAllAutoplayVideos");
        }
        catch
        {
        }

        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged       -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
