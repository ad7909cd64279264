namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

/// <summary>
/// Verilen renk ve eşik değeriyle chroma key uygulayan op.
/// </summary>
public sealed record ChromaKeyImageOp(
    string ChromaKeyColor,
    int Threshold) : Op;
