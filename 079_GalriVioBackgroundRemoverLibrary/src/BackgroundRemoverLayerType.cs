/*
 * Holds the single key string that names the background-removal layer type.
 */
namespace GalriVio.BackgroundRemoverLibrary.Core
{
    public static class BackgroundRemoverLayerType
    {
        public const string Key = "BgRemoval";
    }
}
