/*
 * Relative route strings for the payment API: four Stripe Connect routes and nine routes under
 * payments/. The card-reader calls are nested under payments/terminal.
 */
namespace GalriVio.PaymentLibrary.Core;

public static class PaymentEndpoints
{
    /// <summary>
    /// These four routes match the four IPaymentApiClient methods one to one by name.
    /// </summary>
    public const string StripeConnectAuthorizeUrl = "stripe/connect/authorize-url";
    public const string StripeConnectExchangeToken = "stripe/connect/exchange-token";
    public const string StripeConnectDeauthorize = "stripe/connect/deauthorize";
    public const string StripeTestConnection = "stripe/test-connection";

    /// <summary>
    /// Each route below has a request or response model in Models/Platform; for example,
    /// payments/terminal/process goes with PaymentTerminalProcessRequest and
    /// PaymentTerminalProcessResponse.
    /// </summary>
    public const string PaymentsConfig = "payments/config";
    public const string PaymentsCheckoutCreate = "payments/checkout/create";
    public const string PaymentsStatus = "payments/status";
    public const string PaymentsCancel = "payments/cancel";
    public const string PaymentsTerminalReadersRegister = "payments/terminal/readers/register";
    public const string PaymentsTerminalReadersList = "payments/terminal/readers/list";
    public const string PaymentsTerminalProcess = "payments/terminal/process";
    public const string PaymentsTerminalCancelAction = "payments/terminal/cancel-action";
    public const string PaymentsTerminalTestPresent = "payments/terminal/test/present";
}
