using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// State of the settings shell (SettingsLayout): the page header that each page sets, the grouped
/// sidebar navigation, the run modes, the mobile drawer and language dropdown, and whether the
/// shell is on screen. One instance for the app, so pages, the onboarding tour and other
/// libraries (remote control, in-app dashboard button) share it.
/// </summary>
public class SettingsLayoutViewModel : ObservableObject
{
    private readonly IServiceProvider _services;
    private readonly SettingsL10n _l10n;
    private readonly EventManagementService _eventManagement;
    private IReadOnlyList<RunModeInfo>? _runModes;

    public SettingsLayoutViewModel(IServiceProvider services, SettingsL10n l10n, EventManagementService eventManagement)
    {
        _services = services;
        _l10n = l10n;
        _eventManagement = eventManagement;

        // Pages that depend on the selected event appear and disappear with it.
        _eventManagement.CurrentEventChanged += OnCurrentEventChanged;
    }

    private string _pageTitle = string.Empty;
    /// <summary>Header title, set by the page shown (a Settings key or an already translated text).</summary>
    public string PageTitle
    {
        get => _pageTitle;
        set => SetProperty(ref _pageTitle, value ?? string.Empty);
    }

    private string _pageSubtitle = string.Empty;
    /// <summary>Header subtitle, set by the page shown.</summary>
    public string PageSubtitle
    {
        get => _pageSubtitle;
        set => SetProperty(ref _pageSubtitle, value ?? string.Empty);
    }

    private string _activePage = string.Empty;
    /// <summary>Id of the page shown; the sidebar highlights the entry with this id.</summary>
    public string ActivePage
    {
        get => _activePage;
        set => SetProperty(ref _activePage, value ?? string.Empty);
    }

    /// <summary>
    /// Route the shell opens when it is next shown (e.g. "eventsettings?tab=camera"), set by
    /// whoever sends the operator to the settings for a reason. The shell clears it once taken.
    /// </summary>
    public string? PendingStartupRoute { get; set; }

    /// <summary>Takes <see cref="PendingStartupRoute"/> and clears it; null when none is pending.</summary>
    public string? TakePendingStartupRoute()
    {
        var route = PendingStartupRoute;
        PendingStartupRoute = null;
        return string.IsNullOrWhiteSpace(route) ? null : route;
    }

    /// <summary>White-label app name, else the app's display name.</summary>
    public string AppName =>
        _services.GetService<WhiteLabelingLibrary.UI.MAUI.Services.BrandingHelper>()?.GetAppName()
        ?? _services.GetService<ApplicationInformationService>()?.Current?.DisplayName
        ?? string.Empty;

    private bool _isShellVisible;
    /// <summary>Whether the settings shell is on screen. Set by the shell as it opens and closes.</summary>
    public bool IsShellVisible
    {
        get => _isShellVisible;
        set
        {
            if (SetProperty(ref _isShellVisible, value))
            {
                ShellVisibilityChanged?.Invoke();
            }
        }
    }

    /// <summary>Raised when <see cref="IsShellVisible"/> changes.</summary>
    public event Action? ShellVisibilityChanged;

    private bool _isMobileOpen;
    /// <summary>Whether the sidebar drawer of the narrow layout is open.</summary>
    public bool IsMobileOpen
    {
        get => _isMobileOpen;
        private set => SetProperty(ref _isMobileOpen, value);
    }

    public void OpenMobileSidebar() => IsMobileOpen = true;

    public void CloseMobileSidebar() => IsMobileOpen = false;

    public void ToggleMobileSidebar() => IsMobileOpen = !IsMobileOpen;

    private bool _isLangDropdownOpen;
    public bool IsLangDropdownOpen
    {
        get => _isLangDropdownOpen;
        set => SetProperty(ref _isLangDropdownOpen, value);
    }

    public bool HasSelectedEvent => _eventManagement.CurrentEvent is not null;

    /// <summary>
    /// Registered run modes by Order. Read once on first use, because each mode decides its action
    /// when it is first resolved.
    /// </summary>
    public IReadOnlyList<RunModeInfo> RunModes =>
        _runModes ??= _services.GetServices<RunModeInfo>().OrderBy(m => m.Order).ToList();

    public string RunModeTitle(RunModeInfo mode) => _l10n.Text(mode.TitleKey, mode.Resource);

    public string RunModeDescription(RunModeInfo mode) => _l10n.Text(mode.DescriptionKey, mode.Resource);

    /// <summary>Runs the mode's action; a mode without one starts the booth application.</summary>
    public async Task StartRunModeAsync(RunModeInfo mode)
    {
        if (mode.Action is not null)
        {
            await mode.Action();
            return;
        }

        var navigation = _services.GetService<ISecureNavigationService>();
        if (navigation is not null)
        {
            await navigation.NavigateToMainApplicationAsync();
        }
    }

    /// <summary>
    /// Starts the registered mode with this id. False when no event is selected or no mode has the
    /// id.
    /// </summary>
    public async Task<bool> StartRunModeByIdAsync(string modeId)
    {
        if (!HasSelectedEvent)
        {
            return false;
        }

        var mode = RunModes.FirstOrDefault(m => string.Equals(m.Id, modeId, StringComparison.Ordinal));
        if (mode is null)
        {
            return false;
        }

        await StartRunModeAsync(mode);
        return true;
    }

    private IReadOnlyList<NavSection> _groupedNavItems = Array.Empty<NavSection>();
    /// <summary>Sidebar entries by section, as of the last <see cref="BuildGroupedNavItems"/>.</summary>
    public IReadOnlyList<NavSection> GroupedNavItems
    {
        get => _groupedNavItems;
        private set => SetProperty(ref _groupedNavItems, value);
    }

    /// <summary>
    /// Rebuilds the sidebar from the registered sub-pages: pages whose condition says hidden, and
    /// pages that need an event while none is selected, are left out. Sections keep the order in
    /// which their first page was registered; the dashboard is not listed (the logo opens it).
    /// </summary>
    public void BuildGroupedNavItems()
    {
        var hasEvent = HasSelectedEvent;
        var sections = new List<NavSection>();
        foreach (var page in SettingsPageViewModel.SettingsSubPageInfos.ToArray())
        {
            if (string.Equals(page.Id, "dashboard", StringComparison.OrdinalIgnoreCase))
                continue;
            if (page.IsDependendOnEventSelected && !hasEvent)
                continue;
            if (page.IsVisibleCondition is not null && !page.IsVisibleCondition())
                continue;

            var label = page.SectionGroup ?? string.Empty;
            var section = sections.FirstOrDefault(s => s.Label == label);
            if (section is null)
            {
                section = new NavSection(label, new List<SettingsSubPageInfo>());
                sections.Add(section);
            }
            section.Items.Add(page);
        }

        GroupedNavItems = sections;
    }

    private void OnCurrentEventChanged(object? sender, EventLocalEntity? e)
    {
        BuildGroupedNavItems();
        OnPropertyChanged(nameof(HasSelectedEvent));
    }
}
