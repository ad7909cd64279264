
/*
 * Op record holding audio paths; record equality compares the list reference, not its items.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

public sealed record MixAudioOp(IReadOnlyList<string> AudioPaths) : Op;
