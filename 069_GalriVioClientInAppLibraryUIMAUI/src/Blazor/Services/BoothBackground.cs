namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// What a booth screen shows behind it, as BoothBackgroundResolver hands it on: an empty Src means
/// no background.
/// </summary>
public readonly record struct BoothBackground(string Src, bool IsVideo, string LocalPath, string Mime);
