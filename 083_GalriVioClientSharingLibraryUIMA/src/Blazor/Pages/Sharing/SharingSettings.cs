/*
 * Renders the sharing settings page as a row of tab buttons above the content of the selected tab,
 * with the selection held in the view model's ActiveTab string. The built-in "activation" tab
 * always comes first and shows a fixed component. The other tabs come from injected descriptors,
 * sorted once at initialization and shown through DynamicComponent. The page re-renders on view
 * model or culture changes and unsubscribes on Dispose.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels.Sharing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages.Sharing
{
    [Route("/sharing")]
    public class SharingSettings : ComponentBase, IDisposable
    {
        [Inject]
        private IEnumerable<SharingSettingsTabInfo> ExtraTabs { get; set; } = default!;

        [Inject]
        private SettingsL10n L10n { get; set; } = default!;

        [Inject]
        private SharingSettingsViewModel ViewModel { get; set; } = default!;

        [Inject]
        private SettingsLayoutViewModel Layout { get; set; } = default!;

        /// <summary>
        /// Sorted copy of ExtraTabs made in OnInitialized, so renders reuse one ordering instead of
        /// re-sorting.
        /// </summary>
        private IReadOnlyList<SharingSettingsTabInfo> _extraTabs = Array.Empty<SharingSettingsTabInfo>();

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

            builder.OpenElement(10, "button");
            // The class becomes "settings-tab active" for the selected tab, otherwise
            // "settings-tab " with a trailing space.
            builder.AddAttribute(11, "class", "settings-tab " + (ViewModel.ActiveTab == "activation" ? "active" : ""));
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ActiveTab = "activation"; }));
            builder.AddContent(13, L10n["ActivationShare"]);
            builder.CloseElement();

            foreach (var tab in _extraTabs)
            {
                // The click lambda below captures this per-tab id, so each button selects its own
                // tab.
                var tabId = tab.Id;
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "settings-tab " + (ViewModel.ActiveTab == tabId ? "active" : ""));
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ActiveTab = tabId; }));
                builder.AddContent(17, L10n.Tab(tab.LabelKey, tab.Resource));
                builder.CloseElement();
            }

            builder.CloseElement();

            // Both the tab strip and this branch compare against the same ActiveTab string, so the
            // highlighted button and the shown content stay in step.
            if (ViewModel.ActiveTab == "activation")
            {
                builder.OpenComponent<SharingActivationTab>(18);
                builder.CloseComponent();
            }
            else
            {
                // With duplicate ids, the first in sorted order wins. If nothing matches or
                // ComponentType is null, nothing renders under the tabs.
                var activeTabInfo = _extraTabs.FirstOrDefault(t => t.Id == ViewModel.ActiveTab);
                if (activeTabInfo?.ComponentType is not null)
                {
                    builder.OpenComponent<DynamicComponent>(19);
                    builder.AddComponentParameter(20, "Type", activeTabInfo.ComponentType);
                    // DynamicComponent takes its parameters as IDictionary<string, object>, hence
                    // the cast.
                    builder.AddComponentParameter(21, "Parameters", (IDictionary<string, object>)activeTabInfo.DynamicParameters);
                    builder.CloseComponent();
                }
            }

            // Closes the body, card and outer flex divs, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // OrderBy is stable, so tabs with equal Order keep their injection order.
            _extraTabs = ExtraTabs.OrderBy(x => x.Order).ToList();

            Layout.PageTitle = "Sharing";
            Layout.PageSubtitle = "SharingSettingsDescription";
            Layout.ActivePage = "sharing";
            // Both subscriptions are removed in Dispose.
            ViewModel.PropertyChanged += OnViewModelChanged;
            L10n.CultureChanged += OnCultureChanged;
        }

        /// <summary>
        /// Events may fire off the renderer's thread, so InvokeAsync dispatches StateHasChanged
        /// onto the component's dispatcher.
        /// </summary>
        private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
        {
            await InvokeAsync(StateHasChanged);
        }

        private async void OnCultureChanged()
        {
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Detaches both handlers added in OnInitialized so later events stop re-rendering this
        /// component.
        /// </summary>
        public void Dispose()
        {
            ViewModel.PropertyChanged -= OnViewModelChanged;
            L10n.CultureChanged -= OnCultureChanged;
        }
    }
}
