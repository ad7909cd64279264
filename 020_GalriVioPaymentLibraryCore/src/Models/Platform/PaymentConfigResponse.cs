/*
 * Payment configuration result holding an Enabled flag, one entry per supported currency, and a
 * commission rate.
 */
using System.Net;
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentConfigResponse : PaymentResponseBase
{
    public bool Enabled { get; set; }
    public List<PaymentCurrencyConfig> Currencies { get; set; } = new List<PaymentCurrencyConfig>();
    /// <summary>
    /// A decimal, so a fractional rate such as 2.5 is held exactly.
    /// </summary>
    public decimal CommissionPercent { get; set; }

    public PaymentConfigResponse()
    {
    }

    public PaymentConfigResponse(PaymentResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(resultCode, statusCode, dtStart, message)
    {
    }
}
