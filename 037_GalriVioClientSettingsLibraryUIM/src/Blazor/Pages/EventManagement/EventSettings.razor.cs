/*
 * Runs the event settings page: the injected extra tabs are sorted by Order, the layout title,
 * subtitle and active page are set, and the "tab" query value is pushed into the view model.
 * ViewModel.ActiveTab then chooses what renders: the main panel, the kiosk panel, or the matching
 * extra tab's component. The page re-renders when the view model raises PropertyChanged or the
 * culture changes. These subscriptions are made in OnInitialized and removed in Dispose, which
 * also disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement;

public partial class EventSettings : ComponentBase, IDisposable
{
    [Inject] private EventKioskTabOptions KioskOptions { get; set; } = null!;
    [Inject] private IEnumerable<EventSettingsTabInfo> ExtraTabs { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private EventSettingsViewModel ViewModel { get; set; } = null!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = null!;

    [Parameter, SupplyParameterFromQuery(Name = "tab")]
    public string? Tab { get; set; }

    /// <summary>
    /// Holds the extra tabs in Order sequence for both the tab strip and the DynamicComponent
    /// lookup. It is filled once in OnInitialized.
    /// </summary>
    private IReadOnlyList<EventSettingsTabInfo> _extraTabs = System.Array.Empty<EventSettingsTabInfo>();

    protected override void OnInitialized()
    {
        _extraTabs = ExtraTabs.OrderBy(t => t.Order).ToList();
        Layout.PageTitle = "EventSettings";
        Layout.PageSubtitle = "EventSettingsDescription";
        Layout.ActivePage = "eventsettings";
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void OnParametersSet()
    {
        // A missing or empty query value leaves the current tab alone. A value equal to the active
        // tab is skipped, so re-setting parameters with ?tab=kiosk calls SetTab only once.
        if (!string.IsNullOrEmpty(Tab) && ViewModel.ActiveTab != Tab)
        {
            ViewModel.SetTab(Tab);
        }
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, so the view model may raise
    /// events from any thread.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // The page disposes its view model after unhooking.
        ViewModel.Dispose();
    }
}
