namespace GalriVio.EmailServiceLibrary.Core.Constants;

/// <summary>
/// Setting keys of the email sharing feature.
/// </summary>
public static class EmailSettingsKeys
{
}
