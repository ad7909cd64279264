using GalriVio.Client.ImageProcessorLibrary.Enums;

namespace GalriVio.Client.ImageProcessorLibrary.Models;

/// <summary>
/// One step in a color filter pipeline. Matrix steps carry their 5x4 color matrix in
/// <see cref="Matrix"/>; Contrast steps carry their <see cref="Amount"/>; Invert steps
/// carry only <see cref="Kind"/>.
/// </summary>
public sealed record ColorFilterStep(
    ColorFilterStepKind Kind,
    float[]?            Matrix  = null,  // required when Kind == ColorFilterStepKind.Matrix; ignored otherwise
    float               Amount  = 1f);   // used by Contrast; ignored otherwise
