/*
 * Holds the relative route strings for starting a background-removal run and for fetching its
 * result.
 */
namespace GalriVio.BackgroundRemoverLibrary.Core;

public static class BackgroundRemoverEndPoints
{
    public const string GenerateResult = "backgroundremover/generateresult";
    public const string GetResult = "backgroundremover/getresult";
}
