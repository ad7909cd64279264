/*
 * Holds the local, cloud-syncable form of a face swap gallery. It adds cover image, purchase and
 * seeding state to the shared media transformer entity. Several properties are read-only views
 * kept out of JSON, such as OrderId, MediaLocalId and FileType, so the gallery can be shown as a
 * gallery item. GetDtoModel and UpdateCurrentParameters map it to and from
 * FaceSwapGalleryDtoModel.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.FaceSwapLibrary.Models.Entities;

public class FaceSwapGalleryLocalEntity : MediaTransformerEntityBase<FaceSwapGalleryDtoModel>, IGalleryItemBase
{
    public bool Disabled { get; set; } = false;
    /// <summary>
    /// A value of -1 means no cover is chosen. CoverImageSelected is true only for 0 or above.
    /// </summary>
    public int CoverImageLocalId { get; set; } = -1;
    public bool IsPurchasedPackage { get; set; } = false;
    public bool DefaultsSeeded { get; set; }  = false;
    public string? CoverImageCloudId { get; set; }

    [JsonIgnore]
    public bool CoverImageSelected { get => (CoverImageLocalId > -1); }
    
    /// <summary>
    /// The order follows LocalId, and the empty setter ignores writes, so reordering through this
    /// property has no effect.
    /// </summary>
    [JsonIgnore]
    public int OrderId { get => LocalId; set { } }

    [JsonIgnore]
    public string? Title { get => Name; set { Name = value; } }

    /// <summary>
    /// This is a callback set by the owner to persist the entity. It is not called within this
    /// class.
    /// </summary>
    public Action? UpdateDb { get; set; }

    /// <summary>
    /// This shows the cover image as the gallery's media. It is -1 when no cover is chosen, and
    /// writes are ignored.
    /// </summary>
    [JsonIgnore]
    public int MediaLocalId { get => CoverImageLocalId; set { } }
    public double AspectRatio { get; set; } = 0;

    [JsonIgnore]
    public MediaType MediaType { get => MediaType.Image; }
    
    /// <summary>
    /// MediaType is always Image here, so this always yields Image.
    /// </summary>
    [JsonIgnore]
    public FileType FileType { get => MediaType == MediaType.Video ? FileType.Video : FileType.Image; }
    
    [JsonIgnore]
    public bool IsCloudNotSynced { get => !IsCloudObjectExist; }

    public event EventHandler? CoverImageSynced;

    /// <summary>
    /// Change notices are raised only for Name, Favorite and MediaLocalId.
    /// </summary>
    public void UpdateVisualProperties()
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Favorite));
        OnPropertyChanged(nameof(MediaLocalId));
    }

    /// <summary>
    /// Disabled, CoverImageLocalId, DefaultsSeeded and IsPurchasedPackage are not sent.
    /// IsPurchasedPackage is read back in UpdateCurrentParameters, so it flows from the server one
    /// way only.
    /// </summary>
    public override FaceSwapGalleryDtoModel GetDtoModel()
    {
        return new FaceSwapGalleryDtoModel
        {
            CloudId = CloudId,
            CoverImageCloudId = CoverImageCloudId,
            Name = Name,
            IsDefault = IsDefault,
            DefaultId = DefaultId,
            Favorite = Favorite,
            FavoritedTime = FavoritedTime,
            AspectRatio = AspectRatio
        };
    }

    /// <summary>
    /// UpdatedTime is set in UTC, and the entity is marked as changed locally through
    /// MarkAsLocalChanged.
    /// </summary>
    internal void Rename(string newName)
    {
        Name = newName;
        UpdatedTime = DateTime.UtcNow;
        MarkAsLocalChanged();
    }

    public void SetVisualPropertiesChanged()
    {
        UpdateVisualProperties();
    }

    /// <summary>
    /// UserId in the DTO becomes OwnerUserId. DefaultId and CoverImageLocalId are not touched.
    /// </summary>
    public override void UpdateCurrentParameters(FaceSwapGalleryDtoModel effectDto)
    {
        Name = effectDto.Name;
        CoverImageCloudId = effectDto.CoverImageCloudId;
        Favorite = effectDto.Favorite;
        FavoritedTime = effectDto.FavoritedTime;
        OwnerUserId = effectDto.UserId;
        IsDefault = effectDto.IsDefault;
        AspectRatio = effectDto.AspectRatio;
        IsPurchasedPackage = effectDto.IsPurchasedPackage;
    }
}
