namespace GalriVio.Client.InAppLibrary.Interfaces;

/// <summary>
/// Navigation for the shared kiosk sharing tools.
/// </summary>
public interface ISharingNavigator
{
    void NavigateTo(string route);
    /// <summary>
    /// Lets callers check a route, such as SharingRoutes.Gallery, before NavigateTo.
    /// </summary>
    bool CanNavigateTo(string route);
}
