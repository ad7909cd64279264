/*
 * Holds the single key string used for the background-remover transformer result.
 */
namespace GalriVio.BackgroundRemoverLibrary.Core
{
    public static class BackgroundRemoverTransformerResult
    {
        public const string Key = "backgroundremover";
    }
}
