namespace GalriVio.AiMotionVideoLibrary.Core
{
    /// <summary>
    /// Layer type key identifying AI Motion Video layers in the video transformer pipeline.
    /// </summary>
    public static class AiMotionVideoLayerType
    {
        /// <summary>
        /// Differs from AiMotionVideoTransformerResult.Key. The two strings are not
        /// interchangeable.
        /// </summary>
        public const string Key = "AiVideo";
    }
}
