namespace GalriVio.Client.PrintLibrary.Interfaces;

/// <summary>
/// The two pipes of a PixCut connection: JSON control requests and replies, and the chunked
/// job data upload.
/// </summary>
public enum PixCutChannel
{
    Control,
    Data,
}
