namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models
{
    /// <summary>
    /// Weather choice of the interactive prompt form; its name goes into the prompt, None adds nothing.
    /// </summary>
    public enum PromptWeather
    {
        None,
        Sunny,
        Cloudy,
        Rainy,
        Snowy,
        Foggy,
        Stormy,
    }
}
