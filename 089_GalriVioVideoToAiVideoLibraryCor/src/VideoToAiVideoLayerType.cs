/*
 * Holds one constant key string, built into each caller's code.
 */
namespace GalriVio.VideoToAiVideoLibrary.Core;

public static class VideoToAiVideoLayerType
{
    public const string Key = "VideoToAiVideo";
}
