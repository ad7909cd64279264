namespace GalriVio.Client.PaymentLibrary.Constants;

/// <summary>
/// Values of the "PaymentProvider" setting.
/// </summary>
public static class PaymentProviders
{
    /// <summary>Payments taken through the GalriVio platform (the project's own payment API).</summary>
    public const string GalriVio = "GalriVio";

    /// <summary>
    /// True when the setting names the GalriVio platform (case is ignored); anything else, blank
    /// included, is Stripe.
    /// </summary>
    public static bool IsGalriVio(string? provider) =>
        string.Equals(provider, GalriVio, StringComparison.OrdinalIgnoreCase);
}
