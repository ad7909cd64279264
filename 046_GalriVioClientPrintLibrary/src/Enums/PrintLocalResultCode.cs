namespace GalriVio.Client.PrintLibrary.Enums;

/// <summary>
/// Outcome of handing one image to a local printer.
/// </summary>
public enum PrintLocalResultCode
{
    Ok,
    NoImageData,
    UnknownError,
}
