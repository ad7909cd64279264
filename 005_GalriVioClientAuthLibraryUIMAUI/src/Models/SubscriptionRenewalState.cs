using System;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Models;

/// <summary>
/// Subscription renewal state: whether a subscription is active, whether it will renew,
/// and when it expires.
/// </summary>
public sealed record SubscriptionRenewalState(
    bool IsActive,
    bool WillRenew,
    DateTime? ExpirationDate);
