namespace GalriVio.RoboticsLibrary.Core.Constants;

/// <summary>
/// Setting keys of the robotics feature.
/// </summary>
public static class RoboticsSettingsKeys
{
    /// <summary>Seçili robotun değeri (ör. "nova5"); kullanıcı tercihi.</summary>
    public const string SelectedRobot = "SelectedRobot";

    /// <summary>Robot adresinin dört parçası; sonuna parçanın sırası (1'den) eklenir: RobotIpAddress1…4 ("192", "168", "5", "1").</summary>
    public const string RobotIpAddressPrefix = "RobotIpAddress";

    /// <summary>Klasik hareketlerde taban eklemine (J1) eklenen ince ayar (derece).</summary>
    public const string RobotMovementOffset = "RobotMovementOffset";

    /// <summary>Etkinliğin kendi hareket tablosu (JSON).</summary>
    public const string GlambotMovementTable = "GlambotMovementTable";

    /// <summary>Klasik hareketin düzenlenmiş noktaları; sonuna hareketin adı eklenir.</summary>
    public const string GlambotWaypointsPrefix = "GlambotWaypoints";
}
