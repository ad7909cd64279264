namespace GalriVio.AiPhotoBoothProClassLibrary.Enums
{
    /// <summary>
    /// Icons of a session-button layer: the built-in ones, or the custom ones the user picked.
    /// </summary>
    public enum SessionButtonsIcon
    {
        UseDefault,
        UseCustom,
    }
}
