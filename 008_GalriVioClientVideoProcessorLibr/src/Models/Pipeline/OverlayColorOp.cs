
/*
 * Op record pairing a hex color string with an X, Y, W, H rectangle.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

public sealed record OverlayColorOp(string Hex, int X, int Y, int W, int H) : Op;
