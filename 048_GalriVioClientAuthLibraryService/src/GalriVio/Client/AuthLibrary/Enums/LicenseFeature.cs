namespace GalriVio.Client.AuthLibrary.Enums
{
    /// <summary>
    /// Licence features a settings page can require; each stands for a plan feature key.
    /// </summary>
    public enum LicenseFeature
    {
        WhitelabelingManagement,
        AiBackgroundCreator,
    }
}
