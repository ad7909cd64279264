/*
 * Pairs a time span in seconds with the playback speed factor applied to it.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Models;

public readonly record struct SpeedSegment(
    double StartSec,
    double EndSec,
    double SpeedFactor
);
