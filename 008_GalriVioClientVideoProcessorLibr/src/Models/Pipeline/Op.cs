/*
 * Defines an abstract Op record and sealed record subtypes, each holding the parameters of one
 * video operation (resizing, trimming, looping, speed changes, rewinding or text overlay), so each
 * instance is a value with compiler-generated equality.
 */
using System.Collections.Generic;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline
{
    public abstract record Op;
    public sealed record ResizeOp(int MaxW, int MaxH) : Op;
    public sealed record TrimToDurationOp(double MaxDurationSec) : Op;
    public sealed record LoopToDurationOp(double TargetSec) : Op;
    public sealed record BoomerangOp() : Op;
    public sealed record SegmentSpeedOp(double StartSec, double EndSec, double VideoLenSec, double Factor) : Op;
    /// <summary>
    /// Record equality compares Segments by reference, so two ops whose lists hold equal items are
    /// still unequal.
    /// </summary>
    public sealed record SegmentSpeedsOp(IReadOnlyList<SpeedSegment> Segments, double VideoLenSec) : Op;
    public sealed record RewindSegmentOp(double ForwardUntilSec, double RewindToSec, double VideoLenSec) : Op;
    public sealed record OverlayTextOp(
        string Text,
        int X, int Y, int W, int H,
        string FontFamily,
        double FontSize,
        FontWeightType Weight,
        string? Color,
        TextAlignType Align) : Op;
}
