/*
 * Orders a capture's progress from NotStarted, zero, to Completed, five.
 */
namespace GalriVio.CaptureLibrary.Core.Models.Dto;

public enum CaptureResultStatus
{
    NotStarted = 0,
    TakeStarted = 1,
    LocalCaptureCompleted,
    MediaSyncStarted,
    ImageSyncCompleted,
    Completed,
}
