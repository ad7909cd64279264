/*
 * Immutable result of one scan: decoded text, its symbology and raw bytes.
 */
using GalriVio.Client.BarcodeLibrary.Enums;

namespace GalriVio.Client.BarcodeLibrary.Models;

public sealed record BarcodeScanResult(
    string Value,
    BarcodeKind Kind,
    byte[] RawBytes);
