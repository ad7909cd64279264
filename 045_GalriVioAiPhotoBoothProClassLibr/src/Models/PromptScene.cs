namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models
{
    /// <summary>
    /// Scene choice of the interactive prompt form; its name goes into the prompt, None adds nothing.
    /// </summary>
    public enum PromptScene
    {
        None,
        Beach,
        City,
        Forest,
        Mountains,
        Studio,
        Party,
    }
}
