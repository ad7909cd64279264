/*
 * Adjustable workcell distance settings named in millimetres for people, floor, pedestal, camera
 * and self-collision margin, with defaults; PedestalHeightMm stays null unless set.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

public sealed class WorkcellLimits
{
    public double MinPersonDistanceMm { get; set; } = 500;
    public double PersonDistanceWarningMm { get; set; } = 600;
    public double MinFloorClearanceMm { get; set; } = 150;

    public double? PedestalHeightMm { get; set; }
    public double PedestalRadiusMm { get; set; } = 250;
    public double PedestalClearanceMm { get; set; } = 100;

    public double CameraRadiusMm { get; set; } = 45;
    public double CameraMountOffsetMm { get; set; }
    public double CameraFrontMm { get; set; } = 320;
    public double CameraBackMm { get; set; }

    public double SelfCollisionMarginMm { get; set; } = 10;
}
