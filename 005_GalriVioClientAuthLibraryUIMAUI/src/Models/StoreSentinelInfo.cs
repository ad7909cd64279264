namespace GalriVio.Client.AuthLibrary.UI.MAUI.Models;

/// <summary>
/// Payment gateway, store and subscription id of the signed-in account.
/// </summary>
public sealed record StoreSentinelInfo(string? Gateway, string? Store, string? SubscriptionId);
