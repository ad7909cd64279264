/*
 * Reads advanced templates from a local collection and copies them between events; the base
 * repository is built to sync that collection with the cloud. Every operation runs inside the base
 * class's connection lock, ignores rows flagged Deleted and puts each entity it returns into the
 * shared cache. Read failures turn into an empty list or null instead of an exception.
 * CopyTemplateForEvent uses GetByEventLocalId to find the source template, builds a local-only
 * copy with fresh layer ids for the target event, and inserts it.
 */
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Repositories;

public class AdvancedTemplateRepository : CloudSyncableRepository<AdvancedTemplateLocalEntity>
{
    /// <summary>
    /// Collection name handed to the base constructor; the templates read and inserted here are
    /// stored under it.
    /// </summary>
    private static string CollectionName = "AdvancedTemplates";

    public AdvancedTemplateRepository(IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
    }

    public IEnumerable<AdvancedTemplateLocalEntity> FindAll()
    {
        return WithConnectionLock(() =>
        {
            try
            {
                // Soft-deleted rows are filtered in the query, and ToList builds the whole result
                // inside the lock, so caching and returning work on a fixed list.
                var list = _collection.Find(x => !x.Deleted).ToList();
                foreach (var item in list)
                    CacheEntity(item);
                return list;
            }
            catch
            {
                // A read failure clears the cache but keeps the stored templates, and the caller
                // gets an empty list instead of an exception.
                ResetRepository();
                return new List<AdvancedTemplateLocalEntity>();
            }
        });
    }

    public AdvancedTemplateLocalEntity? GetLatestByUpdatedTime()
    {
        return WithConnectionLock(() =>
        {
            try
            {
                // Sorting by UpdatedTime descending and taking the first gives the newest live
                // template: with rows updated at 10:00 and 11:00, the 11:00 one is returned. An
                // empty collection yields null and leaves the cache alone.
                var entity = _collection.Find(x => !x.Deleted)
                    .OrderByDescending(x => x.UpdatedTime)
                    .FirstOrDefault();
                if (entity != null)
                    CacheEntity(entity);
                return entity;
            }
            catch
            {
                ResetRepository();
                return null;
            }
        });
    }

    public AdvancedTemplateLocalEntity? GetByEventLocalId(int eventLocalId)
    {
        return WithConnectionLock(() =>
        {
            try
            {
                // When several live templates share an event id, the most recently updated one
                // wins, and that is the one CopyTemplateForEvent copies.
                var entity = _collection.Find(x => !x.Deleted && x.EventLocalId == eventLocalId)
                    .OrderByDescending(x => x.UpdatedTime)
                    .FirstOrDefault();
                if (entity != null)
                    CacheEntity(entity);
                return entity;
            }
            catch
            {
                // Unlike the other reads, a failure here returns null and leaves the cache
                // untouched.
                return null;
            }
        });
    }

    public void CopyTemplateForEvent(int sourceEventId, int targetEventId)
    {
        // GetByEventLocalId, called below, takes the connection lock again from inside this one.
        WithConnectionLock(() =>
        {
            try
            {
                var sourceTemplate = GetByEventLocalId(sourceEventId);
                // No live template for the source event means nothing is inserted, and the caller
                // gets no signal of this.
                if (sourceTemplate == null)
                    return;

                // The copy keeps the source's layout settings but gets a new name, for example
                // "Party" becomes "Party (Copy)". Favorite and IsDefault are cleared so the copy
                // does not take over those roles. Both timestamps are set to now, and LocalOnly
                // marks it as not yet synced. Its own empty Layers list keeps it from sharing a
                // list with the source.
                var copiedTemplate = new AdvancedTemplateLocalEntity
                {
                    Name = $"{sourceTemplate.Name} (Copy)",
                    OutputSize = sourceTemplate.OutputSize,
                    TemplateType = sourceTemplate.TemplateType,
                    CoverImageLocalId = sourceTemplate.CoverImageLocalId,
                    SelectedCoverImageOptionType = sourceTemplate.SelectedCoverImageOptionType,
                    Favorite = false,
                    IsDefault = false,
                    HasSessionButton = sourceTemplate.HasSessionButton,
                    HasQR = sourceTemplate.HasQR,
                    HasGallery = sourceTemplate.HasGallery,
                    HasLiveView = sourceTemplate.HasLiveView,
                    EventLocalId = targetEventId,
                    GeneratedTime = DateTime.UtcNow,
                    UpdatedTime = DateTime.UtcNow,
                    CurrentSyncStatus = SyncStatus.LocalOnly,
                    Layers = new List<GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement.AdvancedTemplateLayerDto>()
                };

                // A source with null or no layers yields a copy with an empty layer list.
                if (sourceTemplate.Layers != null && sourceTemplate.Layers.Any())
                {
                    foreach (var sourceLayer in sourceTemplate.Layers)
                    {
                        // Each copied layer gets a new GUID id so its layers do not share ids with
                        // the source's layers; every other property is copied value by value.
                        var copiedLayer = new GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement.AdvancedTemplateLayerDto
                        {
                            Id = global::System.Guid.NewGuid().ToString(),
                            Name = sourceLayer.Name,
                            OrderId = sourceLayer.OrderId,
                            ZIndex = sourceLayer.ZIndex,
                            PhotoId = sourceLayer.PhotoId,
                            LayerType = sourceLayer.LayerType,
                            Angle = sourceLayer.Angle,
                            CornerRadius = sourceLayer.CornerRadius,
                            Alignment = sourceLayer.Alignment,
                            ScaleX = sourceLayer.ScaleX,
                            ScaleY = sourceLayer.ScaleY,
                            ScaleWidth = sourceLayer.ScaleWidth,
                            ScaleHeight = sourceLayer.ScaleHeight,
                            CustomScale = sourceLayer.CustomScale,
                            RatioX = sourceLayer.RatioX,
                            RatioY = sourceLayer.RatioY,
                            RatioWidth = sourceLayer.RatioWidth,
                            RatioHeight = sourceLayer.RatioHeight,
                            HasSolidColor = sourceLayer.HasSolidColor,
                            SolidColor = sourceLayer.SolidColor,
                            HasGradient = sourceLayer.HasGradient,
                            GradientStartColor = sourceLayer.GradientStartColor,
                            GradientEndColor = sourceLayer.GradientEndColor,
                            GradientDirection = sourceLayer.GradientDirection,
                            ForegroundColor = sourceLayer.ForegroundColor,
                            TextForegroundColor = sourceLayer.TextForegroundColor,
                            SelectedFontFamilyType = sourceLayer.SelectedFontFamilyType,
                            SelectedFontWeightType = sourceLayer.SelectedFontWeightType,
                            SelectedFontSizeType = sourceLayer.SelectedFontSizeType,
                            SelectedTextAlignType = sourceLayer.SelectedTextAlignType,
                            Text = sourceLayer.Text,
                            SessionButtonsIcon = sourceLayer.SessionButtonsIcon,
                            ShapeType = sourceLayer.ShapeType,
                            ImageLocalId = sourceLayer.ImageLocalId,
                            ImageCloudId = sourceLayer.ImageCloudId,
                            VideoLocalId = sourceLayer.VideoLocalId,
                            VideoCloudId = sourceLayer.VideoCloudId,
                            MirrorLivePreview = sourceLayer.MirrorLivePreview,
                            LivePreviewFit = sourceLayer.LivePreviewFit
                        };
                        copiedTemplate.Layers.Add(copiedLayer);
                    }
                }

                // The method returns void whether Insert succeeds or fails, and the surrounding
                // catch also hides any exception, so callers cannot tell if the copy was stored.
                var response = Insert(copiedTemplate);
                _ = response.Success;
            }
            catch { }
        });
    }

    /// <summary>
    /// Only the cache is cleared; the stored rows stay, so a failed read loses no template.
    /// </summary>
    private void ResetRepository()
    {
        try
        {
            // The try keeps ResetRepository from throwing, since it is called from catch blocks
            // whose fallback value must still be returned.
            Cache.Clear();
        }
        catch { }
    }
}
