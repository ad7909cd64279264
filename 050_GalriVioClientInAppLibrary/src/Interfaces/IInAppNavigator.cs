namespace GalriVio.Client.InAppLibrary.Interfaces;

/// <summary>
/// App-level dashboard navigation, provided by the host app.
/// </summary>
public interface IInAppNavigator
{
    /// <summary>Navigates the app to the dashboard route.</summary>
    void NavigateToDashboard();
}
