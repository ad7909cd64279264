using GalriVio.Client.AiEffectLibrary.Models.Entities;
using System;

namespace GalriVio.Client.SketchVideoLibrary.Models;

/// <summary>
/// Eskiz videosunun taban çizgisini üreten line-art AI efekti için ayarlar
/// (efektin bulut kimliği, en-boy oranı, zaman aşımı).
/// </summary>
public sealed class LineArtAiOptions
{
    public required string EffectCloudId { get; init; }
    /// <summary>
    /// Width-to-height ratio. The defaults give 2:3, a portrait shape.
    /// </summary>
    public double AspectWidth { get; init; } = 2;
    public double AspectHeight { get; init; } = 3;
    /// <summary>
    /// The default is five minutes.
    /// </summary>
    public TimeSpan Timeout { get; init; } = TimeSpan.FromSeconds(300);
}
