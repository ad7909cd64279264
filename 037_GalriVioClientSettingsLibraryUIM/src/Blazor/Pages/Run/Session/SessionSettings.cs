/*
 * Renders the session settings page as a row of tab buttons above the body of the selected tab. On
 * initialization it sorts the injected tab registrations by Order and writes the page title,
 * subtitle and active-page key into the shared layout view model. It also subscribes to view model
 * and culture changes, so either one triggers a re-render. Clicking a tab only calls
 * ViewModel.SetTab. On the next render, both the highlighted button and the DynamicComponent body
 * are worked out again from ViewModel.ActiveTab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Run.Session;

[Route("/session")]
public class SessionSettings : ComponentBase, IDisposable
{
    [Inject] private IEnumerable<SessionSettingsTabInfo> RegisteredTabs { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private SessionSettingsViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;

    /// <summary>
    /// Stays empty when no tabs are registered; _active is then null, and only the empty tab strip
    /// renders.
    /// </summary>
    private IReadOnlyList<SessionSettingsTabInfo> _tabs = [];

    /// <summary>
    /// Finds the tab whose id matches ViewModel.ActiveTab and falls back to the first sorted tab
    /// when none matches. For example, tabs sorted A, B with ActiveTab "X" give A. The result is
    /// null only when there are no tabs.
    /// </summary>
    private SessionSettingsTabInfo? _active =>
        _tabs.FirstOrDefault(t => t.Id == ViewModel.ActiveTab) ?? _tabs.FirstOrDefault();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n\r\n");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "display: flex; flex-direction: column; flex: 1;");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-card");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "settings-card-body");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "settings-tabs");
        builder.AddAttribute(10, "data-tour", "page-anchor");
        foreach (var tab in _tabs)
        {
            // Each button's click lambda captures its own tab id.
            var tabId = tab.Id;
            builder.OpenElement(11, "button");
            // Gives "settings-tab active" for the selected tab and "settings-tab " for the others.
            builder.AddAttribute(12, "class", "settings-tab " + (_active?.Id == tabId ? "active" : ""));
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SetTab(tabId)));
            builder.AddContent(14, L10n.Tab(tab.LabelKey, tab.Resource));
            builder.CloseElement();
        }
        builder.CloseElement();

        // A tab with no component type still gets its button but renders no body.
        if (_active?.ComponentType is not null)
        {
            builder.OpenComponent<DynamicComponent>(15);
            builder.AddComponentParameter(16, "Type", _active.ComponentType);
            builder.AddComponentParameter(17, "Parameters", _active.DynamicParameters);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Built as a list once, so the render loop and _active share the same sorted list instead
        // of enumerating the injected sequence again.
        _tabs = RegisteredTabs.OrderBy(t => t.Order).ToList();
        UpdateLayoutStrings();

        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    private void UpdateLayoutStrings()
    {
        // Runs again on every culture change, so the layout title and subtitle follow the current
        // language.
        Layout.PageTitle = L10n["Session"];
        Layout.PageSubtitle = L10n["SessionSubtitle"];
        Layout.ActivePage = "session";
    }

    /// <summary>
    /// InvokeAsync runs the re-render through the renderer's dispatcher, because the event may be
    /// raised from outside it.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged()
    {
        UpdateLayoutStrings();
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Both handlers are detached before the view model is disposed, so no callback reaches
        // this component after teardown.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
