/*
 * Op record holding an image path, its rectangle, a display mode and TplW, TplH values.
 */
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

public sealed record OverlayImageOp(string ImagePath, int X, int Y, int W, int H,
    MediaDisplayMode Mode, int TplW, int TplH) : Op;
