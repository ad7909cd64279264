/*
 * Exposes one string constant, Key, whose value differs from the layer-type key.
 */
namespace GalriVio.AiMotionVideoLibrary.Core
{
    public static class AiMotionVideoTransformerResult
    {
        public const string Key = "aimotionvideo";
    }
}
