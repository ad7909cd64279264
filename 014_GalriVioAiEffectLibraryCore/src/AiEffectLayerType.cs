/*
 * Holds the constant layer-type key string used for effect layers.
 */
namespace GalriVio.AiEffectLibrary.Core;

public static class AiEffectLayerType
{
    public const string Key = "Effect";
}
