namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Services;

/// <summary>
/// Yuz perspektifinden cizim icin bir cizgi: yuz olcusunde (merkezi orijin), <see cref="PathData"/> SVG path metni.
/// <see cref="Length"/> cizim/silme animasyonunun suresini orantilar.
/// </summary>
public sealed record SketchStageStroke(string PathData, double Length);
