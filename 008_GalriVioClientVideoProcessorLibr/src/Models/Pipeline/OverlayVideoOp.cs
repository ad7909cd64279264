/*
 * Op record for an overlay video with its rectangle, display mode, optional chroma key and
 * optional color filter.
 */
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

/// <summary>
/// Chroma key given as a color string and an integer threshold.
/// </summary>
public sealed record ChromaKeySpec(string Color, int Threshold);

public sealed record OverlayVideoOp(
    string OverlayPath,
    int X, int Y, int W, int H,
    MediaDisplayMode Mode,
    ChromaKeySpec? ChromaKey,
    string? ColorFilter = null) : Op;
