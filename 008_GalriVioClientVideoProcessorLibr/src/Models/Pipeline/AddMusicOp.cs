
/*
 * Immutable Op record holding one music file path, compared by value.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

public sealed record AddMusicOp(string MusicPath) : Op;
