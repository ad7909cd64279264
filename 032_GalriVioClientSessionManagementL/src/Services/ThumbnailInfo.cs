/*
 * Declares a thumbnail record holding two integer identifiers.
 */
namespace GalriVio.Client.SessionManagementLibrary.Services;

/// <summary>
/// Record equality compares both Id and LocalId.
/// </summary>
public record ThumbnailInfo(int Id, int LocalId);
