namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;

/// <summary>
/// What <see cref="AppCleanupService"/> clears: files under <see cref="Folder"/> (and its
/// subfolders) last written more than <see cref="MaxAge"/> ago.
/// </summary>
public sealed record AppCleanupOptions(string Folder, TimeSpan MaxAge);
