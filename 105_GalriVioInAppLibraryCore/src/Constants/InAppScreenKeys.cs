namespace GalriVio.InAppLibrary.Core.Constants;

/// <summary>
/// Setting keys of the in-app screens.
/// </summary>
public static class InAppScreenKeys
{
}
