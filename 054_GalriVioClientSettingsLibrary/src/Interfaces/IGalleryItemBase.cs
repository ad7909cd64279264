/*
 * Contract shared by gallery items: ordering, title, result and media ids, a database-update
 * callback, media and file type, and a refresh hook.
 */
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.SettingsLibrary.Interfaces;

public interface IGalleryItemBase
{
    int OrderId { get; set; }
    string Title { get; set; }
    int LocalId { get; set; } // AiResultId
    int MediaLocalId { get; set; }
    Action UpdateDb { get; set; }
    MediaType MediaType { get; }
    FileType FileType { get; }
    bool Disabled { get; }
    double AspectRatio { get; set; }
    void SetVisualPropertiesChanged();
}
