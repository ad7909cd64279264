namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models
{
    /// <summary>
    /// Colour choice of the interactive prompt form; its name goes into the prompt, None adds nothing.
    /// </summary>
    public enum PromptColor
    {
        None,
        Red,
        Orange,
        Yellow,
        Green,
        Blue,
        Purple,
    }
}
