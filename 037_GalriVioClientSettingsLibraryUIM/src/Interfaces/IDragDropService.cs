using Microsoft.Maui.Controls;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Drag and drop of files onto settings pickers; one implementation per platform.
/// </summary>
public interface IDragDropService
{
    bool CanAcceptDrop(DragEventArgs dragEventArgs);
    Task<List<string>> ExtractFilePathsAsync(DropEventArgs dropEventArgs);
    string[] GetSupportedExtensions(FileType fileType);
}
