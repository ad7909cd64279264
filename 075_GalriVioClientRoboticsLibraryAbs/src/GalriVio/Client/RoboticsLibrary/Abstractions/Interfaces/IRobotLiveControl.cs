namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Canlı eklem kontrolü (jog) destekleyen sürücüler.
/// </summary>
public interface IRobotLiveControl
{
    /// <summary>Tek eklemi <paramref name="deltaDeg"/> kadar oynatır; ulaşılan eklemleri döner.</summary>
    Task<double[]> JogJointAsync(int jointIndex, double deltaDeg, int speedPercent = 15, CancellationToken cancellationToken = default);

    Task StopJogAsync();

    Task<bool> StopAsync(CancellationToken cancellationToken = default);
}
