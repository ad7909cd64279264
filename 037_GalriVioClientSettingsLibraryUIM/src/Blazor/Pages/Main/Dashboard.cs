/*
 * Renders the settings app's start page by building its markup in code through the render tree
 * builder, with every value taken from an injected dashboard view model. On initialization the
 * page sets the shared layout's title and active page and hooks the view model's and the
 * localizer's change events. It then hands the view model the JS runtime and navigation manager
 * and awaits the view model's initialization. Each render reads the view model's flags and values
 * to decide which banners, cards, sections and modals appear, and every click is forwarded back to
 * a view-model method. Any property change or culture change re-renders the page through the
 * renderer's dispatcher, and disposal unhooks both events and disposes the view model.
 */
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
    /// <summary>
    /// Only injected services are held here; the page keeps no state of its own, so everything
    /// shown is read from these on each render.
    /// </summary>
    [Inject] private DashboardViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// The handlers are attached, and the JS runtime and navigation manager are handed over, before
    /// InitializeAsync is awaited. They are therefore already in place while it runs, and any
    /// property it changes during loading triggers a re-render.
    /// </summary>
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

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames. Each helper
    /// called below takes one number and opens a region, so its own numbers restart at zero without
    /// clashing with the ones used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();

        // This outer column wraps the banners, the main card and the optional sections. The modals
        // are added after it closes, as its siblings.
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; flex: 1;");

        // The banner title joins the day count and the tier name with a space, for example 7 and a
        // tier named Pro give "7 Pro". The subtitle key comes from the page options, and the
        // button always opens the subscribe page with the "banner" argument.
        if (ViewModel.ShowTrialBanner)
        {
            AddBanner(builder, 3, $"{ViewModel.TrialDaysLeft} {ViewModel.SubscriptionTierName}",
                L10n[ViewModel.PageOptions.TrialBannerSubTextKey], L10n["Subscribe Now"],
                () => ViewModel.OpenSubscribePage("banner"));
        }

        if (ViewModel.ShowUpdateBanner)
        {
            // The update banner title is the localized UpdateAvailable text followed by the latest
            // version. Its button opens the update modal rendered at the end of this method; it
            // does not act directly.
            AddBanner(builder, 4, $"{L10n["UpdateAvailable"]} {ViewModel.LatestVersion}",
                L10n[ViewModel.PageOptions.UpdateBannerSubTextKey], L10n["ViewUpdate"],
                ViewModel.OpenUpdateModal);
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-card");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-card-body");
        builder.OpenElement(9, "h2");
        builder.AddAttribute(10, "class", "section-header-title");
        // With a null or empty first name the heading is just the Welcome text. Otherwise the name
        // follows a comma, as in "Welcome, <first name>".
        builder.AddContent(11, string.IsNullOrEmpty(ViewModel.UserFirstName)
            ? L10n["Welcome"]
            : $"{L10n["Welcome"]}, {ViewModel.UserFirstName}");
        builder.CloseElement();

        // These are three clickable metric tiles. Only the credits tile gets an action label, and
        // that label has no handler of its own, so a click anywhere on the tile, label included,
        // runs AddAiCredits.
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "dash-metrics");
        AddMetric(builder, 14, L10n["AICredits"], ViewModel.AiCreditsDisplay, L10n["AddCredits"], ViewModel.AddAiCredits);
        // The event count is rendered with ToString, so zero shows as "0". This tile and the top
        // Events button both go to event management, but they pass different string arguments,
        // "metric" and "top".
        AddMetric(builder, 15, L10n.Text("Events", "App"), ViewModel.EventCount.ToString(), null, () => ViewModel.GoToEventManagement("metric"));
        AddMetric(builder, 16, ViewModel.SubscriptionTierName, ViewModel.SubscriptionDaysLeftText, null, () => ViewModel.OpenSubscribePage("metric"));
        builder.CloseElement();

        // The action row always shows Create and Events; the cancel-subscription button is added
        // only when the view model allows it.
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
        // A store subscription is cancelled in the store; the modal says so and opens it.
        if (ViewModel.ShowCancelSubscription)
        {
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "btn btn-outline btn-md");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenCancelSubModal));
            builder.AddContent(34, L10n["CancelSubscription"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        // These two closes end the card body and then the card itself; the action row was closed
        // just above.
        builder.CloseElement();
        builder.CloseElement();

        // Promo products need both the page option and the view model's flag. Videos need the
        // option and at least one video, so an empty list renders no section at all.
        if (ViewModel.PageOptions.HasPromoSections && ViewModel.ShowPromoSections)
            AddProducts(builder, 35);
        if (ViewModel.PageOptions.ShowLearnVideos && ViewModel.Videos.Count > 0)
            AddVideos(builder, 36);
        builder.CloseElement();

        // Modals render last, after the page column, and only while their open flag is set. A
        // modal disappears on the first render after its flag reads false.
        if (ViewModel.IsCancelSubModalOpen)
            AddCancelSubModal(builder, 37);
        if (ViewModel.IsUpdateModalOpen)
            AddUpdateModal(builder, 38);
    }

    private void AddProducts(RenderTreeBuilder builder, int sequence)
    {
        // Building inside a region restarts numbering at zero. Every product card reuses the same
        // numbers, and since no keys are set the renderer matches cards by position.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-card-body");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "section-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "section-header-title");
        builder.AddContent(8, L10n["AllProducts"]);
        builder.CloseElement();
        // The header button uses AddButton; its stop-propagation has nothing to stop here, because
        // the header has no click handler.
        AddButton(builder, 9, "btn btn-outline btn-md", L10n["AllProducts"], ViewModel.ViewAllProducts);
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "product-cards");
        // At most the first three products are shown. A click on a card opens DiscoverProduct for
        // that card's own product.
        foreach (var product in ViewModel.Products.Take(3))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "product-card");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.DiscoverProduct(product)));
            // When ImageUrl is null or empty, no img element is emitted at all.
            if (!string.IsNullOrEmpty(product.ImageUrl))
            {
                builder.OpenElement(15, "img");
                builder.AddAttribute(16, "class", "product-card-img");
                builder.AddAttribute(17, "src", product.ImageUrl);
                builder.AddAttribute(18, "alt", product.Title);
                builder.CloseElement();
            }
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "product-card-content");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "product-card-title");
            // A non-null text key wins over the raw text: with TitleTextKey set, the localized
            // string is shown and Title is ignored. The description follows the same rule.
            builder.AddContent(23, product.TitleTextKey is null ? product.Title : L10n[product.TitleTextKey]);
            builder.CloseElement();
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "product-card-desc");
            builder.AddContent(26, product.DescriptionTextKey is null ? product.Description : L10n[product.DescriptionTextKey]);
            builder.CloseElement();
            // Only products with a non-empty TrialUrl get the trial button.
            if (!string.IsNullOrEmpty(product.TrialUrl))
                AddButton(builder, 27, "btn btn-outline btn-md", L10n["Trial"], () => ViewModel.DownloadTrial(product));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddVideos(RenderTreeBuilder builder, int sequence)
    {
        // Unlike products, every video in the list gets a card, and a click on a card opens that
        // video. The prev and next buttons only call the view model's scroll methods; the view
        // model received the JS runtime during initialization.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-card-body");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "section-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "section-header-actions");
        AddButton(builder, 8, "btn btn-outline btn-md video-prev", "‹", ViewModel.ScrollVideosPrev);
        AddButton(builder, 9, "btn btn-outline btn-md video-next", "›", ViewModel.ScrollVideosNext);
        builder.CloseElement();
        builder.CloseElement();
        // The strip that dashboardInterop.scrollVideos scrolls by its id.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "id", "videoGrid");
        builder.AddAttribute(12, "class", "video-grid");
        foreach (var video in ViewModel.Videos)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "video-card");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.OpenVideo(video)));
            // The thumbnail is always emitted, even when ThumbnailUrl is empty. The title serves
            // as both alt text and caption.
            builder.OpenElement(16, "img");
            builder.AddAttribute(17, "src", video.ThumbnailUrl);
            builder.AddAttribute(18, "alt", video.Title);
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "settings-label-desc");
            builder.AddContent(21, video.Title);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddCancelSubModal(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        // The shared modal shell started at 0 uses numbers 0 through 8, so this method continues
        // at 10.
        OpenModal(builder, 0, L10n["CancelSubscriptionTitle"], ViewModel.CloseCancelSubModal);
        builder.OpenElement(10, "p");
        builder.AddContent(11, L10n["CancelSubscriptionMessage"]);
        builder.CloseElement();
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "dash-modal-actions");
        // A subscription that will not renew may still ask the store for a refund.
        if (ViewModel.ShowRefundOption)
            AddButton(builder, 14, "btn btn-outline btn-md", L10n["RequestRefund"], ViewModel.RequestRefund);
        // The buttons appear in this order: the optional refund, Cancel (which only closes the
        // modal), and ManageSubscription (which runs ConfirmCancelSubscription).
        AddButton(builder, 15, "btn btn-outline btn-md", L10n["Cancel"], ViewModel.CloseCancelSubModal);
        AddButton(builder, 16, "btn btn-purple-solid btn-md", L10n["ManageSubscription"], ViewModel.ConfirmCancelSubscription);
        // The three closes end, in turn, the actions row, the dialog and the overlay that
        // OpenModal left open.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddUpdateModal(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        // The X passes "x" and the Cancel button below passes "later", so CloseUpdateModal is
        // reached from both with different arguments.
        OpenModal(builder, 0, $"{L10n["UpdateAvailableTitle"]} {ViewModel.LatestVersion}", () => ViewModel.CloseUpdateModal("x"));
        // The description paragraph is skipped when the text is null or empty.
        if (!string.IsNullOrEmpty(ViewModel.LatestUpdateDescription))
        {
            builder.OpenElement(10, "p");
            builder.AddContent(11, ViewModel.LatestUpdateDescription);
            builder.CloseElement();
        }
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "changelog-list");
        // The fallback text shows when HasChangelog is false, and the loop still runs over
        // ChangelogGroups. Each group gets a version heading and then one row per note.
        if (!ViewModel.HasChangelog)
            builder.AddContent(14, L10n["NoChangelogAvailable"]);
        foreach (var group in ViewModel.ChangelogGroups)
        {
            builder.OpenElement(15, "h4");
            builder.AddContent(16, group.Version);
            builder.CloseElement();
            foreach (var note in group.Notes)
            {
                builder.OpenElement(17, "div");
                builder.OpenElement(18, "span");
                // The tag's class is the fixed prefix plus the note's TagClass, so a TagClass of
                // "fix" gives "changelog-tag fix".
                builder.AddAttribute(19, "class", "changelog-tag " + note.TagClass);
                builder.AddContent(20, note.TagLabel);
                builder.CloseElement();
                // The leading space separates the note text from its tag.
                builder.AddContent(21, " " + note.Text);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "dash-modal-actions");
        AddButton(builder, 24, "btn btn-outline btn-md", L10n["Cancel"], () => ViewModel.CloseUpdateModal("later"));
        AddButton(builder, 25, "btn btn-purple-solid btn-md", L10n["UpdateNow"], ViewModel.UpdateNow);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    // Opens the overlay and the dialog with its title and close button; the caller closes both.
    private void OpenModal(RenderTreeBuilder builder, int sequence, string title, Action close)
    {
        // This uses offsets 0 through 8 from the given sequence, so the caller must continue above
        // sequence + 8. Both modals pass 0 inside their own region and resume at 10. The style
        // block is emitted again with every modal rendered.
        builder.AddMarkupContent(sequence, ModalStyle);
        builder.OpenElement(sequence + 1, "div");
        builder.AddAttribute(sequence + 2, "class", "dash-modal-overlay");
        builder.OpenElement(sequence + 3, "div");
        builder.AddAttribute(sequence + 4, "class", "dash-modal");
        builder.AddAttribute(sequence + 5, "role", "dialog");
        // The close button goes through AddButton, so its click does not bubble up to the overlay.
        AddButton(builder, sequence + 6, "dash-modal-close", "×", close);
        builder.OpenElement(sequence + 7, "h3");
        builder.AddContent(sequence + 8, title);
        builder.CloseElement();
    }

    private void AddButton(RenderTreeBuilder builder, int sequence, string cls, string text, Action onClick)
    {
        // Each button gets its own region, so a caller spends exactly one sequence number per
        // button. The click callback is bound to this component, so the component re-renders after
        // the handler runs.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cls);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // A product card's own click (Discover) does not run as well.
        builder.AddEventStopPropagationAttribute(4, "onclick", true);
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private const string ModalStyle = @"<style>
.dash-modal-overlay { position: fixed; inset: 0; z-index: 1000; display: flex; align-items: center; justify-content: center; background: rgba(0,0,0,0.45); }
.dash-modal { position: relative; background: #fff; border-radius: 16px; padding: 24px; max-width: 480px; width: 90%; max-height: 80vh; overflow-y: auto; }
.dash-modal h3 { font-size: 18px; font-weight: 600; margin: 0 32px 12px 0; }
.dash-modal-close { position: absolute; top: 12px; right: 12px; border: 0; background: none; font-size: 20px; cursor: pointer; }
.dash-modal-actions { display: flex; gap: 12px; justify-content: flex-end; margin-top: 20px; flex-wrap: wrap; }
</style>";

    private void AddBanner(RenderTreeBuilder builder, int sequence, string title, string text, string action, Action onAction)
    {
        // The banner card holds the title and subtext on the left and a solid button on the right
        // that runs onAction. Unlike AddButton, this button does not stop propagation.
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
        // The whole tile runs onClick. The value is shown as given. The action text, when not
        // null, becomes a link-styled span under the value, with no handler of its own.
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

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, whatever thread raised the
    /// event. Any property name causes a full re-render.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    /// <summary>
    /// A culture change re-renders the page, so every L10n lookup returns text in the new culture.
    /// </summary>
    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Both handlers are unhooked before the view model is disposed, so no change raised during
        // or after its disposal reaches this component.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.Dispose();
    }
}
