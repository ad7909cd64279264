using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
{
    #region Service/Repository references


    //Picks the template collection, spins up fresh default templates covering the user's primaryOrientation and
    //shotTypes, and links them to the event.
    private void CreateFreshDefaultTemplatesForEvent(
        EntityDbInfo entityDbInfo,
        EventTypeSelection? sel,
        OutputOrientation orientation)
    {

        // A null selection creates nothing and links nothing to the event.
        if (sel == null) return;

        // Size set (orientations)
        var sizes = new List<(TemplateSize size, string sizeLabel)>();
        if (orientation is OutputOrientation.Portrait or OutputOrientation.Both)
            sizes.Add((TemplateSize.Size4x6, "4x6"));
        if (orientation is OutputOrientation.Landscape or OutputOrientation.Both)
            sizes.Add((TemplateSize.Size6x4, "6x4"));
        // An orientation that is neither portrait, landscape nor both falls back to 4x6 portrait,
        // so the size list is never empty.
        if (sizes.Count == 0)
            sizes.Add((TemplateSize.Size4x6, "4x6"));

        // Build a list of template descriptors. Each matching EventTypeDefaultTemplateInfo
        // yields one template per orientation.

        // (size, sizeLabel, typeLabel, templateType, layerType, layerName) — one entry per
        // (orientation x matching layer). Resolved up front so the per-template work can run in parallel.
        var templateDescriptors = new List<(
            TemplateSize size, string sizeLabel,
            string typeLabel, TemplateType templateType, string layerType, string layerName, int poseCount)>();

        // App-bundled logo: imported once per event generation and stamped into every
        // generated template as an image layer. Optional — generation proceeds without it on import failure.
        ImageLocalEntity? wizardLogo = null;
        try
        {
            // The logo is imported once, before the parallel loop, so every generated template
            // references the same image entity. An unsuccessful import or an exception leaves
            // wizardLogo null, and templates are then built without a logo layer.
            var logoImport = _imageService.ImportFromResources(WizardLogoResourceName).GetAwaiter().GetResult();
            if (logoImport.Success)
                wizardLogo = logoImport.Image;
        }
        catch (Exception ex)
        {
        }

        // Sizes form the outer loop, giving one descriptor per size and selected definition. For
        // example, Both with 3 selected definitions gives 6 descriptors.
        foreach (var (size, sizeLabel) in sizes)
        {
            foreach (var def in _eventTypeTemplates)
            {
                if (!def.IsSelected(sel)) continue;
                // Definitions whose layer type is not registered in the catalog never produce a
                // template.
                if (TemplateLayerCatalog.Get(def.LayerType) == null) continue; // unregistered layer — skip
                templateDescriptors.Add((size, sizeLabel, def.Label, def.TemplateType,
                    def.LayerType, def.LayerName, def.PoseCount));
            }
        }

        // Templates are generated in parallel, capped at half the processor count (at least two workers).
        var maxParallelism = Math.Max(2, Environment.ProcessorCount / 2);
        // Descriptors run in no fixed order, so the order in which templates are saved or linked
        // to the event does not follow the list order. For example, 8 processors give 4 workers
        // and 2 processors give 2. An exception in one descriptor does not stop the others.
        Parallel.ForEach(templateDescriptors, new ParallelOptions { MaxDegreeOfParallelism = maxParallelism }, combo =>
        {
            try
            {
                var signature = BuildEventWizardSignature(combo.sizeLabel, combo.typeLabel, combo.templateType, combo.layerType);

                // Dedupe: re-use the user's existing wizard-generated template whose layout
                // matches this exact (orientation x typeBucket) signature.
                var existing = FindReusableWizardTemplate(signature);
                if (existing != null)
                {
                    // A reused template is linked as it is. No new layers are built and no logo
                    // handler is attached.
                    AddTemplateToEvent(existing, entityDbInfo);
                    return;
                }

                // No reusable template — create a fresh stock one for this event. IsDefault
                // is intentionally not set here.
                var entity = new TemplateLocalEntity
                {
                    Name = combo.sizeLabel + " " + combo.typeLabel + " Template",
                    TemplateType = combo.templateType,
                    OutputSize = combo.size,
                    BackgroundColor = new ColorSettingEntry
                    {
                        Color1 = "#FFFFFF",
                        Color2 = "#FFFFFF",
                        FillType = ColorFillType.Solid,
                        GradientType = ColorGradientType.Linear,
                    },
                    Layers = BuildSingleCaptureLayer(combo.size, combo.layerType, combo.layerName, combo.poseCount, wizardLogo),
                    IsEventWizardGenerated = true,
                    WizardSignature = signature,
                    UserModifiedAt = null,
                };

                var saveResponse = SaveTemplate(entity, entityDbInfo);
                // If the response carries no object, the entity's own LocalId is used. The > 0
                // check below attaches the logo handler only when the template has a stored id.
                var newTplLocalId = saveResponse?.ResponseObject?.LocalId ?? entity.LocalId;

                // Wire the logo's push lifecycle to the template's bytes.
                if (wizardLogo != null && newTplLocalId > 0)
                    AttachImagePushSyncHandler(wizardLogo, newTplLocalId);
            }
            catch (Exception ex)
            {
            }
        });
    }

    //Builds the generation signature used to dedupe wizard-generated templates. Single-capture
    //templates get a "templateWizard:" prefix, all others an "eventWizard:" prefix.
    private static string BuildEventWizardSignature(
        string sizeLabel,
        string typeLabel,
        TemplateType templateType,
        string layerType)
    {
        if (templateType == TemplateType.Photo)
        {
            // Layer types that the catalog does not know fall back to "capture" in the signature.
            var editorId = TemplateLayerCatalog.Get(layerType)?.EditorId ?? "capture";
            // sizeLabel already encodes portrait/landscape (4x6 vs 6x4), so every
            // orientation gets its own template.
            return $"templateWizard:v3:{sizeLabel}:single:{editorId}:none:qr=0:logo=corner";
        }
        // Stored templates are matched on this exact string, so any change to the format stops
        // existing templates from being reused. Spaces in the type label are removed: "4x6" with
        // "Photo Strip" gives "eventWizard:v3:4x6:PhotoStrip".
        return $"eventWizard:v3:{sizeLabel}:{typeLabel.Replace(" ", "")}";
    }

    //Finds the user's existing wizard-generated template whose signature matches.
    //Pass excludeCurrentEvent = true to skip templates that are already linked to the current event.
    //The exclusion is a no-op when no event is available.
    public TemplateLocalEntity? FindReusableWizardTemplate(string signature, bool excludeCurrentEvent = false)
    {
        try
        {
            var allTemplates = TemplateRepository.GetAll().ToList()
                .Where(t => t != null && t.WizardSignature == signature && t.IsOwnedByUser(_auth.UserId))
                .ToList();

            // A template with UserModifiedAt set is never reused. Copy-on-write clones also clear
            // IsEventWizardGenerated and WizardSignature, so they never match here.
            var wizardTemplates = allTemplates
                .Where(t => t.IsEventWizardGenerated && !t.Deleted && !t.NotReadyToUse && !t.UserModifiedAt.HasValue)
                .ToList();

            // Pre-compute the current event's junction set ONCE — used both to exclude templates
            // already in the event (when requested) and to prefer already-linked templates below.
            HashSet<int>? tplIdsInCurrentEvent = null;
            // The junction query is skipped when there is no event or no candidate to rank.
            if (currentEventInfo != null && wizardTemplates.Count > 0)
            {
                tplIdsInCurrentEvent = TemplateEventJunctionRepository.GetListByEventLocalId(currentEventInfo.LocalId)
                    .Select(j => j.TemplateLocalId)
                    .ToHashSet();
            }

            if (excludeCurrentEvent && tplIdsInCurrentEvent != null)
            {
                wizardTemplates = wizardTemplates.Where(t => !tplIdsInCurrentEvent.Contains(t.LocalId)).ToList();
            }

            // Prefer one that's already linked to the current event (so the wizard doesn't add a duplicate link row).
            var existing = tplIdsInCurrentEvent == null
                ? wizardTemplates.FirstOrDefault()
                : wizardTemplates
                    .OrderByDescending(t => tplIdsInCurrentEvent.Contains(t.LocalId))
                    .FirstOrDefault();

            // Sorting on the bool puts templates already linked to the event first. LINQ ordering
            // is stable, so ties keep repository order. The result is null when no candidate
            // remains.
            return existing;
        }
        catch (Exception ex)
        {
            // Any failure reads as "nothing reusable", so the caller creates a fresh template.
            return null;
        }
    }

    //Layer layout for generated templates - one full-frame layer whose kind comes from the
    //catalog, plus a corner logo image layer when a logo is supplied.
    private static List<BlazorTemplateLayer> BuildSingleCaptureLayer(
        TemplateSize size, string layerType, string layerName, int poseCount, ImageLocalEntity? logo = null)
    {
        var layers = new List<BlazorTemplateLayer>
        {
            new()
            {
                Name     = $"{layerName} {poseCount}",
                X        = 0,
                Y        = 0,
                Width    = size.Width,
                Height   = size.Height,
                LayerType = layerType,
                PoseIndex = poseCount,
            },
        };

        if (logo != null)
        {
            var (logoX, logoY, logoWidth, logoHeight) = ComputeCornerLogoBox(size.Width, size.Height, logo.Width, logo.Height);
            layers.Add(new BlazorTemplateLayer
            {
                Name      = "Logo",
                X         = logoX,
                Y         = logoY,
                Width     = logoWidth,
                Height    = logoHeight,
                LayerType = "Image",
                ImageLocalId = logo.LocalId,
                ImageCloudId = logo.CloudId,
                ObjectFit = MediaDisplayMode.Contain,
            });
        }

        return layers;
    }

    #endregion

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Aspect Ratio Migration

    // Backfills AspectRatio on templates that don't have one yet, using the AspectRatio stored on
    // their cover image or video entity. Idempotent - skips templates that already have a positive AspectRatio.
    public void MigrateAspectRatios()
    {
        try
        {
            var templates = TemplateRepository.GetAll().ToList().Where(x => x != null && !x.Deleted).ToList();
            foreach (var t in templates)
            {
                if (t.AspectRatio > 0) continue; // already migrated
                // Templates without a cover image have nothing to measure.
                if (t.CoverImageLocalId <= 0) continue;

                double ar = 0;
                if (t.CoverMediaType == MediaType.Video)
                {
                    var vidResp = _videoService.GetByLocalId(t.CoverImageLocalId);
                    var vidEnt = vidResp.Success ? vidResp.ResponseObject : null;
                    // The video's stored AspectRatio is used only when both dimensions are positive.
                    if (vidEnt != null && vidEnt.Width > 0 && vidEnt.Height > 0) ar = vidEnt.AspectRatio;
                }
                else
                {
                    var img = _imageService.Repository.GetById(t.CoverImageLocalId);
                    // The image's stored AspectRatio is used only when both dimensions are positive.
                    if (img != null && img.Width > 0 && img.Height > 0) ar = img.AspectRatio;
                }

                // A template whose cover has unknown dimensions stays at 0 and is tried again on
                // the next run.
                if (ar <= 0) continue;

                t.AspectRatio = ar;
                TemplateRepository.Update(t, true);
            }
        }
        catch (Exception ex)
        {
        }
    }

    // Computes AspectRatio = width/height for a template's cover image and stores it on the entity.
    // Sets 0 if no cover image is set; leaves the value untouched if the cover's dimensions are unknown.
    private void ApplyTemplateAspectRatio(TemplateLocalEntity? template)
    {
        if (template == null) return;
        // Having no cover means there is nothing to measure, so the ratio is reset to 0 instead of
        // being kept.
        if (template.CoverImageLocalId <= 0) { template.AspectRatio = 0; return; }
        // Video cover: pull the aspect from the video entity.
        if (template.CoverMediaType == MediaType.Video)
        {
            var vidResp = _videoService.GetByLocalId(template.CoverImageLocalId);
            var vidEnt = vidResp.Success ? vidResp.ResponseObject : null;
            // A video that cannot be loaded or has unknown dimensions leaves the previous
            // AspectRatio in place.
            if (vidEnt != null && vidEnt.Width > 0 && vidEnt.Height > 0) template.AspectRatio = vidEnt.AspectRatio;
            return;
        }
        var img = _imageService.Repository.GetById(template.CoverImageLocalId);
        if (img == null || img.Width <= 0 || img.Height <= 0) return;
        template.AspectRatio = img.AspectRatio;
    }

    #endregion

    // Deep-copies the layer list as plain DTO layers (Layers setter wraps them in editor views,
    // preserving GroupName so the editor's LoadLayers rebuilds the groups).
    private static List<BlazorTemplateLayer> CloneLayers(List<BlazorTemplateLayer>? layers)
    {
        return (layers ?? new List<BlazorTemplateLayer>())
            .Where(l => l != null)
            .Select(l =>
            {
                // Layers that FromDto cannot rebuild are dropped from the copy.
                var c = BlazorTemplateLayer.FromDto(l.ToDto());
                if (c == null) return null;
                // Media ids are not carried through the DTO round trip, so they are copied back
                // from the source layer.
                c.ImageLocalId = l.ImageLocalId;
                c.VideoLocalId = l.VideoLocalId;
                c.GroupName = l.GroupName;
                // FillColor lives on BlazorTemplateLayer (not on TemplateLayerDto), so ToDto/FromDto
                // drop it along with the other non-DTO image fields above. Re-attach via the canonical
                // Clone so a copy-on-write template's shape keeps its custom color instead of snapping
                // back to the layer-type default the editor would otherwise apply on load.
                c.FillColor = l.FillColor?.Clone();
                return c;
            })
            .Where(c => c != null)
            .Cast<BlazorTemplateLayer>()
            .ToList();
    }

    // Copy-on-write clone of an input template: fresh CloudSyncable identity (LocalId 0),
    // no favorite/default/wizard flags, original name, stamped as user-modified now.
    private static TemplateLocalEntity CloneForCopyOnWrite(TemplateLocalEntity src)
    {
        return new TemplateLocalEntity
        {
            Name = src.Name,
            TemplateType = src.TemplateType,
            OutputSize = src.OutputSize,
            BackgroundColor = src.BackgroundColor.Clone(),
            Layers = CloneLayers(src.Layers),
            CoverImageLocalId = src.CoverImageLocalId,
            CoverImageCloudId = src.CoverImageCloudId,
            LoadedCoverImageLocalId = src.LoadedCoverImageLocalId,
            LoadedCoverImageCloudId = src.LoadedCoverImageCloudId,
            CoverMediaType = src.CoverMediaType,
            OverrideSessionPriceActive = src.OverrideSessionPriceActive,
            OverrideSessionPrice = src.OverrideSessionPrice,
            OverridePrintPriceActive = src.OverridePrintPriceActive,
            OverridePrintPrice = src.OverridePrintPrice,
            AspectRatio = src.AspectRatio,
            Use2InchCut = src.Use2InchCut,
            CombineTwoUpToFourBySix = src.CombineTwoUpToFourBySix,
            PrintTwoAtOnce = src.PrintTwoAtOnce,
            SeparateAiEffectPerLayer = src.SeparateAiEffectPerLayer,
            Favorite = false,
            IsDefault = false,
            IsEventWizardGenerated = false,
            WizardSignature = null,
            UserModifiedAt = DateTime.UtcNow,
        };
    }

    public RepositoryResponse<TemplateLocalEntity> CloneTemplate(TemplateLocalEntity templateData, EntityDbInfo? eventDBInfo = null)
    {
        // A null source returns a failed response and saves nothing.
        if (templateData == null) return new RepositoryResponse<TemplateLocalEntity>(false);
        // When no event is passed, the current event is used, and that may also be null.
        eventDBInfo ??= currentEventInfo;

        var cloneEntity = CloneForCopyOnWrite(templateData);
        // For example, "4x6 Photo Template" becomes "4x6 Photo Template Copy".
        cloneEntity.Name = templateData.Name + " Copy";
        // This replaces the "now" stamp set by CloneForCopyOnWrite, so the clone keeps the
        // source's modification state, null included.
        cloneEntity.UserModifiedAt = templateData.UserModifiedAt;

        var saveResponse = SaveTemplate(cloneEntity, eventDBInfo, templateData.CoverImageLocalId > 0, false);

        // Placement happens only after a save that returned the new entity. A failed save is
        // returned unchanged.
        if (saveResponse.Success && saveResponse.ResponseObject != null)
        {
            // Place the clone right after its source in the event's template order.
            PlaceTemplateJunctionAfter(saveResponse.ResponseObject.LocalId, templateData.LocalId, eventDBInfo);
        }

        return saveResponse;
    }

}
