/*
 * Holds init-only render settings with defaults. The service reads only Fps itself, using a fresh
 * instance when none is given, and hands the whole object to the frame renderer.
 */
namespace GalriVio.Client.SketchVideoLibrary.Models
{
    public sealed class SketchVideoRenderOptions
    {
        public int Fps { get; init; } = 30;
        public double DrawSeconds { get; init; } = 5.5;
        public double ColorSeconds { get; init; } = 3.5;
        public double HoldSeconds { get; init; } = 1.8;
        public double BrushRatio { get; init; } = 0.045;
        public double ColorBrushRatio { get; init; } = 0.16; // "Boyanıyor" fırçası
        public double FeatherRatio { get; init; } = 0.09;
        public bool ShowPen { get; init; } = true;
        public string PenColor { get; init; } = "#8040F0";
        public string PaperColor { get; init; } = "#FBF8F2";
    }
}
