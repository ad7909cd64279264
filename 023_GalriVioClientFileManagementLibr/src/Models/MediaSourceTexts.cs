/*
 * Supplies the title and button captions for the sheet that offers camera or library; every
 * FileType other than Video gets the photo wording.
 */
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;

/// <summary>Medya kaynak sheet'inin (kamera/galeri) metinleri, FileType'a göre.</summary>
public sealed record MediaSourceTexts(string Title, string Camera, string Library, string Cancel)
{
    public static MediaSourceTexts DefaultFor(FileType fileType) =>
        fileType == FileType.Video
            ? new("Add video", "Record video", "Choose from library", "Cancel")
            : new("Add photo", "Take photo", "Choose from library", "Cancel");
}
