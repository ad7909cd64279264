using GalriVio.Client.FileManagementLibrary.Helpers.Fonts;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// ViewModel for the template editor.
/// </summary>
public partial class TemplateEditorViewModel : ObservableObject
{
    /// <summary>Recompute <see cref="HasMissingFonts"/>/<see cref="MissingFontsCsv"/> from the
    /// current layers + the installed system fonts. Embedded families are checked through the
    /// image service; all other families against <see cref="SystemFonts"/>.</summary>
    private void ComputeMissingFonts()
    {
        try
        {
            // Only the first family of a CSS-style list counts, with quotes stripped: "'Open
            // Sans', Arial" checks "Open Sans" and ignores the fallback. Names are deduplicated
            // ignoring case.
            var referenced = Layers
                .Where(l => (l.Type == "text" || l.Type == "leadanswer") && !string.IsNullOrWhiteSpace(l.FontFamily))
                .Select(l => l.FontFamily!.Split(',')[0].Trim().Trim('\'').Trim('"'))
                .Where(f => !string.IsNullOrEmpty(f))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (referenced.Count == 0)
            {
                MissingFonts = new List<string>();
                OnPropertyChanged(nameof(HasMissingFonts));
                OnPropertyChanged(nameof(MissingFontsCsv));
                return;
            }

            // Embedded families are judged by the image service, system families by SystemFonts
            // (case-insensitive).
            var presentFonts = new HashSet<string>(SystemFonts, StringComparer.OrdinalIgnoreCase);
            // An embedded family with no image service counts as resolvable, so it is never
            // reported missing in that case.
            bool IsResolvable(string family) =>
                EmbeddedFontRegistry.IsEmbedded(family) ? _imageService?.IsFontResolvable(family) ?? true : presentFonts.Contains(family);

            var missing = referenced.Where(f => !IsResolvable(f)).ToList();

            MissingFonts = missing;
            OnPropertyChanged(nameof(HasMissingFonts));
            OnPropertyChanged(nameof(MissingFontsCsv));
        }
        catch (Exception)
        {
            // Any failure leaves the list empty, so no font is flagged as missing.
            MissingFonts = new List<string>();
        }
    }

    /// <summary>
    /// Re-baseline the dirty snapshot after a cloud-restored layer field changes. As long as the
    /// user hasn't made any manual edits in the meantime, the snapshot is recomputed (otherwise the
    /// *next* user edit would diff against the pre-restore snapshot and report the entire restored
    /// layer as "changed").
    /// </summary>
    private void RefreshBaselineAfterCloudRestore(string reason)
    {
        // Re-baselining after a manual edit would fold that edit into the snapshot and hide it
        // from dirty detection.
        if (_userEditedSinceInit)
        {
            return;
        }
        _loadedStateSnapshot = ComputeStateSnapshot();
    }

    /// <summary>
    /// Resolves video-type layer <c>VideoData</c> into a streaming URL and — when no local clip is
    /// known — imports the clip from the cloud by its <c>VideoCloudId</c>.
    /// </summary>
    public async Task LoadVideoBlobUrlsAsync()
    {
        if (_blazorMediaHelperService is null) return;

        bool restoredTrackedField = false;
        foreach (var layer in Layers)
        {
            if (layer.Type != "video" || !string.IsNullOrEmpty(layer.VideoData)) continue;

            int localId = layer.VideoLocalId;
            if (localId <= 0 && !string.IsNullOrEmpty(layer.VideoCloudId))
            {
                // A result of zero or less leaves the layer unchanged, with VideoData still empty.
                localId = await _blazorMediaHelperService.ImportVideoFromCloudAsync(layer.VideoCloudId);
                if (localId > 0)
                {
                    layer.VideoLocalId = localId;
                    // Only a newly imported local id sets this flag. A stream URL built from an
                    // existing local id does not re-baseline.
                    restoredTrackedField = true;
                }
            }

            if (localId > 0)
                layer.VideoData = _blazorMediaHelperService.GetVideoStreamUrl(localId);
        }

        // Re-baseline once after every layer is handled, not once per layer.
        if (restoredTrackedField)
            RefreshBaselineAfterCloudRestore("video");
    }

    /// <summary>
    /// Resolves image-type layer <see cref="TemplateLayer.ImageData"/> when it is empty but the
    /// layer carries an <see cref="TemplateLayer.ImageCloudId"/>: the image is imported from the
    /// cloud and the layer's <c>ImageData</c> is set to the imported image's source.
    /// </summary>
    public async Task RestoreImageDataFromCloudAsync()
    {
        if (_imageService is null || _blazorMediaHelperService is null) return;

        bool restoredTrackedField = false;
        foreach (var layer in Layers)
        {
            if (layer.Type != "image") continue;
            if (!string.IsNullOrEmpty(layer.ImageData)) continue;
            if (string.IsNullOrEmpty(layer.ImageCloudId)) continue;

            // Each layer has its own try, so a failed import skips only that layer and the rest
            // still restore.
            try
            {
                ImportImageResult importResult =
                    await _imageService.ImportFromCloudByCloudIdAsync(layer.ImageCloudId, false, false);
                if (!importResult.Success || importResult.Image is null)
                    continue;

                layer.ImageData = _blazorMediaHelperService.GetMediaSrc(importResult.Image.LocalId, FileType.Image, ImageVariantType.Original);
                restoredTrackedField = true;
            }
            catch (Exception)
            {
            }
        }

        if (restoredTrackedField)
            RefreshBaselineAfterCloudRestore("image");
    }

    /// <summary>
    /// Resolves the layer's effective <c>objectFit</c>. When <paramref name="applyCaptureDefault"/>
    /// is set, a stored "contain" on a capture-type layer resolves to "cover"; any other stored
    /// value is kept.
    /// </summary>
    private static string ResolveObjectFit(BlazorTemplateLayer bl, bool applyCaptureDefault)
    {
        var stored = bl.ObjectFit.ToString().ToLowerInvariant();
        // Only "contain" is rewritten, and only when the flag is set and the layer is a capture
        // type. "fill" and other values pass through.
        if (applyCaptureDefault && stored == "contain" && LayerTypes.IsCaptureType(bl.LayerType.ToString().ToLowerInvariant()))
            return "cover";
        return stored;
    }

    /// <summary>
    /// Builds a canvas <see cref="TemplateLayer"/> from a layer dto via the shared mapper, then
    /// resolves its objectFit (see <see cref="ResolveObjectFit"/>).
    /// </summary>
    private static TemplateLayer FromBlazorEntityLayer(BlazorTemplateLayer bl, bool applyCaptureFitDefault = false)
    {
        var layer = TemplateLayerMapper.FromBlazorEntityLayer(bl);
        // This overwrites whatever objectFit the shared mapper set.
        layer.ObjectFit = ResolveObjectFit(bl, applyCaptureFitDefault);
        return layer;
    }

    public TemplateType CreatingTemplateType => _creatingTemplateType;

    private static TemplateSize FindTemplateSize(int width, int height)
    {
        // Width and height must match exactly. A size listed only in the other orientation won't
        // match and becomes Custom.
        var size = TemplateSize.GetAllPaperSizes().FirstOrDefault(x => x.Width == width && x.Height == height);
        if (size == null)
            size = new TemplateSize(TemplateSizeType.Custom, width, height);
        return size;
    }

    private bool IsLayoutSelected(LayoutOption l) => l.Id == SelectedLayoutId;
    private bool IsThemeSelected(StyleTheme t) => t.Id == SelectedStyleId;
    private bool IsStyleSelected(StyleTheme t) => t.Id == SelectedStyleId;

    /// <summary>Shortens long strings for diagnostics (keeps a prefix + char count).</summary>
    internal static string TruncateForClipboardDebug(string raw)
    {
        // Strings of up to 40 characters come back unchanged. A 100-character string becomes its
        // first 20 characters followed by "…(100ch)".
        if (raw.Length <= 40) return raw;
        return $"{raw.Substring(0, 20)}…({raw.Length}ch)";
    }
}
