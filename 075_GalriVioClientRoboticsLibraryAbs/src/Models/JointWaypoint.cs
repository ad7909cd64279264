namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Bir hareketin tek adımı: eklem açıları (derece) ve o noktaya gidişin hız/ivme/bekleme
/// ayarları. <see cref="Joints"/> null ise adım yalnız <see cref="DwellMs"/> kadar bekler.
/// </summary>
public sealed class JointWaypoint
{
    public JointWaypoint()
    {
    }

    /// <param name="speedJ">Eklem hızı (%1-100); null ise kontrolcünün varsayılanı.</param>
    /// <param name="accJ">Eklem ivmesi (%1-100); null ise kontrolcünün varsayılanı.</param>
    /// <param name="dwellMs">Noktaya varınca bekleme (ms).</param>
    public JointWaypoint(double[]? joints, int? speedJ = null, int? accJ = null, int dwellMs = 0)
    {
        Joints = joints;
        SpeedJ = speedJ;
        AccJ = accJ;
        DwellMs = dwellMs;
    }

    /// <summary>Eklem açıları (derece); null bir bekleme adımıdır.</summary>
    public double[]? Joints { get; set; }
    public int? SpeedJ { get; set; }
    public int? AccJ { get; set; }
    public int DwellMs { get; set; }
    /// <summary>Zaman tabanlı yürütmede bir önceki noktadan buraya varış süresi (ms).</summary>
    public int? DurationMs { get; set; }
    /// <summary>Köşe yumuşatma oranı (%0-100); null ise varsayılan.</summary>
    public int? Cp { get; set; }
    /// <summary>Bu noktadaki kamera dönüşü (derece); null ise hareketin/etkinliğin değeri.</summary>
    public double? CameraRollDeg { get; set; }

    /// <summary>
    /// Every field is copied and the joint array is cloned, so edits to the copy do not reach this
    /// waypoint.
    /// </summary>
    public JointWaypoint Clone() => new()
    {
        Joints = (double[]?)Joints?.Clone(),
        SpeedJ = SpeedJ,
        AccJ = AccJ,
        DwellMs = DwellMs,
        DurationMs = DurationMs,
        Cp = Cp,
        CameraRollDeg = CameraRollDeg,
    };
}
