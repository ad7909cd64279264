namespace GalriVio.AiPhotoBoothProClassLibrary.Enums
{
    /// <summary>
    /// Aspect ratio of an advanced template's canvas (AdvanceTemplateSize gives the pixel size).
    /// </summary>
    public enum AdvanceSizeType
    {
        Ratio16x9,
        Ratio9x16,
        Ratio16x10,
        Ratio10x16,
        Ratio3x2,
        Ratio2x3,
        Ratio4x3,
        Ratio3x4,
        Ratio5x4,
        Ratio4x5,
    }
}
