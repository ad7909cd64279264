/*
 * Re-exposes the foundation media helper in this namespace, and its Instance property returns the
 * base class's shared instance.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

public class BlazorMediaHelperService(FileTypeMauiMapper fileTypeMauiMapper, IAuthReadOnly auth) : GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService(fileTypeMauiMapper, auth)
{
    /// <summary>
    /// This returns the base type's Instance, not an object of this subclass.
    /// </summary>
    public new static GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService Instance
        => GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services.BlazorMediaHelperService.Instance;
}
