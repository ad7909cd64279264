namespace GalriVio.Client.PaymentLibrary.Enums;

/// <summary>
/// Why the last Stripe Connect authorization failed. The settings page shows the text of the
/// key "StripeConnectError_{member name}", so a renamed member needs a renamed key.
/// </summary>
public enum StripeConnectErrorCode
{
    None,
    ConnectNotEnabled,
    InvalidAuthorizationCode,
    Network,
    TestLiveModeMismatch,
    Unknown
}
