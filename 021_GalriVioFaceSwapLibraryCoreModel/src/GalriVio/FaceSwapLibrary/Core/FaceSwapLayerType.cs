namespace GalriVio.FaceSwapLibrary.Core;

// Layer-type key for the FaceSwap layer and the key of its transformer result.
// Consts so they can be used as attribute arguments and switch cases.
public static class FaceSwapLayerType { public const string Key = "FaceSwap"; }
/// <summary>
/// Differs from FaceSwapLayerType.Key only in case. An ordinal comparison treats the two as
/// different.
/// </summary>
public static class FaceSwapTransformerResult { public const string Key = "faceswap"; }
