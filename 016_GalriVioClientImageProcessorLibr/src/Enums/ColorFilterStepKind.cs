namespace GalriVio.Client.ImageProcessorLibrary.Enums;

/// <summary>
/// Enumeration of color filter operations applied to an image.
/// </summary>
public enum ColorFilterStepKind
{
    /// <summary>
    /// Apply a color matrix transformation.
    /// </summary>
    Matrix = 0,

    /// <summary>
    /// Apply a contrast adjustment.
    /// </summary>
    Contrast = 1,

    /// <summary>
    /// Invert all colors in the image.
    /// </summary>
    Invert = 2
}
