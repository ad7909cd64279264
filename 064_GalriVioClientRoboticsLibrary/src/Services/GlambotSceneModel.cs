namespace GalriVio.Client.RoboticsLibrary.Services;

/// <summary>
/// 3D önizlemeye gönderilen robot modeli: kök linkten flanşa sıralı linkler.
/// </summary>
public sealed class GlambotSceneModel
{
    public string Key { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public int JointCount { get; init; }
    public IReadOnlyList<GlambotSceneLink> Links { get; init; } = Array.Empty<GlambotSceneLink>();
}
