/*
 * Persists and restores the template editor's state. SaveToService snapshots Layers and converts
 * each layer with ToBlazorEntityLayer, which uses ParseFontStyle, ParseShapeType and
 * ParseLayerType. It then resolves the cover thumbnail ids and either updates the template named
 * by EditingTemplateId or inserts a new one through _templateService.SaveTemplate. Saves are
 * serialized by _saveLock and _isSavingInFlight, and _editorSessionSeq guards write-backs against
 * a session change mid-save. LoadFromBlazorEntity does the reverse and ends by storing
 * _loadedStateSnapshot, which later saves compare against ComputeStateSnapshot to decide whether
 * anything changed. DiffSnapshot turns two snapshots into a capped list of changes.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.TemplateManagementLibrary.Core.Constants;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using TemplateViewModelLayer = GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels.TemplateLayer;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

public partial class TemplateEditorViewModel : ObservableObject
{
    #region Layer Serialization

    /// <summary>
    /// Builds a short, log-friendly description of the differences between two state snapshots.
    /// </summary>
    private static string DiffSnapshot(string oldJson, string newJson)
    {
        // Values up to 40 characters are kept whole; a longer one keeps its first 20 characters
        // plus its length, so a 100-character value becomes 20 characters followed by "…(100ch)".
        static string Truncate(string raw)
            => raw.Length <= 40 ? raw : raw[..20] + "…(" + raw.Length + "ch)";

        // If either snapshot is null or empty, the marker is returned without parsing anything.
        if (string.IsNullOrEmpty(oldJson) || string.IsNullOrEmpty(newJson))
            return "(empty-snap)";
        try
        {
            // Both documents are disposed on return. Invalid JSON, or a root that is not an object
            // (EnumerateObject throws), ends in the catch and yields "(diff-fail: …)" with the
            // exception message.
            using var a = System.Text.Json.JsonDocument.Parse(oldJson);
            using var b = System.Text.Json.JsonDocument.Parse(newJson);
            var changed = new List<string>();

            // Only the old root's properties are walked, so a property that exists only in the new
            // snapshot is never reported.
            foreach (var prop in a.RootElement.EnumerateObject())
            {
                if (!b.RootElement.TryGetProperty(prop.Name, out var other))
                {
                    changed.Add(prop.Name + ":removed");
                    continue;
                }
                var rawA = prop.Value.GetRawText();
                var rawB = other.GetRawText();
                // The comparison is on raw JSON text, so the same value written differently still
                // counts as a change.
                if (rawA == rawB) continue;

                // A "layers" array gets a per-layer breakdown instead of a single before/after
                // entry.
                if (prop.Name == "layers" && prop.Value.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    var countA = prop.Value.GetArrayLength();
                    var countB = other.GetArrayLength();
                    // When the layer counts differ, only the count change is recorded (for example
                    // "layers.count:3→4") and no per-layer detail follows.
                    if (countA != countB) { changed.Add($"layers.count:{countA}→{countB}"); continue; }
                    for (var i = 0; i < countA; i++)
                    {
                        // Layers are matched by index. If the new "layers" value is not an array,
                        // GetArrayLength throws and the catch reports diff-fail.
                        var layerA = prop.Value[i]; var layerB = other[i];
                        foreach (var lp in layerA.EnumerateObject())
                        {
                            if (!layerB.TryGetProperty(lp.Name, out var lv)) { changed.Add($"L[{i}].{lp.Name}:removed"); continue; }
                            var ra = lp.Value.GetRawText(); var rb = lv.GetRawText();
                            if (ra != rb)
                            {
                                // Produces entries such as "L[2].x:10→12", using the same
                                // truncation as top-level values.
                                changed.Add($"L[{i}].{lp.Name}:{Truncate(ra)}→{Truncate(rb)}");
                                // The 20-entry cap is checked again at each nesting level, so
                                // reaching it stops the layer loop, the index loop and the outer
                                // property loop in turn.
                                if (changed.Count >= 20) break;
                            }
                        }
                        if (changed.Count >= 20) break;
                    }
                    if (changed.Count >= 20) break;
                    // Skips the generic entry below, so a changed "layers" array is reported only
                    // through its detailed entries.
                    continue;
                }
                changed.Add($"{prop.Name}:{Truncate(rawA)}→{Truncate(rawB)}");
                if (changed.Count >= 20) break;
            }
            // Returns "(no-diff)" when nothing differs or when the new snapshot only adds
            // properties; otherwise the entries are joined with "; ".
            return changed.Count == 0 ? "(no-diff)" : string.Join("; ", changed);
        }
        catch (Exception ex) { return "(diff-fail: " + ex.Message + ")"; }
    }


    /// <summary>
    /// Persists the editor state: updates the template being edited or inserts a new one.
    /// </summary>
    public void SaveToService(bool isAutoSave, [CallerMemberName] string caller = "")
    {
        // Captures the session sequence. Results are written back to EditingTemplateId and the
        // snapshots only if it is still unchanged when the save finishes.
        var savedSession = _editorSessionSeq;

        // Serialize full-save: a user-initiated save must never interleave with an
        // in-flight one.
        // If one is running we don't block — we coalesce into a follow-up save so the newest edits
        // (e.g. an IsActive flip fired by a file picker's async callback) are never dropped.
        lock (_saveLock)
        {
            // While a save is running, an autosave is simply dropped and a manual save is only
            // flagged, so at most one follow-up run happens however many manual saves arrive.
            if (_isSavingInFlight)
            {
                if (!isAutoSave) _pendingManualSave = true;
                return;
            }
            // Set under the lock and cleared in the finally block, so every early return below
            // still releases the slot.
            _isSavingInFlight = true;
        }

        try
        {
            // A return here still runs the finally block, which clears the in-flight flag and
            // starts any pending manual rerun.
            if (_templateService == null) return;

            // The size is computed once and written to OutputSize in both the update path and the
            // insert path.
            var templateSize = FindTemplateSize(this.CanvasWidth, this.CanvasHeight);
            if (_blazorTemplateRepository == null) return;

            // Snapshot Layers with a few retries: the editor may mutate Layers while it is
            // being copied, which makes ToList throw InvalidOperationException.
            // If every attempt fails, the save is skipped.
            List<TemplateViewModelLayer>? layerSnapshot = null;
            // Makes up to three attempts and sleeps 10 ms on the calling thread after each failed
            // copy.
            for (var snapAttempt = 0; snapAttempt < 3; snapAttempt++)
            {
                try { layerSnapshot = Layers.ToList(); break; }
                catch (InvalidOperationException) { System.Threading.Thread.Sleep(10); }
            }
            // If all three attempts throw, nothing is saved, but the finally block still clears
            // the in-flight flag.
            if (layerSnapshot == null)
            {
                return;
            }

            // Conversion runs on the snapshot copy, not on Layers, so later edits to Layers cannot
            // disturb it.
            var blazorLayers = layerSnapshot
                .Select(ToBlazorEntityLayer)
                .ToList();

            // Extract thumbnail data.
            int thumbModelAny = -1;
            // Stays -1 with a null cloud id when there is no cover (CoverImageLocalId <= 0) or the
            // image lookup fails or returns another type.
            string? thumbCloudId = null;
            if (CoverImageLocalId > 0)
            {
                // For a video cover the local id is stored as is and the cloud id comes from the
                // media helper; for an image both come from the image entity.
                if (CoverMediaType == MediaType.Video)
                {
                    thumbModelAny = CoverImageLocalId;
                    thumbCloudId = _blazorMediaHelperService?.GetVideoCloudId(CoverImageLocalId);
                }
                else
                {
                    var imgResponse = _imageService.GetByLocalId(CoverImageLocalId);
                    if (imgResponse.Success && imgResponse.ResponseObject is ImageLocalEntity imgEntity)
                    {
                        thumbModelAny = imgEntity.LocalId;
                        thumbCloudId = imgEntity.CloudId;
                    }
                }
            }


            // The update path is taken only when EditingTemplateId parses to a positive int and
            // the repository finds that record. Otherwise control falls through to the insert
            // path, which creates a new template.
            if (!string.IsNullOrEmpty(EditingTemplateId) && int.TryParse(EditingTemplateId, out var saveTplId) && saveTplId > 0)
            {
                var entity = _blazorTemplateRepository.GetById(saveTplId);
                if (entity != null)
                {
                    // Deep-clone BEFORE mutating so the service compare in SaveTemplate is against a
                    // frozen snapshot of the pre-edit state, not reference-aliased in-place edits.
                    TemplateLocalEntity mutMetaEntity;
                    // The JSON round trip produces a detached copy. If it returns null or throws,
                    // the repository's own instance is edited instead.
                    try { mutMetaEntity = JsonSerializer.Deserialize<TemplateLocalEntity>(JsonSerializer.Serialize(entity)) ?? entity; }
                    catch { mutMetaEntity = entity; }

                    // When the current state equals the snapshot taken at load, the stored content
                    // is kept and none of the editor fields are written.
                    if (!string.IsNullOrEmpty(_loadedStateSnapshot) && ComputeStateSnapshot() == _loadedStateSnapshot)
                    {
                        System.Diagnostics.Trace.WriteLine($"[TplEditor] SaveToService UPDATE degisiklik yok -> kayittaki (taze) icerik korunuyor, editor katmanlari yazilmadi LocalId={mutMetaEntity.LocalId}");
                    }
                    else
                    {
                        mutMetaEntity.Name = TemplateName;
                        mutMetaEntity.OutputSize = templateSize;
                        mutMetaEntity.Layers = blazorLayers; // Layers now carry the full merged state.
                        mutMetaEntity.BackgroundColor = BackgroundColor;
                        mutMetaEntity.Use2InchCut = Use2InchCut;
                        // Both strip flags are stored only for strip-aspect canvases; for example,
                        // CombineTwoUpToFourBySix set to true on a non-strip canvas is saved as
                        // false.
                        var isStrip = IsStripAspect(CanvasWidth, CanvasHeight);
                        mutMetaEntity.CombineTwoUpToFourBySix = isStrip && CombineTwoUpToFourBySix;
                        mutMetaEntity.PrintTwoAtOnce = isStrip && PrintTwoAtOnce;
                        mutMetaEntity.LoadedCoverImageLocalId = thumbModelAny;
                        mutMetaEntity.LoadedCoverImageCloudId = thumbCloudId;
                        mutMetaEntity.CoverMediaType = CoverMediaType;
                        // Only persist the per-layer-effect flag when it's actually meaningful
                        // (more than one AI slot). Otherwise a stray true could
                        // leak in from a prior config-menu session and change the
                        // runtime routing semantics on next Restore.
                        mutMetaEntity.SeparateAiEffectPerLayer = AiEffectSlotCount > 1 && SeparateAiEffectPerLayer;
                        // Per-template session/print price. OverrideActive toggle vs numeric field are persisted independently
                        // so the user can disable a previously-saved override (Active=false) while keeping the value string alive.
                        mutMetaEntity.OverrideSessionPriceActive = OverrideSessionPriceActive;
                        // Each price string is converted with ParsePrice; the Active flags are
                        // copied separately.
                        mutMetaEntity.OverrideSessionPrice = ParsePrice(OverrideSessionPrice);
                        mutMetaEntity.OverridePrintPriceActive = OverridePrintPriceActive;
                        mutMetaEntity.OverridePrintPrice = ParsePrice(OverridePrintPrice);
                    }

                    // Stays false when no load snapshot exists, so such a save always reaches the
                    // service as unchanged.
                    var metaChanged = false;
                    var diffDumpComputed = string.Empty;
                    if (!string.IsNullOrEmpty(_loadedStateSnapshot))
                    {
                        diffDumpComputed = ComputeStateSnapshot();
                        metaChanged = diffDumpComputed != _loadedStateSnapshot;
                    }
                    if (metaChanged)
                    {
                        // The diff text is built but its result is discarded.
                        DiffSnapshot(_loadedStateSnapshot, diffDumpComputed);
                    }

                    // Reuse the event junction created by the eager persist of this same template.
                    var preservedMetaId = 0;
                    // The junction id is passed on only for the template the insert path recorded;
                    // any other template passes 0.
                    if (mutMetaEntity.LocalId == _eagerReuseTemplateLocalId)
                    {
                        preservedMetaId = _eagerReuseJunctionLocalId;
                    }
                    var metaSaveResponse = _templateService.SaveTemplate(mutMetaEntity, null, isAutoSave,
                        metaChanged, preservedMetaId);
                    // Nothing is written back if the save failed, returned no object, or the
                    // editor session changed meanwhile.
                    if (metaSaveResponse.Success && metaSaveResponse.ResponseObject != null && savedSession == _editorSessionSeq)
                    {
                        // If the service returns a different LocalId, the editor switches to that
                        // id and clears the reuse ids, because they belonged to the previous id.
                        if (metaSaveResponse.ResponseObject.LocalId != mutMetaEntity.LocalId)
                        {
                            EditingTemplateId = metaSaveResponse.ResponseObject.LocalId.ToString();
                            _eagerReuseJunctionLocalId = 0;
                            _eagerReuseTemplateLocalId = 0;
                        }
                        // Becomes the new baseline, so an immediate second save sees no change.
                        // Manual saves also update the manual-save snapshot.
                        _loadedStateSnapshot = ComputeStateSnapshot();
                        if (!isAutoSave) _lastManualSaveSnapshot = _loadedStateSnapshot;
                    }
                    // Returns whether or not the save succeeded, so a found template never reaches
                    // the insert path.
                    return;
                }
            }

            // The insert path is abandoned outright if the session changed while the layers were
            // being prepared.
            if (savedSession != _editorSessionSeq) return;

            // Without a load snapshot (for example a brand-new template) this is false, which
            // leaves UserModifiedAt null below.
            var isMetaChanged = !string.IsNullOrEmpty(_loadedStateSnapshot)
                && ComputeStateSnapshot() != _loadedStateSnapshot;

            // TemplateType comes from CreatingTemplateType, which LoadFromBlazorEntity sets from
            // the loaded entity.
            var templateEntity = new TemplateLocalEntity
            {
                Name = TemplateName,
                TemplateType = CreatingTemplateType,
                OutputSize = templateSize,
                Layers = blazorLayers.ToList(),
                BackgroundColor = BackgroundColor,
                Use2InchCut = Use2InchCut,
            };
            // Uses the same strip-aspect and AI-slot gating as the update path.
            templateEntity.CombineTwoUpToFourBySix = IsStripAspect(CanvasWidth, CanvasHeight) && CombineTwoUpToFourBySix;
            templateEntity.PrintTwoAtOnce = IsStripAspect(CanvasWidth, CanvasHeight) && PrintTwoAtOnce;
            templateEntity.SeparateAiEffectPerLayer = AiEffectSlotCount > 1 && SeparateAiEffectPerLayer;
            templateEntity.LoadedCoverImageLocalId = thumbModelAny;
            templateEntity.LoadedCoverImageCloudId = thumbCloudId;
            templateEntity.CoverMediaType = CoverMediaType;
            templateEntity.OverrideSessionPriceActive = OverrideSessionPriceActive;
            templateEntity.OverrideSessionPrice = ParsePrice(OverrideSessionPrice);
            templateEntity.OverridePrintPriceActive = OverridePrintPriceActive;
            templateEntity.OverridePrintPrice = ParsePrice(OverridePrintPrice);
            // The wizard markers come from the pending fields and are cleared only after a
            // successful insert in the same session.
            templateEntity.IsEventWizardGenerated = _pendingIsWizardGenerated;
            templateEntity.WizardSignature = _pendingWizardSignature;
            // A timestamp is set only when the state differs from the load snapshot.
            // LoadFromBlazorEntity later passes !UserModifiedAt.HasValue to FromBlazorEntityLayer.
            templateEntity.UserModifiedAt = isMetaChanged ? DateTime.UtcNow : (DateTime?)null;

            // Inserts always pass metaChanged false and junction id 0.
            var saveInsertResponse = _templateService.SaveTemplate(templateEntity, null, isAutoSave, false, 0);
            if (saveInsertResponse.Success && saveInsertResponse.ResponseObject != null && savedSession == _editorSessionSeq)
            {
                EditingTemplateId = saveInsertResponse.ResponseObject.LocalId.ToString();
                // For an unmodified wizard template, records the event junction of the new record
                // so the next update of that record reuses it. A non-positive junction id sets the
                // template id to 0, so no reuse happens.
                if (!isMetaChanged && _pendingIsWizardGenerated)
                {
                    _eagerReuseJunctionLocalId = _templateService.GetCurrentEventJunctionLocalId(saveInsertResponse.ResponseObject.LocalId);
                    _eagerReuseTemplateLocalId = _eagerReuseJunctionLocalId > 0
                        ? saveInsertResponse.ResponseObject.LocalId
                        : 0;
                }
                _pendingWizardSignature = null;
                _pendingIsWizardGenerated = false;
                _loadedStateSnapshot = ComputeStateSnapshot();
                if (!isAutoSave) _lastManualSaveSnapshot = _loadedStateSnapshot;
            }
        }
        finally
        {
            // Reads and resets the pending flag under the same lock that set it, so a manual
            // request arriving now is either seen here or starts its own save.
            bool rerunNeeded;
            lock (_saveLock)
            {
                _isSavingInFlight = false;
                rerunNeeded = _pendingManualSave;
                _pendingManualSave = false;
            }
            // The follow-up runs on the thread pool as a manual save and goes through the same
            // lock. Its exceptions are discarded.
            if (rerunNeeded)
            {
                _ = Task.Run(() =>
                {
                    try { SaveToService(false, "SaveToService"); } catch (Exception) { }
                });
            }
        }
    }

    /// <summary>
    /// Converts an editor layer view model into the BlazorTemplateLayer entity shape used by the repository.
    /// </summary>
    private BlazorTemplateLayer ToBlazorEntityLayer(TemplateViewModelLayer bl)
    {
        // A single style string supplies both the Italic flag and the FontStyle weight of the
        // entity.
        var fontStyleParsed = ParseFontStyle(bl.FontStyle);
        // An unknown type name maps to the "Image" catalog key.
        var layerTypeKey = ParseLayerType(bl.Type);

        // Resolve ImageData src to a local entity id so cloud sync can upload the actual image file.
        var imgEntity = _blazorMediaHelperService.GetEntity(bl.ImageData);
        // TextAlign and ObjectFit parse ignoring case (defaults Left and Cover).
        // SelectedLeadAnswerNumber parses case-sensitively (default NoQuestion). ImageAlignment is
        // stored as is. An unresolved image stores ImageLocalId -1. A resolved video cloud id is
        // used only when non-empty; otherwise the layer's own value is kept.
        var entity = new BlazorTemplateLayer
        {
            Id = bl.Id,
            Name = bl.Name,
            LayerType = layerTypeKey,
            ShapeType = ParseShapeType(bl.ShapeType),
            IsVisible = bl.IsVisible,
            IsLocked = bl.IsLocked,
            X = bl.X,
            Y = bl.Y,
            Width = bl.Width,
            Height = bl.Height,
            Rotation = bl.Rotation,
            FillColor = bl.Fill,
            Opacity = bl.Opacity,
            CornerRadius = bl.BorderRadius,
            TextContent = bl.TextContent,
            FontSize = bl.FontSize,
            FontFamily = bl.FontFamily,
            Italic = fontStyleParsed.isItalic,
            FontStyle = fontStyleParsed.style,
            TextColor = bl.TextColor,
            TextAlign = Enum.TryParse<TextAlignType>(bl.TextAlign, true, out var ta) ? ta : TextAlignType.Left,
            LineHeight = bl.LineHeight,
            ImageLocalId = imgEntity?.ResponseObject?.LocalId ?? -1,
            // Prefer the cloud ID of the resolved image; fall back to the layer's own loaded cloud ID.
            ImageCloudId = (imgEntity?.ResponseObject as ImageLocalEntity)?.CloudId ?? bl.ImageCloudId,
            VideoLocalId = bl.VideoLocalId,
            VideoCloudId = _blazorMediaHelperService?.GetVideoCloudId(bl.VideoLocalId) is { Length: > 0 } resolvedVid
                ? resolvedVid
                : bl.VideoCloudId,
            ObjectFit = Enum.TryParse<MediaDisplayMode>(bl.ObjectFit, true, out var of) ? of : MediaDisplayMode.Cover,
            BorderWidth = bl.BorderWidth,
            BorderColor = bl.BorderColor,
            ShadowX = bl.ShadowX,
            ShadowY = bl.ShadowY,
            ShadowBlur = bl.ShadowBlur,
            ShadowColor = bl.ShadowColor,
            Filter = bl.Filter,
            GroupId = bl.GroupId,
            GroupName = bl.GroupName,
            SourceLayerId = bl.SourceLayerId,
            PoseIndex = bl.PoseIndex,
            AspectRatio = bl.AspectRatio,
            SelectedAiContentType = bl.SelectedAiContentType,
            ImageAlignment = bl.ImageAlignment == AlignmentType.Custom ? AlignmentType.Custom : bl.ImageAlignment,
            ChromeKeyColor = bl.ChromeKeyColor,
            ChromeKeyThreshold = bl.ChromeKeyThreshold,
            ClearBackground = bl.ClearBackground,
            SelectedLeadAnswerNumber = Enum.TryParse<LeadAnswerType>(bl.SelectedLeadAnswerNumber, out var la) ? la : LeadAnswerType.NoQuestion,
            LayerSettingsJson = bl.LayerSettingsJsonRaw,
        };

        // Returns a new entity; the view model layer itself is not modified.
        return entity;
    }

    /// <summary>
    /// FontStyle string to (isItalic, style) tuple.
    /// </summary>
    private static (bool isItalic, FontWeightType style) ParseFontStyle(string? style)
    {
        // A null or empty style gives non-italic Normal.
        if (string.IsNullOrEmpty(style))
            return (false, FontWeightType.Normal);

        // Both checks are case-insensitive substring matches, so "Bold Italic" gives (true, Bold)
        // and "SemiBold" also counts as bold.
        bool isBold = style.Contains("bold", StringComparison.OrdinalIgnoreCase);
        bool isItalic = style.Contains("italic", StringComparison.OrdinalIgnoreCase);

        if (isBold && isItalic) return (true, FontWeightType.Bold);
        if (isBold) return (false, FontWeightType.Bold);
        if (isItalic) return (true, FontWeightType.Normal);
        return (false, FontWeightType.Normal);
    }

    /// <summary>
    /// Shape type string to ShapeType enum.
    /// </summary>
    private static ShapeType ParseShapeType(string shape)
    {
        // Matching is exact and case-sensitive: "Circle", null or any unlisted name all become
        // Rectangle.
        return shape switch
        {
            "rect" or "rectangle" => ShapeType.Rectangle,
            "circle" => ShapeType.Circle,
            "triangle" => ShapeType.Triangle,
            "star" => ShapeType.Star,
            "diamond" => ShapeType.Diamond,
            "hexagon" => ShapeType.Hexagon,
            "arrow" => ShapeType.Arrow,
            _ => ShapeType.Rectangle,
        };
    }

    /// <summary>
    /// Layer type legacy-string → Blazor catalog key. Unknown types fall back to "Image".
    /// </summary>
    private static string ParseLayerType(string type)
    {
        // A name the catalog does not know returns null, which falls back to "Image".
        return TemplateLayerCatalog.Get(type)?.Key ?? "Image";
    }

    /// <summary>
    /// Refreshes the current and local galleries matching the saved template's type.
    /// </summary>
    private void RefreshGalleryAfterSave(TemplateLocalEntity entity)
    {
        // Does nothing without a template service.
        if (_templateService == null) return;
        // Only Photo, VideoPrint and GifVideo trigger refreshes; any other type does nothing.
        switch (entity.TemplateType)
        {
            case TemplateType.Photo:
                // Each case refreshes the current gallery (passing -1 and this method's name) and
                // then the full local list for the saved template's id.
                _templateService.RequestUpdateCurrentPhotoTemplateGallery(-1, nameof(RefreshGalleryAfterSave));
                _templateService.RequestUpdateAllLocalPhotoTemplates(entity.LocalId);
                break;
            case TemplateType.VideoPrint:
                _templateService.RequestUpdateCurrentVideoPrintTemplateGallery(-1, nameof(RefreshGalleryAfterSave));
                _templateService.RequestUpdateAllLocalVideoTemplates(entity.LocalId);
                break;
            case TemplateType.GifVideo:
                _templateService.RequestUpdateCurrentVideoGifTemplateGallery(-1, nameof(RefreshGalleryAfterSave));
                _templateService.RequestUpdateAllLocalVideoGifTemplates(entity.LocalId);
                break;
        }
    }

    #endregion

    #region Load

    /// <summary>
    /// Any false result from the loader is discarded, so callers cannot tell whether a template was
    /// loaded.
    /// </summary>
    public void LoadFromEntity(int templateLocalId) => LoadFromBlazorEntity(templateLocalId);

    private bool LoadFromBlazorEntity(int legacyLocalId)
    {
        // Without a repository, nothing changes and false is returned.
        if (_blazorTemplateRepository == null) return false;

        TemplateLocalEntity? entity = null;
        // First try by EditingTemplateId (preferred)
        if (!string.IsNullOrEmpty(EditingTemplateId) && int.TryParse(EditingTemplateId, out var tplId) && tplId > 0)
            entity = _blazorTemplateRepository.GetById(tplId);
        // Fallback to legacy id if doesn't match
        if (entity == null && legacyLocalId > 0)
            entity = _blazorTemplateRepository.GetById(legacyLocalId);

        // A deleted template, or no match under either id, leaves the editor state untouched.
        if (entity == null || entity.Deleted) return false;

        // Store the actual ID for future saves
        EditingTemplateId = entity.LocalId.ToString();
        TemplateName = entity.Name;
        CoverImageLocalId = entity.LoadedCoverImageLocalId;
        CoverMediaType = entity.CoverMediaType;
        CanvasWidth = entity.CanvasWidth;
        CanvasHeight = entity.CanvasHeight;
        // A missing background falls back to solid white.
        BackgroundColor = entity.BackgroundColor ?? MakeSolidBg("#FFFFFF");
        // _isHydrating is raised only around the flag and price assignments and is reset in
        // finally, even if a setter throws.
        _isHydrating = true; try
        {
            Use2InchCut = entity.Use2InchCut;
            CombineTwoUpToFourBySix = entity.CombineTwoUpToFourBySix;
            PrintTwoAtOnce = entity.PrintTwoAtOnce;
            SeparateAiEffectPerLayer = entity.SeparateAiEffectPerLayer;
            // Load per-template session/print price pairs so an open template keeps its override across editor close/reopen.
            OverrideSessionPriceActive = entity.OverrideSessionPriceActive;
            // Prices are formatted back to strings with FormatPrice, the reverse of ParsePrice in
            // SaveToService.
            OverrideSessionPrice = FormatPrice(entity.OverrideSessionPrice);
            OverridePrintPriceActive = entity.OverridePrintPriceActive;
            OverridePrintPrice = FormatPrice(entity.OverridePrintPrice);
        }
        finally { _isHydrating = false; }
        // Writes the backing field directly; the insert path reads it through
        // CreatingTemplateType.
        _creatingTemplateType = entity.TemplateType;

        // Convert BlazorTemplateLayer entities → TemplateLayer view models
        var newLayers = new List<TemplateViewModelLayer>();
        foreach (var tl in entity.Layers)
        {
            // The second argument is true when the template has never been marked as
            // user-modified.
            var viewModelLayer = FromBlazorEntityLayer(tl, !entity.UserModifiedAt.HasValue);

            // If local image available, load the src for preview
            if (tl.ImageLocalId > 0 && _imageService != null)
            {
                try
                {
                    // A failed or throwing image lookup leaves whatever ImageData the conversion
                    // produced.
                    var imgResponse = _imageService.GetByLocalId(tl.ImageLocalId);
                    if (imgResponse.Success)
                        viewModelLayer.ImageData = _blazorMediaHelperService.GetMediaSrcSmall(tl.ImageLocalId);
                }
                catch (Exception) { }
            }

            // Drop video references whose file is not available locally.
            if (viewModelLayer.VideoLocalId > 0 && _blazorMediaHelperService != null
                && !_blazorMediaHelperService.IsVideoLocallyAvailable(viewModelLayer.VideoLocalId))
            {
                // Only the video reference is cleared; the layer itself is still added.
                viewModelLayer.VideoLocalId = 0;
            }

            newLayers.Add(viewModelLayer);
        }
        // Replaces the whole layer list in one assignment instead of editing it in place.
        Layers = newLayers;

        SelectedLayerId = null; // Don't select text by default on load
        ZoomPercent = 100;
        IsEditorMode = true;
        ShouldNavigateToEditor = true;
        // Runs after Layers is set, so it checks the fonts of the newly loaded layers.
        ComputeMissingFonts();

        // Mark the loaded state so LeaveEditorAsync can skip a redundant save when nothing
        // has actually changed. Without this, every editor close did a full re-save round
        // trip plus a gallery refresh.
        _loadedStateSnapshot = ComputeStateSnapshot();
        // Runs after the baseline snapshot is taken, so loading cancels any queued autosave and
        // does not count as a user edit.
        CancelPendingAutoSave();
        _userEditedSinceInit = false;

        return true;
    }

    #endregion

    #region Debug Logging

    /// <summary>
    /// Calls to this method are compiled only when the DEBUG or DEVICELOG symbol is defined where
    /// the call is made.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("DEVICELOG")]
    private static void LogFont(string message)
    {
        // Each message gets the "[FONT] " prefix so it can be found in trace output.
        System.Diagnostics.Trace.WriteLine("[FONT] " + message);
    }

    #endregion
}
