namespace GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;

using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using GalriVio.Client.RevenueCatLibrary.Enums;

/// <summary>
/// Service for managing paywall display and subscription management.
/// </summary>
public interface IPaywallService
{
    /// <summary>
    /// Shows the subscription paywall. If targetPlan is specified, pre-selects that plan.
    /// </summary>
    /// <param name="targetPlan">Optional target plan to pre-select.</param>
    Task ShowSubscriptionPaywallAsync(string? targetPlan = null);

    /// <summary>
    /// Shows the credits paywall.
    /// </summary>
    Task ShowCreditsPaywallAsync();

    /// <summary>
    /// Shows the subscription management page.
    /// </summary>
    Task ShowManageSubscriptionAsync();

    /// <summary>
    /// Shows the subscription management page inside an in-app WebView.
    /// </summary>
    Task ShowManageSubscriptionWebViewAsync();

    /// <summary>
    /// Opens a signed link for <paramref name="target"/> in an in-app WebView.
    /// </summary>
    Task ShowSignedLinkWebViewAsync(
        string target,
        string title = "GalriVio");

    /// <summary>
    /// Starts the refund request flow and returns the resulting status.
    /// </summary>
    Task<RefundRequestStatus> ShowRefundRequestAsync();

    /// <summary>
    /// Returns the subscription renewal state.
    /// </summary>
    Task<SubscriptionRenewalState> GetSubscriptionRenewalStateAsync();

    /// <summary>
    /// Raised when a purchase or restore has started processing.
    /// </summary>
    event EventHandler? PurchaseProcessingStarted;

    /// <summary>
    /// Event raised when the paywall is completed.
    /// </summary>
    event EventHandler? PaywallCompleted;

    /// <summary>
    /// Event raised when the paywall is dismissed.
    /// </summary>
    event EventHandler? PaywallDismissed;
}
