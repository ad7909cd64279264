using GalriVio.Client.PaymentLibrary.Models;

namespace GalriVio.Client.PaymentLibrary.Services;

/// <summary>
/// The one door through which a test may give the Stripe stand-ins (<see cref="PaymentService"/>,
/// <see cref="StripeTerminalService"/>) other answers than the unpaid ones. The program never
/// calls it; no setting or start-up path reaches it.
/// </summary>
public static class StripeStandInTesting
{
    private static readonly object _lock = new();
    private static string? _checkoutUrl;
    private static bool _paymentsComplete;
    private static IReadOnlyList<TerminalReaderResult> _readers = [];

    internal static string? CheckoutUrl
    {
        get { lock (_lock) return _checkoutUrl; }
    }

    internal static bool PaymentsComplete
    {
        get { lock (_lock) return _paymentsComplete; }
    }

    internal static IReadOnlyList<TerminalReaderResult> Readers
    {
        get { lock (_lock) return _readers; }
    }

    /// <summary>For a test: the link a QR checkout is opened with (none: no checkout opens).</summary>
    public static void SetCheckoutUrl(string? url)
    {
        lock (_lock) _checkoutUrl = url;
    }

    /// <summary>For a test: whether checkouts and reader payments end paid.</summary>
    public static void SetPaymentsComplete(bool complete)
    {
        lock (_lock) _paymentsComplete = complete;
    }

    /// <summary>For a test: the card readers the account has.</summary>
    public static void SetReaders(IEnumerable<TerminalReaderResult> readers)
    {
        lock (_lock) _readers = readers.ToList();
    }

    /// <summary>Back to the unpaid answers.</summary>
    public static void Reset()
    {
        lock (_lock)
        {
            _checkoutUrl = null;
            _paymentsComplete = false;
            _readers = [];
        }
    }
}
