/*
 * Holds one constant key; it is lowercase, unlike the layer key.
 */
namespace GalriVio.VideoToAiVideoLibrary.Core;

public static class VideoToAiVideoTransformerResult
{
    public const string Key = "videotoaivideo";
}
