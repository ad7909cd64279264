namespace GalriVio.InAppLibrary.Core.Constants;

/// <summary>
/// Setting keys of the sharing screen.
/// </summary>
public static class SharingScreenKeys
{
}
