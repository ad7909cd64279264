namespace GalriVio.SettingsLibrary.Core.Constants;

/// <summary>
/// Setting keys shared by every app, grouped by the settings screen they belong to.
/// </summary>
public static class SettingsBaseKeys
{
    public static class ScreenSettings
    {
        /// <summary>
        /// The stored key text; settings saved under it keep working only while it is unchanged.
        /// </summary>
        public const string ShowNoInternetBadge = "ShowNoInternetBadge";
    }
}
