namespace GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Interface for pages that can create a paywall page.
/// </summary>
public interface IPaywallPageContainer
{
    /// <summary>
    /// Gets the paywall page type to instantiate.
    /// </summary>
    Type GetPaywallPageType();
}
