/*
 * Carries the path of a photo the camera triggered and its arrival time.
 */
namespace GalriVio.Client.CaptureLibrary.Interfaces;

public sealed record CameraTriggeredPhoto(
	string FilePath,
	DateTimeOffset ReceivedAt);
