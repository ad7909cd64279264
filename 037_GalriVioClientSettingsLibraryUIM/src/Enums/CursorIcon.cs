namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;

/// <summary>Mouse cursor shown over a view (Windows only).</summary>
public enum CursorIcon
{
    Arrow,
    Hand,
    IBeam,
    Cross,
    Move,
    Wait,
    SizeNWSE,
    SizeNESW
}
