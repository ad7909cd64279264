/*
 * Lays out the settings shell around the routed page body: style components and an inline style
 * block, a sidebar of grouped navigation items and run modes, and a header with the localized
 * title, subtitle and operator menus. The onboarding overlay, toasts and dialog host follow.
 * Nearly every value comes from SettingsLayoutViewModel and SettingsPageViewModel, which pages
 * also change. The layout renders again on their PropertyChanged events and on notification and
 * culture changes. The body is shown only when the licence covers the current page's required
 * features.
 */
using System.ComponentModel;
using System.Windows.Input;
using GalriVio.Client.AuthLibrary.Helpers;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.NotificationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;

/// <summary>
/// Shell of the settings app: a sidebar with the registered pages by section and the run modes, a
/// header with the title the shown page sets and the operator's commands, the page itself, and the
/// dialogs. Its state lives in <see cref="SettingsLayoutViewModel"/>, shared with the pages; the
/// header's commands and menus in <see cref="SettingsPageViewModel"/>.
/// </summary>
public class SettingsLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Shared with the pages, which set PageTitle, PageSubtitle and ActivePage on it; the header
    /// and sidebar read those values back.
    /// </summary>
    [Inject] private SettingsLayoutViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Holds the header's commands, the menu visibility flags, the connection state and the account
    /// name and email.
    /// </summary>
    [Inject] private SettingsPageViewModel PageViewModel { get; set; } = default!;
    [Inject] private INotificationService Notifications { get; set; } = default!;
    [Inject] private IAccountDeletionService AccountDeletion { get; set; } = default!;
    /// <summary>
    /// Its Current licence data, which may be null, decides whether a registered page may show its
    /// body.
    /// </summary>
    [Inject] private IDeviceLicenseInfoManager License { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Built before the first render, because RenderSidebar iterates GroupedNavItems.
        ViewModel.BuildGroupedNavItems();
        // Both view models share one handler, so a change to any property of either renders the
        // whole layout again.
        ViewModel.PropertyChanged += OnViewModelChanged;
        PageViewModel.PropertyChanged += OnViewModelChanged;
        Notifications.NotificationsChanged += OnNotificationsChanged;
        L10n.CultureChanged += OnCultureChanged;
        // Dispose resets this to false, so the flag is true only while this layout exists.
        ViewModel.IsShellVisible = true;
    }

    /// <summary>
    /// A registered page whose plan features the licence lacks is not shown, as the settings page's
    /// own page switch (<see cref="SettingsPageViewModel"/>) keeps its content out. The first segment
    /// of the address is the page's id.
    /// </summary>
    private bool IsPageAllowed()
    {
        // ToBaseRelativePath strips the base address, and the split keeps the text before the
        // first '/', '?' or '#'; a relative path of aiassets?tab=images gives the id aiassets.
        var id = Nav.ToBaseRelativePath(Nav.Uri).Split('/', '?', '#')[0];
        // Ids are compared without regard to case, so AIAssets finds the page whose id is
        // aiassets.
        var page = SettingsPageViewModel.SettingsSubPageInfos.ToArray().FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        // An address that matches no registered page is always allowed; otherwise
        // LicenseValidator.HasRequiredFeatures decides from the licence data, which is null when
        // there is no current licence.
        return page is null || LicenseValidator.HasRequiredFeatures(License.Current?.LicenseData, page.RequiredFeatures);
    }

    /// <summary>
    /// Runs after every render, not only the first, so a route queued later is still picked up on
    /// the next render; firstRender is not consulted.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        // A route requested before the shell was shown (an operator alert, a missing camera) is
        // opened once the shell is on screen.
        var route = ViewModel.TakePendingStartupRoute();
        if (route is not null)
        {
            // A route without a leading slash gets one, so "setup" and "/setup" both open /setup.
            Nav.NavigateTo(route.StartsWith('/') ? route : "/" + route);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style components come before the shell markup and in this fixed order, so a later
        // sheet can override an earlier one with equal selectors; LayoutStyleMarkup comes last of
        // all.
        builder.OpenComponent<TokenStyles>(0);
        builder.CloseComponent();
        builder.OpenComponent<BaseStyles>(1);
        builder.CloseComponent();
        builder.OpenComponent<ControlStyles>(2);
        builder.CloseComponent();
        builder.OpenComponent<SettingsStyles>(3);
        builder.CloseComponent();
        builder.OpenComponent<HeaderStyles>(4);
        builder.CloseComponent();
        builder.OpenComponent<ResponsiveStyles>(5);
        builder.CloseComponent();
        builder.AddMarkupContent(6, LayoutStyleMarkup);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-shell");

        // The sidebar and the main column are siblings inside the flex shell, so the sidebar keeps
        // its width and the main column takes the rest.
        RenderSidebar(builder);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "settings-main");
        RenderHeader(builder);
        builder.OpenElement(11, "main");
        builder.AddAttribute(12, "class", "settings-content");
        // When the licence lacks the page's features, the main area is left empty while the
        // sidebar and header still render.
        builder.AddContent(13, IsPageAllowed() ? Body : null);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Placed after the shell rather than inside it, so these overlays come later in document
        // order than all shell content.
        builder.OpenComponent<OnboardingOverlay>(14);
        builder.CloseComponent();
        builder.OpenComponent<ToastContainer>(15);
        builder.CloseComponent();
        builder.OpenComponent<UserDialogHost>(16);
        builder.CloseComponent();
    }

    private void RenderSidebar(RenderTreeBuilder builder)
    {
        // Each helper opens a region with its own number, so its sequence numbers restart at 0
        // without clashing with the caller's; numbers need to be unique only within a region.
        builder.OpenRegion(20);
        builder.OpenElement(0, "nav");
        // The open class matters only under the 768px media query, where it brings the fixed
        // sidebar back on screen.
        builder.AddAttribute(1, "class", "settings-sidebar" + (ViewModel.IsMobileOpen ? " open" : ""));

        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "sidebar-brand");
        builder.AddAttribute(4, "href", "/dashboard");
        // Clicking the brand or an item closes the mobile sidebar as the browser follows the link.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseMobileSidebar));
        builder.AddContent(6, ViewModel.AppName);
        builder.CloseElement();

        foreach (var section in ViewModel.GroupedNavItems)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "sidebar-section");
            // A section with an empty label gets no heading and shows only its items.
            if (!string.IsNullOrEmpty(section.Label))
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "sidebar-section-label");
                // Section labels go through L10n.Text with "App", the same way the page title and
                // subtitle do.
                builder.AddContent(11, L10n.Text(section.Label, "App"));
                builder.CloseElement();
            }
            foreach (var page in section.Items)
            {
                // A region per item lets RenderNavItem number from 0 on every pass through the
                // loop.
                builder.OpenRegion(12);
                RenderNavItem(builder, page);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }

        // Run mode buttons appear only while an event is selected.
        if (ViewModel.HasSelectedEvent)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "sidebar-run-modes");
            foreach (var mode in ViewModel.RunModes)
            {
                var runMode = mode;
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "btn-run-event " + runMode.AccentClass);
                builder.AddAttribute(18, "title", ViewModel.RunModeDescription(runMode));
                // The lambda captures runMode, so each button starts its own mode and not the last
                // one in the loop.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.StartRunModeAsync(runMode)));
                builder.AddMarkupContent(20, runMode.IconSvg);
                builder.OpenElement(21, "span");
                builder.AddContent(22, ViewModel.RunModeTitle(runMode));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderNavItem(RenderTreeBuilder builder, SettingsSubPageInfo page)
    {
        // An item is active when its id matches ActivePage, ignoring case; the shown page sets
        // that value, as AiAssets does with "aiassets".
        var active = string.Equals(page.Id, ViewModel.ActivePage, StringComparison.OrdinalIgnoreCase);
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "sidebar-item" + (active ? " active" : ""));
        builder.AddAttribute(2, "href", "/" + page.Id);
        builder.AddAttribute(3, "data-nav", page.Id);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.CloseMobileSidebar));
        // An inline SVG icon takes precedence over an image file, and with neither only the name
        // is shown.
        if (!string.IsNullOrEmpty(page.SvgIcon))
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "sidebar-icon");
            builder.AddMarkupContent(7, page.SvgIcon);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(page.IconSource))
        {
            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "class", "sidebar-icon");
            // Image paths are relative to img/; an active page with IconSource a.png and
            // SelectedIconSource b.png shows img/b.png, and without a selected icon it shows
            // img/a.png.
            builder.AddAttribute(10, "src", "img/" + (active && !string.IsNullOrEmpty(page.SelectedIconSource) ? page.SelectedIconSource : page.IconSource));
            builder.AddAttribute(11, "alt", "");
            builder.CloseElement();
        }
        builder.OpenElement(12, "span");
        // Falls back to the id when the page has no name.
        builder.AddContent(13, page.Name ?? page.Id);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenRegion(30);
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "header");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "header-top");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "header-icon-btn sidebar-toggle");
        // Toggles the mobile sidebar; the .sidebar-toggle rule hides this button above 768px.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ToggleMobileSidebar));
        builder.AddMarkupContent(8, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\"/><line x1=\"3\" y1=\"12\" x2=\"21\" y2=\"12\"/><line x1=\"3\" y1=\"18\" x2=\"21\" y2=\"18\"/></svg>");
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "header-title-group");
        builder.OpenElement(11, "h1");
        builder.AddAttribute(12, "class", "page-title-row");
        // PageTitle and PageSubtitle hold resource keys, such as "AIAssets", which are localized
        // here and not by the page.
        builder.AddContent(13, L10n.Text(ViewModel.PageTitle, "App"));
        builder.CloseElement();
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "section-header-sub");
        builder.AddContent(16, L10n.Text(ViewModel.PageSubtitle, "App"));
        // The link has no href, so a click only runs LinkCommand; it is shown only while
        // IsLinkActive.
        if (PageViewModel.IsLinkActive)
        {
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "class", "update-link");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageViewModel.LinkCommand.Execute(null)));
            builder.AddContent(20, PageViewModel.LinkText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        RenderHeaderActions(builder);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The operator's commands: the connection state (a click checks it again), the export of the
    /// active event, the notifications menu and the profile menu (profile, delete account where the
    /// platform offers it, sign out).
    /// </summary>
    private void RenderHeaderActions(RenderTreeBuilder builder)
    {
        builder.OpenRegion(40);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "header-actions");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "wifi-status-wrapper");
        // The class switches between online and offline with IsWifiConnected, the tooltip shows
        // FooterConnectionText, and a click runs CheckConnectionCommand.
        RenderIconButton(builder, "header-icon-btn wifi-btn " + (PageViewModel.IsWifiConnected ? "online" : "offline"), PageViewModel.CheckConnectionCommand, WifiIconSvg, PageViewModel.FooterConnectionText);
        builder.CloseElement();
        RenderIconButton(builder, "header-icon-btn", PageViewModel.ExportActiveEventCommand, ExportIconSvg, L10n["ExportEvent"]);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "notification-wrapper");
        // The dot appears only while at least one notification is unread.
        RenderIconButton(builder, "header-icon-btn notification-btn", PageViewModel.ToggleNotificationMenuCommand, BellIconSvg, L10n["Notifications"], Notifications.UnreadCount > 0);
        builder.OpenElement(6, "div");
        // The dropdown is always in the markup, and only the open class shows it.
        builder.AddAttribute(7, "class", "notification-dropdown" + (PageViewModel.IsNotificationMenuVisible ? " open" : ""));
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "notif-header");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "notif-header-title");
        builder.AddContent(12, L10n["Notifications"]);
        builder.CloseElement();
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "notif-badge");
        builder.AddContent(15, Notifications.UnreadCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "notif-list");
        foreach (var notification in Notifications.Notifications)
        {
            builder.OpenElement(18, "div");
            // Keying by LocalId lets the diff keep each item's element as notifications are added
            // or removed, rather than matching them by position; LocalId must be unique in the
            // list.
            builder.SetKey(notification.LocalId);
            builder.AddAttribute(19, "class", "notif-item" + (notification.IsUnread ? " unread" : ""));
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "notif-content");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "notif-text");
            builder.OpenElement(24, "strong");
            builder.AddContent(25, notification.Title);
            builder.CloseElement();
            builder.AddContent(26, " " + notification.Body);
            builder.CloseElement();
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "notif-time");
            // Issue times are stored in UTC and shown in the device's local time with the current
            // culture's short date and short time pattern.
            builder.AddContent(29, notification.IssuedAtUtc.ToLocalTime().ToString("g"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "header-divider");
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "user-menu-wrapper");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "user-menu");
        // Clicking the avatar toggles the profile menu through its command.
        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageViewModel.ToggleProfileMenuCommand.Execute(null)));
        RenderAvatar(builder);
        builder.CloseElement();
        // While the menu is open, a full-area backdrop sits behind it, and a click on the backdrop
        // sets IsProfileMenuVisible to false directly.
        if (PageViewModel.IsProfileMenuVisible)
        {
            // A click beside the open menu closes it.
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "dropdown-backdrop");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PageViewModel.IsProfileMenuVisible = false));
            builder.CloseElement();
        }
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "user-dropdown" + (PageViewModel.IsProfileMenuVisible ? " open" : ""));
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "user-dropdown-header");
        // The avatar is rendered twice, in the button and in the dropdown header; each call opens
        // region 70 under a different parent, so the two do not collide.
        RenderAvatar(builder);
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "user-dropdown-info");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "user-name");
        builder.AddContent(48, PageViewModel.AccountFullName);
        builder.CloseElement();
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "user-email");
        builder.AddContent(51, PageViewModel.AccountEmail);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "user-dropdown-links");
        RenderMenuLink(builder, "user-dropdown-link", L10n["MyProfile"], () => PageViewModel.OpenProfileCommand.Execute(null));
        builder.CloseElement();
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "user-dropdown-divider");
        builder.CloseElement();
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "user-dropdown-footer");
        // Delete account is offered only where AccountDeletion.IsAvailable, and OpenAsync receives
        // the string "settings_header".
        if (AccountDeletion.IsAvailable)
        {
            RenderMenuLink(builder, "user-dropdown-link danger", L10n["DeleteAccount"], () => AccountDeletion.OpenAsync("settings_header"));
        }
        // Sign-out closes the menu first and then runs the logout command.
        RenderMenuLink(builder, "user-dropdown-link danger", L10n["Logout"], () =>
        {
            PageViewModel.IsProfileMenuVisible = false;
            PageViewModel.LogoutButtonClicked.Execute(null);
        });
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// dot adds the unread marker; the tooltip is a span inside the button that the styles show,
    /// not a title attribute.
    /// </summary>
    private void RenderIconButton(RenderTreeBuilder builder, string cssClass, ICommand command, string iconSvg, string tooltip, bool dot = false)
    {
        builder.OpenRegion(50);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        // The command always runs with a null parameter, and CanExecute is not consulted.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => command.Execute(null)));
        builder.AddMarkupContent(4, iconSvg);
        if (dot)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "notification-dot");
            builder.CloseElement();
        }
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "header-tooltip");
        builder.AddContent(9, tooltip);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The returned task is awaited by the event callback before the component renders again.
    /// </summary>
    private void RenderMenuLink(RenderTreeBuilder builder, string cssClass, string text, Func<Task> onClick)
    {
        builder.OpenRegion(60);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a synchronous handler in one that returns a completed task, so both kinds go through
    /// the same rendering path.
    /// </summary>
    private void RenderMenuLink(RenderTreeBuilder builder, string cssClass, string text, Action onClick) =>
        RenderMenuLink(builder, cssClass, text, () => { onClick(); return Task.CompletedTask; });

    /// <summary>The account's initials (first and last name) on the avatar.</summary>
    private void RenderAvatar(RenderTreeBuilder builder)
    {
        // Takes the first letter of at most the first two words, in upper case: "jane q doe" gives
        // "JQ", a one-word name gives one letter, and a name of only spaces gives an empty avatar.
        var initials = string.Concat(PageViewModel.AccountFullName
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(part => char.ToUpperInvariant(part[0])));
        builder.OpenRegion(70);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "user-avatar");
        builder.AddContent(2, initials);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Inline SVG markup for the header buttons, inserted as raw markup by RenderIconButton.
    /// </summary>
    private const string WifiIconSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M5 12.5a10 10 0 0 1 14 0\"/><path d=\"M8.5 16a5 5 0 0 1 7 0\"/><circle cx=\"12\" cy=\"19.5\" r=\"1\"/><path d=\"M2 9a14.5 14.5 0 0 1 20 0\"/></svg>";
    private const string ExportIconSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4\"/><polyline points=\"7 10 12 15 17 10\"/><line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"/></svg>";
    private const string BellIconSvg = "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M18 8a6 6 0 0 0-12 0c0 7-3 9-3 9h18s-3-2-3-9\"/><path d=\"M13.7 21a2 2 0 0 1-3.4 0\"/></svg>";

    /// <summary>
    /// Rules for the shell itself; under 768px the sidebar becomes a fixed drawer, moved off screen
    /// until it has the open class, and the toggle button appears.
    /// </summary>
    private const string LayoutStyleMarkup = @"<style>
.settings-shell { display: flex; height: 100vh; overflow: hidden; background: var(--neutral-50); }
.settings-sidebar { width: 248px; flex-shrink: 0; display: flex; flex-direction: column; gap: 12px; padding: 16px 12px; background: #fff; border-right: 1px solid var(--neutral-200); overflow-y: auto; }
.sidebar-brand { font-size: 16px; font-weight: 700; color: var(--neutral-900); text-decoration: none; padding: 4px 8px 8px; }
.sidebar-section { display: flex; flex-direction: column; gap: 2px; }
.sidebar-section-label { font-size: 11px; font-weight: 700; letter-spacing: .06em; text-transform: uppercase; color: var(--neutral-400); padding: 8px 8px 4px; }
.sidebar-item { display: flex; align-items: center; gap: 10px; padding: 8px 10px; border-radius: 8px; color: var(--neutral-700); font-size: 14px; font-weight: 500; text-decoration: none; }
.sidebar-item:hover { background: var(--neutral-50); }
.sidebar-item.active { background: var(--brand-primary-50, #F4F3FF); color: var(--brand-primary-700); }
.sidebar-icon { width: 20px; height: 20px; display: inline-flex; }
.sidebar-icon svg { width: 20px; height: 20px; }
.sidebar-run-modes { margin-top: auto; display: flex; flex-direction: column; gap: 8px; }
.btn-run-event { display: flex; align-items: center; justify-content: center; gap: 8px; padding: 11px 14px; border-radius: 10px; border: 1px solid transparent; font-weight: 600; font-size: 14px; cursor: pointer; background: var(--brand-accent-gradient, var(--brand-primary-500)); color: var(--brand-on-accent, #fff); }
.btn-run-event.pause { background: #fff; color: var(--neutral-700); border-color: var(--neutral-300); }
.settings-main { flex: 1; min-width: 0; display: flex; flex-direction: column; overflow: hidden; }
.settings-content { flex: 1; overflow-y: auto; padding: 24px; display: flex; flex-direction: column; }
.sidebar-toggle { display: none; }
@media (max-width: 768px) {
  .settings-sidebar { position: fixed; z-index: 150; top: 0; bottom: 0; left: 0; transform: translateX(-100%); transition: transform .2s ease; }
  .settings-sidebar.open { transform: none; }
  .sidebar-toggle { display: inline-flex; }
  .settings-content { padding: 12px; }
}
</style>";

    /// <summary>
    /// InvokeAsync moves the render onto the renderer's dispatcher, so a view model may raise
    /// PropertyChanged from any thread.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    private async void OnNotificationsChanged(object? sender, EventArgs e) => await InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removes every handler added in OnInitialized, so the view models and services stop referring
    /// to this layout.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        PageViewModel.PropertyChanged -= OnViewModelChanged;
        Notifications.NotificationsChanged -= OnNotificationsChanged;
        L10n.CultureChanged -= OnCultureChanged;
        ViewModel.IsShellVisible = false;
    }
}
