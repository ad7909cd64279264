/*
 * Describes an advanced template as it is stored in the local database, with cloud sync fields
 * inherited from CloudSyncableObject, its layers held as AdvancedTemplateLayerDto items, and a
 * link to an event by local id.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement.Entities;

public class AdvancedTemplateLocalEntity : CloudSyncableObject, IDbEntityObject
{
    /// <summary>
    /// Reads DateTime.UtcNow separately for the two timestamps, so they can differ slightly, and
    /// clears Deleted so a new entity starts live.
    /// </summary>
    public AdvancedTemplateLocalEntity()
    {
        GeneratedTime = DateTime.UtcNow;
        UpdatedTime = DateTime.UtcNow;
        Deleted = false;
    }

    public string Name { get; set; }
    public TemplateSize OutputSize { get; set; }
    public TemplateType TemplateType { get; set; }
    public int CoverImageLocalId { get; set; }
    public CoverImageOptionType SelectedCoverImageOptionType { get; set; }
    public bool Favorite { get; set; }
    public bool IsDefault { get; set; }
    public bool HasSessionButton { get; set; }
    public bool HasQR { get; set; }
    public bool HasGallery { get; set; }
    public bool HasLiveView { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so a new entity can be iterated or added to at
    /// once.
    /// </summary>
    public List<AdvancedTemplateLayerDto> Layers { get; set; } = new();
    public int EventLocalId { get; set; }
}
