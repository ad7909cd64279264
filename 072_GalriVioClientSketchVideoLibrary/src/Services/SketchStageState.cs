using System;
using System.Collections.Generic;

namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Services;

/// <summary>Sahnenin aşaması.</summary>
public enum SketchStagePhase
{
    Hidden,
    /// <summary>Ham foto gösterilir; çizgiler bekleniyor.</summary>
    Preparing,
    /// <summary>Çizgiler animasyonla çizilir.</summary>
    Strokes,
    /// <summary>Final video oynar.</summary>
    Video
}

/// <summary>Tek stroke: path "d"si (birim uzayına ölçekli/merkezli) + uzunluk (stroke-dasharray).</summary>
public sealed record SketchStageStroke(string D, double Length);

/// <summary>
/// Sahnenin anlık durumu — <c>SketchRevealStage</c> tarafından yayınlanır, overlay dinler.
/// </summary>
public sealed record SketchStageState(
    SketchStagePhase Phase,
    int SessionLocalId,
    string? PhotoUrl,
    double FrameWidth,
    double FrameHeight,
    IReadOnlyList<SketchStageStroke> Strokes,
    string? VideoUrl)
{
    /// <summary>
    /// Id 0 never matches a session, since Open rejects ids ≤ 0. The frame defaults to 101.6×152.4,
    /// a 2:3 ratio.
    /// </summary>
    public static readonly SketchStageState Hidden = new(SketchStagePhase.Hidden, 0, null,
        SketchRevealStage.UnitWidth, SketchRevealStage.UnitWidth * 1.5, Array.Empty<SketchStageStroke>(), null);
}
