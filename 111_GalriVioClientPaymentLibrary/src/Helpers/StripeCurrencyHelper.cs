namespace GalriVio.Client.PaymentLibrary.Helpers;

/// <summary>
/// Turns amounts into the smallest currency unit that Stripe charges in.
/// </summary>
public static class StripeCurrencyHelper
{
    /// <summary>Currencies that Stripe charges in whole units (no minor unit).</summary>
    private static readonly HashSet<string> ZeroDecimal = new(StringComparer.OrdinalIgnoreCase)
    {
        "bif", "clp", "djf", "gnf", "jpy", "kmf", "krw", "mga", "pyg", "rwf", "ugx", "vnd", "vuv", "xaf", "xof", "xpf",
    };

    /// <summary>Currencies with three decimals; Stripe wants their last digit to be 0.</summary>
    private static readonly HashSet<string> ThreeDecimal = new(StringComparer.OrdinalIgnoreCase)
    {
        "bhd", "jod", "kwd", "omr", "tnd",
    };

    /// <summary>
    /// 12.50 usd gives 1250, 500 jpy gives 500, 1.235 kwd gives 1240. Halves round away from zero.
    /// </summary>
    public static long ToMinorUnits(decimal amount, string currency)
    {
        var code = currency?.Trim() ?? string.Empty;
        if (ZeroDecimal.Contains(code))
            return (long)Math.Round(amount, MidpointRounding.AwayFromZero);
        if (ThreeDecimal.Contains(code))
            return (long)Math.Round(amount * 100m, MidpointRounding.AwayFromZero) * 10;
        return (long)Math.Round(amount * 100m, MidpointRounding.AwayFromZero);
    }
}
