/*
 * Shows a tab strip built from every injected ScreenSettingsTabInfo, sorted by Order, and renders
 * the selected tab's component below it in the same card. The selected tab lives in the view
 * model's ActiveTab, and each button changes it through SetTab. A PropertyChanged event from the
 * view model or a CultureChanged event from the localizer re-renders the page. OnInitialized fills
 * the tab list and picks a default tab before the first render, and Dispose removes both handlers
 * and disposes the view model.
 */
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Design.Screen;

/// <summary>
/// Host page for the "Screen" settings group. Owns the shared ViewModel,
/// renders a sticky tab strip and, below it, the component of the tab
/// selected by <see cref="ScreenSettingsViewModel.ActiveTab"/> through a
/// <c>&lt;DynamicComponent&gt;</c>. The tab strip stays visible across all
/// tabs — no cross-page navigation needed.
/// </summary>
[Route("/screenDesign")]
public class ScreenSettings : ComponentBase, IDisposable
{
    [Inject] private IEnumerable<ScreenSettingsTabInfo> Tabs { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private ScreenSettingsViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;

    /// <summary>
    /// Starts as an empty array rather than null, and OnInitialized replaces it with the sorted
    /// list.
    /// </summary>
    private IReadOnlyList<ScreenSettingsTabInfo> _tabs = Array.Empty<ScreenSettingsTabInfo>();

    /// <summary>
    /// Searched again on every read, and null when the list is empty or ActiveTab matches no Id. If
    /// two tabs share an Id, the one earlier in Order wins.
    /// </summary>
    private ScreenSettingsTabInfo? _activeTab =>
        _tabs.FirstOrDefault(t => t.Id == ViewModel.ActiveTab);

    protected override void OnInitialized()
    {
        // OrderBy is stable, so tabs with equal Order keep their injection order.
        _tabs = Tabs.OrderBy(t => t.Order).ToList();
        // Keeps an ActiveTab that still matches a tab and only falls back when it doesn't. For
        // example, with tabs of Order 2 and 1 and no match, the Order 1 tab becomes active.
        if (_tabs.Count > 0 && _activeTab == null)
            ViewModel.SetTab(_tabs[0].Id);

        Layout.PageTitle = "ScreenDesign";
        Layout.PageSubtitle = "ScreenDesignDescription";
        Layout.ActivePage = "screendesign";
        // Both subscriptions are removed in Dispose.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; flex: 1;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-card sticky-tabs");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-card-body");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-tabs");
        builder.AddAttribute(9, "data-tour", "page-anchor");
        foreach (var tab in _tabs)
        {
            // Each button's click lambda captures its own tabId, so it selects the tab it was
            // rendered for.
            var tabId = tab.Id;
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "settings-tab " + (ViewModel.ActiveTab == tabId ? "active" : ""));
            builder.AddAttribute(12, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SetTab(tabId)));
            builder.AddContent(13, L10n.Tab(tab.LabelKey, tab.Resource));
            builder.CloseElement();
        }
        builder.CloseElement();

        var active = _activeTab;
        // When no tab matches or the matched tab has no ComponentType, only the tab strip renders.
        if (active?.ComponentType != null)
        {
            builder.OpenComponent<DynamicComponent>(14);
            builder.AddComponentParameter(15, "Type", active.ComponentType);
            builder.AddComponentParameter(16, "Parameters", active.DynamicParameters);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, because the event may be
    /// raised outside it.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
