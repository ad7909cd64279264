/*
 * Holds one compile-time constant for the line-art effect; referencing assemblies embed its value.
 */
namespace GalriVio.Client.SketchVideoLibrary.Constants
{
    public static class SketchVideoDefaults
    {
        public const string LineArtEffectCloudId = "6a99fec65e28762bcc5eb1ea";
    }
}
