/*
 * Output orientation choice; Portrait is 0, so it is the default for unset fields.
 */
namespace GalriVio.Client.SettingsLibrary.Enums;

public enum OutputOrientation
{
    Portrait,
    Landscape,
    Both
}
