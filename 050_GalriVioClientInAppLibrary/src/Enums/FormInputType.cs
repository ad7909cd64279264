/*
 * Fixed-value enumeration of input channels: phone, WhatsApp, email, print and QR.
 */
namespace GalriVio.Client.InAppLibrary.Enums
{
    public enum FormInputType
    {
        PhoneNumber = 0,
        WhatsApp = 1,
        Email = 2,
        Print = 3,
        QR = 4
    }
}
