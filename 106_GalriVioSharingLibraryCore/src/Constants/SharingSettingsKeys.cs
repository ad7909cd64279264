namespace GalriVio.SharingLibrary.Core.Constants;

/// <summary>
/// Setting keys of the sharing feature.
/// </summary>
public static class SharingSettingsKeys
{
}
