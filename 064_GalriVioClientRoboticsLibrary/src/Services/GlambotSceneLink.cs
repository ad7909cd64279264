namespace GalriVio.Client.RoboticsLibrary.Services;

/// <summary>
/// Modelin bir linki: mesh'i olup olmadığı, linkin kendi çerçevesindeki görsel dönüşümü
/// (<see cref="GlambotScenePlanner.PoseFrame"/> ile aynı 12 sayılık biçim) ve rengi.
/// </summary>
public sealed class GlambotSceneLink
{
    public string Name { get; init; } = string.Empty;
    public bool HasMesh { get; init; }
    public double[]? VisualOrigin { get; init; }
    public double[]? ColorRgba { get; init; }
}
