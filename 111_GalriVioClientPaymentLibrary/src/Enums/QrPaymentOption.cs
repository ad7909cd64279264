namespace GalriVio.Client.PaymentLibrary.Enums;

/// <summary>
/// Whether guests are asked to pay (the "QrPaymentActive" setting). Stored by name; Disabled is
/// value 0, so an unset value reads as not active.
/// </summary>
public enum QrPaymentOption
{
    Disabled,
    Enabled
}
