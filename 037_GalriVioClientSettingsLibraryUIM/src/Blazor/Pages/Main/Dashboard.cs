using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main;

/// <summary>
/// Start page of the settings app: the account's AI credits, events and subscription, the trial
/// and update banners, and the way into event management.
/// </summary>
[Route("/")]
[Route("/dashboard")]
public class Dashboard : ComponentBase, IDisposable
{
    [Inject] private DashboardViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        Layout.PageTitle = "Dashboard";
        Layout.PageSubtitle = "DashboardDescription";
        Layout.ActivePage = "dashboard";
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        ViewModel.SetJSRuntime(JS);
        ViewModel.SetNavigationManager(Nav);
        await ViewModel.InitializeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; flex: 1;");

        if (ViewModel.ShowTrialBanner)
        {
            AddBanner(builder, 3, $"{ViewModel.TrialDaysLeft} {ViewModel.SubscriptionTierName}",
                L10n[ViewModel.PageOptions.TrialBannerSubTextKey], L10n["Subscribe Now"],
                () => ViewModel.OpenSubscribePage("banner"));
        }

        if (ViewModel.ShowUpdateBanner)
        {
            AddBanner(builder, 4, $"{L10n["UpdateAvailable"]} {ViewModel.LatestVersion}",
                L10n[ViewModel.PageOptions.UpdateBannerSubTextKey], L10n["UpdateNow"],
                ViewModel.UpdateNow);
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-card");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-card-body");
        builder.OpenElement(9, "h2");
        builder.AddAttribute(10, "class", "section-header-title");
        builder.AddContent(11, string.IsNullOrEmpty(ViewModel.UserFirstName)
            ? L10n["Welcome"]
            : $"{L10n["Welcome"]}, {ViewModel.UserFirstName}");
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "dash-metrics");
        AddMetric(builder, 14, L10n["AICredits"], ViewModel.AiCreditsDisplay, L10n["AddCredits"], ViewModel.AddAiCredits);
        AddMetric(builder, 15, L10n.Text("Events", "App"), ViewModel.EventCount.ToString(), null, () => ViewModel.GoToEventManagement("metric"));
        AddMetric(builder, 16, ViewModel.SubscriptionTierName, ViewModel.SubscriptionDaysLeftText, null, () => ViewModel.OpenSubscribePage("metric"));
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "section-header-actions");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "btn btn-purple-solid btn-md");
        builder.AddAttribute(22, "data-tour", "dashboard-create");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CreateEvent));
        builder.AddContent(24, L10n.Text("CreateEvent", "App"));
        builder.CloseElement();
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "btn btn-outline btn-md");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.GoToEventManagement("top")));
        builder.AddContent(29, L10n.Text("Events", "App"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddBanner(RenderTreeBuilder builder, int sequence, string title, string text, string action, Action onAction)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-card-body section-header");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "section-header-left");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "section-header-title");
        builder.AddContent(8, title);
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "section-header-sub");
        builder.AddContent(11, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "btn btn-purple-solid btn-md");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onAction));
        builder.AddContent(16, action);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddMetric(RenderTreeBuilder builder, int sequence, string label, string value, string? action, Action onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dash-metric");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-label-desc");
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "dash-metric-value");
        builder.AddContent(8, value);
        builder.CloseElement();
        if (action is not null)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "update-link");
            builder.AddContent(11, action);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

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
