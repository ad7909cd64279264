/*
 * Encodes text as a QR code and returns it as PNG bytes in the chosen colours.
 */
using System.Drawing;
using QRCoder;

namespace GalriVio.Client.BarcodeLibrary.Services;

public static class BarcodeGenerator
{
    public static byte[] GenerateQrPng(string content, Color foregroundColor, Color backgroundColor)
    {
        ArgumentNullException.ThrowIfNull(content);

        using var qrGenerator = new QRCodeGenerator();
        using var qrCodeData = qrGenerator.CreateQrCode(content, QRCodeGenerator.ECCLevel.L);
        var pngQrCode = new PngByteQRCode(qrCodeData);
        // Each QR module is drawn as a 40-by-40 pixel square.
        return pngQrCode.GetGraphic(40, foregroundColor, backgroundColor);
    }
}
