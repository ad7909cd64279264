/*
 * Fill kind (solid or gradient) and gradient shape (linear or radial) for color settings.
 */
namespace GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

public enum ColorFillType
{
    Solid = 0,
    Gradient = 1
}

public enum ColorGradientType
{
    Linear = 0,
    Radial = 1
}
