using GalriVio.Client.AuthLibrary.Enums;

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A page of the settings navigation. Libraries register their pages with
/// RegisterDynamicSubPage; the settings shell groups them by <see cref="SectionGroup"/>.
/// </summary>
public class SettingsSubPageInfo
{
    /// <summary>Page id, also the route the navigation opens ("events" opens "/events").</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Page title shown in the page header.</summary>
    public string? Title { get; set; }

    /// <summary>Page description shown under the title.</summary>
    public string? Description { get; set; }

    /// <summary>Name shown in the navigation.</summary>
    public string? Name { get; set; }

    public string? IconSource { get; set; }

    public string? SelectedIconSource { get; set; }

    /// <summary>Inline SVG icon, used by pages without an image icon.</summary>
    public string? SvgIcon { get; set; }

    public string? LinkText { get; set; }

    public string? LinkUrl { get; set; }

    /// <summary>MAUI view of the page; null for pages that are Blazor routes only.</summary>
    public Type? SubPageType { get; set; }

    /// <summary>View model bound to <see cref="SubPageType"/>; null binds none.</summary>
    public Type? ViewModelType { get; set; }

    /// <summary>Licence features the page needs; empty needs none.</summary>
    public List<LicenseFeature> RequiredFeatures { get; set; } = new();

    /// <summary>Whether the page is offered only while an event is selected.</summary>
    public bool IsDependendOnEventSelected { get; set; }

    /// <summary>Whether the page is offered only while the device is online.</summary>
    public bool IsDependendOnInternetSelected { get; set; }

    /// <summary>Navigation section ("Manage", "Design", "Run", "System"); empty is the top group.</summary>
    public string SectionGroup { get; set; } = string.Empty;

    /// <summary>Asked each time the navigation is built; null is always visible.</summary>
    public Func<bool>? IsVisibleCondition { get; set; }
}
