/*
 * Options record for photo capture; it declares no members.
 */
namespace GalriVio.Client.CaptureLibrary.Interfaces;

public sealed record PhotoCaptureOptions
{
}
