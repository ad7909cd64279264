/*
 * Bit flags for barcode symbologies, combinable into one mask.
 */
namespace GalriVio.Client.BarcodeLibrary.Enums;

[Flags]
public enum BarcodeKind
{
    None = 0,
    Qr = 1 << 0,
    Code128 = 1 << 1,
    Code39 = 1 << 2,
    Ean13 = 1 << 3,
    Ean8 = 1 << 4,
    UpcA = 1 << 5,
    UpcE = 1 << 6,
    DataMatrix = 1 << 7,
    Other = 1 << 30,
    /// <summary>
    /// Combines every named kind except None and Other.
    /// </summary>
    Default = Qr | Code128 | Code39 | Ean13 | Ean8 | UpcA | UpcE | DataMatrix,
}
