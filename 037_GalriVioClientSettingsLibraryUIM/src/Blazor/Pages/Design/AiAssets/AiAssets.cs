/*
 * Shows the AI assets page. When ViewModel.IsAllowed is false it renders a PlanLockedBanner whose
 * upgrade action opens the paywall. Otherwise it renders a strip of buttons for the registered
 * AiAssetsTabInfo entries, sorted by Order, and the active tab's component through
 * DynamicComponent. The active tab id lives in AiAssetsViewModel and is set by a tab click or by
 * the "tab" query parameter. When initialized, the page sets the layout's title, subtitle and
 * active page keys and subscribes to changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.AiAssets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Design.AiAssets;

/// <summary>
/// AI assets settings page. Without the <c>aifeatures</c> license it shows the upgrade banner;
/// otherwise a tab strip of the tabs the AI libraries registered (by Order) and the active tab.
/// </summary>
[Route("/aiassets")]
public class AiAssets : ComponentBase, IDisposable
{
    /// <summary>
    /// Every AiAssetsTabInfo in the container; OnInitialized sorts them once into _tabs.
    /// </summary>
    [Inject] private IEnumerable<AiAssetsTabInfo> RegisteredTabs { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private AiAssetsViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;

    [Parameter, SupplyParameterFromQuery(Name = "tab")]
    public string? Tab { get; set; }

    /// <summary>
    /// The sorted list is read once in OnInitialized and kept for the page's lifetime.
    /// </summary>
    private IReadOnlyList<AiAssetsTabInfo> _tabs = [];

    /// <summary>
    /// A stored tab id that no registered tab has falls back to the first ordered tab. Null only
    /// when no tab is registered.
    /// </summary>
    private AiAssetsTabInfo? _active =>
        _tabs.FirstOrDefault(t => t.Id == ViewModel.ActiveTab) ?? _tabs.FirstOrDefault();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();
        builder.OpenComponent<AiAssetsStyles>(1);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "display: flex; flex-direction: column; flex: 1;");

        if (!ViewModel.IsAllowed)
        {
            builder.OpenComponent<PlanLockedBanner>(4);
            builder.AddComponentParameter(5, "PlanHintFeature", "aifeatures");
            // The banner's upgrade action calls ViewModel.OpenPaywall; no tabs are rendered in
            // this state.
            builder.AddComponentParameter(6, "OnUpgrade", EventCallback.Factory.Create(this, new Action(ViewModel.OpenPaywall)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "settings-card");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "settings-card-body");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "settings-tabs");
            foreach (var tab in _tabs)
            {
                var tabId = tab.Id;
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "settings-tab " + (_active?.Id == tabId ? "active" : ""));
                // A click stores the id in the view model, and the event callback then renders
                // this page again.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.ActiveTab = tabId));
                builder.AddContent(16, L10n[tab.LabelKey]);
                builder.CloseElement();
            }
            builder.CloseElement();

            // When no tab is registered, or the active tab has no ComponentType, only the strip is
            // shown.
            if (_active?.ComponentType is not null)
            {
                // Switching tabs passes a new Type, so DynamicComponent replaces the previous
                // tab's component instead of reusing it.
                builder.OpenComponent<DynamicComponent>(17);
                builder.AddComponentParameter(18, "Type", _active.ComponentType);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _tabs = RegisteredTabs.OrderBy(t => t.Order).ToList();
        // The layout localizes these keys; ActivePage must equal this page's sidebar id for its
        // item to be highlighted.
        Layout.PageTitle = "AIAssets";
        Layout.PageSubtitle = "AIAssetsDescription";
        Layout.ActivePage = "aiassets";
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void OnParametersSet()
    {
        // A "tab" query opens that tab; without one the view model's stored tab stays.
        if (!string.IsNullOrEmpty(Tab) && ViewModel.ActiveTab != Tab)
        {
            ViewModel.ActiveTab = Tab;
        }
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // The view model is disposed here as well, after its handler has been removed.
        ViewModel.Dispose();
    }
}
