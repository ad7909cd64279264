namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Eski (Abstractions 3.0 öncesi) yerleşik hareket türleri.
/// </summary>
public enum MovementType
{
    HalfCircle,
    ZigZag,
    Circle,
    ZoomIn,
    HalfCircleReverse,
    Portrait,
    PortraitTers,
    Landscape,
    LandscapeTers,
}
