/*
 * Composites a template's layers, in list order, into one output media item. Each layer is drawn
 * onto an in-memory Skia canvas until a video layer is placed. From then on the canvas snapshot
 * becomes the backdrop of a video, and each later layer is burned into it by the video service,
 * writing a new temporary mp4 for every step and deleting the previous one. Shadows are drawn
 * before their layer and outward borders after it, so the shadow sits underneath and the border on
 * top. Placeholder bitmaps for empty slots are shared by all instances through a static cache that
 * is guarded by a lock and capped by byte size.
 */
using System;
using System.         Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.BarcodeLibrary.Services;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using SkiaSharp;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    /// <summary>
    /// Holds only the injected services and the font-fallback list of the most recent render. All
    /// per-render state lives in a RenderTarget that is created inside Render and passed to every
    /// overlay helper.
    /// </summary>
    public class TemplateRender
    {
        /// <summary>
        /// A render pass keeps its image frame in memory and only builds the output media at
        /// the end. Once a video layer is placed, the target becomes a video and every further
        /// layer is overlaid onto it one at a time.
        /// </summary>
        private sealed class RenderTarget
        {
            /// <summary>
            /// Render starts with Image set. After a successful video overlay, Video is assigned
            /// before Image is disposed and nulled, so at any moment only one of the two drives
            /// drawing.
            /// </summary>
            public SkiaCompositor? Image;
            public MediaData? Video;

            /// <summary>
            /// Every overlay helper branches on this flag. A failed video overlay leaves Image in
            /// place, so the render stays on the image path and that layer is simply dropped.
            /// </summary>
            public bool IsImage => Image != null;
        }

        /// <summary>
        /// Used as the empty canvas when text or an image has to be fitted and rotated before it
        /// can be laid over a video.
        /// </summary>
        private static readonly ColorSettingEntry TransparentFill = new()
        {
            FillType = ColorFillType.Solid,
            Color1 = "#00000000",
        };

        /// <summary>
        /// Guards both the dictionary and the running byte total, so the two are always read and
        /// changed together.
        /// </summary>
        private static readonly object _placeholderCacheLock = new();
        /// <summary>
        /// Keys are built in GetPlaceholderBytes from the layer type, size, name, pose index and
        /// template type, and compared ordinally.
        /// </summary>
        private static readonly Dictionary<string, byte[]> _placeholderCache = new(StringComparer.Ordinal);

        /// <summary>
        /// Hard ceiling on the long-lived placeholder cache (entries are unique per
        /// size + template type, so the set of sizes has to be capped explicitly).
        /// </summary>
        private const long PlaceholderCacheMaxBytes = 16L * 1024 * 1024;
        /// <summary>
        /// Running sum of the lengths of the cached arrays. It is only changed under the lock, and
        /// it goes back to zero whenever the cache is cleared.
        /// </summary>
        private static long _placeholderCacheBytes;

        /// <summary>
        /// Themed gradient behind an empty slot; logo, text and shape layers have none.
        /// </summary>
        private static ColorSettingEntry? LayerPlaceholderGradient(string type)
        {
            // A null result makes GetPlaceholderBaseBytes return null, so these types never get a
            // placeholder. Types the catalog does not know also get null.
            if (type is "Logo" or "Text" or "Shape")
                return null;

            var def = TemplateLayerCatalog.Get(type);
            return def != null ? Gradient(def.GradientStart, def.GradientEnd) : null;
        }

        /// <summary>
        /// Linear two-color gradient at a fixed 135 degree angle, built from the catalog's start
        /// and end colors.
        /// </summary>
        private static ColorSettingEntry Gradient(string c1, string c2) => new()
        {
            FillType = ColorFillType.Gradient,
            GradientType = ColorGradientType.Linear,
            Color1 = c1,
            Color2 = c2,
            LineerGradientAngle = 135,
        };


        private readonly IFileTypeMapper _fileTypeMapper;
        private readonly ImageProcessorLocalService _imageService;
        private readonly AudioProcessorLocalService _audioService;
        private readonly IVideoProcessorService _videoService;
        /// <summary>
        /// Replaced at the end of every Render call that completes. It holds the font families that
        /// could not be resolved, or an empty array when all resolved.
        /// </summary>
        public IReadOnlyList<string> LastRenderFontFallbacks { get; private set; } = Array.Empty<string>();
        /// <summary>
        /// Only stores the services; nothing is resolved or validated here.
        /// </summary>
        public TemplateRender( IFileTypeMapper fileTypeMapper, ImageProcessorLocalService imageService,
            AudioProcessorLocalService audioService, IVideoProcessorService videoService)
        {
            _fileTypeMapper = fileTypeMapper;
            _audioService = audioService;
            _imageService = imageService;
            _videoService = videoService;
        }

        /// <summary>
        /// Layers are processed strictly in list order, so a later layer paints over an earlier
        /// one. The result is a lossless PNG while no video has been placed; otherwise it is the
        /// latest video MediaData produced by the overlay chain.
        /// </summary>
        public MediaData Render(TemplateRenderInput input)
        {
            // Case-insensitive, so a family named in different casing across several text layers
            // is reported once.
            var fontWarnings = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The canvas has the full output size and starts filled with the background color.
            // Every layer position is in these pixels.
            var target = new RenderTarget
            {
                Image = _imageService.CreateCompositor(input.OutputSize.Width, input.OutputSize.Height, input.BackgroundColor),
            };
            for (var i = 0; i < input.LayerInputs.Count; i++)
            {
                var layerInput = input.LayerInputs[i];
                // The size is truncated to int before the test, so a 0.6-pixel-wide layer counts
                // as width 0 and is skipped entirely, shadow and border included.
                if ((int)layerInput.Width <= 0 || (int)layerInput.Height <= 0)
                    continue;

                byte[]? overlayImageData = null;
                // Capture layer types are decided by the catalog and handled first. Every other
                // type is dispatched below on its LayerType string.
                if (TemplateLayerCatalog.UsesCapture(layerInput.LayerType))
                {
                    if (layerInput?.Media == null)
                    {
                        // Empty capture slot: draw its placeholder (asset, gradient, icon and name).
                        var placeholder = GetPlaceholderBytes(layerInput!, input);
                        // Null means the type has no placeholder gradient, so nothing at all is
                        // drawn for the slot.
                        if (placeholder == null)
                            continue;

                        // Only capture placeholders get the layer filter. Empty video, image and
                        // static slots further down draw their placeholder unfiltered.
                        placeholder = ApplyFilterIfAny(placeholder, layerInput!);
                        OverlayShadowIfNeeded(target, placeholder, layerInput!, input);
                        OverlayImageOnResult(target, placeholder, MediaDisplayMode.Fill, layerInput!, input);
                        // Empty capture slots whose type produces video get no outward border.
                        if (!TemplateLayerCatalog.ProducesVideo(layerInput!.LayerType)) OverlayOutwardStrokeIfNeeded(target, layerInput, input);
                        continue;
                    }

                    var lmedia = layerInput.Media;
                    // In preview mode this branch is skipped and the target stays an image. The
                    // layer is then drawn only if its media is an ImageLocalEntity; otherwise
                    // overlayImageData stays null and the layer is skipped.
                    if (!input.PreviewMode && lmedia is VideoLocalEntity videoLayer)
                    {
                        // The cover image drives the shadow shape of the video layer.
                        var coverImage = _imageService.Repository.GetById(videoLayer.CoverImageLocalId);
                        if (coverImage != null)
                            OverlayShadowIfNeeded(target, coverImage.GetImageBytes(), layerInput!, input);

                        // The first successful call here turns the render target from an image
                        // into a video for all remaining layers.
                        OverlayVideoOnResult(target, videoLayer, layerInput!, input, layerInput!.ObjectFit);
                        continue;
                    }

                    if (lmedia is ImageLocalEntity mediaLayer)
                        overlayImageData = mediaLayer.GetImageBytes();
                }
                else
                {
                    // Unlike capture slots, a plain video layer is overlaid as video even in
                    // preview mode.
                    if (layerInput!.LayerType == "Video")
                    {
                        var videoMedia = layerInput.Media;
                        if (videoMedia == null)
                        {
                            // Empty non-capture slots are drawn only when the input asks for
                            // placeholders, whereas empty capture slots above are always drawn.
                            if (!input.DrawEmptyTemplateMediaPlaceholders)
                                continue;

                            var placeholder = GetPlaceholderBytes(layerInput, input);
                            if (placeholder == null)
                                continue;

                            OverlayShadowIfNeeded(target, placeholder, layerInput, input);
                            OverlayImageOnResult(target, placeholder, MediaDisplayMode.Fill, layerInput, input);
                            continue;
                        }

                        if (videoMedia is VideoLocalEntity staticVideo)
                        {
                            var coverImage = _imageService.Repository.GetById(staticVideo.CoverImageLocalId);
                            if (coverImage != null)
                                OverlayShadowIfNeeded(target, coverImage.GetImageBytes(), layerInput, input);

                            OverlayVideoOnResult(target, staticVideo, layerInput, input, layerInput.ObjectFit);
                            continue;
                        }

                        // An image placed in a video slot takes the shared image path at the end
                        // of the loop, the same as a still layer.
                        if (videoMedia is ImageLocalEntity videoImage)
                            overlayImageData = videoImage.GetImageBytes();
                    }
                    else if (layerInput.LayerType is "Image" or "Logo")
                    {
                        var imageMedia = layerInput.Media;
                        if (imageMedia == null)
                        {
                            if (!input.DrawEmptyTemplateMediaPlaceholders)
                                continue;

                            var placeholder = GetPlaceholderBytes(layerInput, input);
                            if (placeholder == null)
                                continue;

                            OverlayShadowIfNeeded(target, placeholder, layerInput, input);
                            OverlayImageOnResult(target, placeholder, MediaDisplayMode.Fill, layerInput, input);
                            continue;
                        }

                        if (imageMedia is ImageLocalEntity staticImage)
                            overlayImageData = staticImage.GetImageBytes();
                    }
                    else if (layerInput.LayerType == "Text")
                    {
                        // The shadow is rendered from the same text and layout, and is drawn first
                        // so it lies under the glyphs.
                        OverlayTextShadowIfNeeded(target, layerInput.TextContent, layerInput, input);
                        OverlayTextOnResult(target, layerInput.TextContent, layerInput, input, fontWarnings);
                        continue;
                    }
                    else if (layerInput.LayerType == "LeadAnswer")
                    {
                        var leadAnswerText = layerInput.LeadAnswerText;
                        // An empty answer draws nothing, not even a shadow.
                        if (string.IsNullOrEmpty(leadAnswerText))
                            continue;

                        OverlayTextShadowIfNeeded(target, layerInput.LeadAnswerText, layerInput, input);
                        OverlayTextOnResult(target, layerInput.LeadAnswerText, layerInput, input, fontWarnings);
                        continue;
                    }
                    else if (layerInput.LayerType == "QR" || TemplateLayerCatalog.DrawsQrCode(layerInput.LayerType))
                    {
                        // TextColor becomes the QR foreground and BorderColor its background,
                        // which defaults to white. The PNG then follows the shared image path, but
                        // it gets no outward stroke because that helper skips QR types.
                        if (string.IsNullOrEmpty(layerInput?.QrData))
                            continue;

                        overlayImageData = BarcodeGenerator.GenerateQrPng(layerInput.QrData, HexToDrawingColor(layerInput.TextColor), string.IsNullOrEmpty(layerInput.BorderColor) ? Color.White : HexToDrawingColor(layerInput.BorderColor));
                    }
                    else if (layerInput.LayerType == "Color")
                    {
                        // Color layers build their shadow from a blank image of the fill before
                        // the fill itself is drawn.
                        OverlayColorShadowIfNeeded(target, layerInput, input);
                        OverlayColorOnResult(target, layerInput, input);
                        continue;
                    }
                    else if (layerInput.LayerType == "Shape")
                    {
                        OverlayShapeShadowIfNeeded(target, layerInput, input);
                        OverlayShapeOnResult(target, layerInput, input);
                        continue;
                    }
                    else if (TemplateLayerCatalog.DrawsSuppliedImage(layerInput.LayerType))
                    {
                        var media = layerInput.Media;
                        if (media == null)
                        {
                            if (!input.DrawEmptyTemplateMediaPlaceholders)
                                continue;

                            // Unfilled static layer: placeholder asset with its name and icon.
                            var placeholder = GetPlaceholderBaseBytes(layerInput);
                            if (placeholder == null)
                                continue;

                            // This placeholder is rebuilt on every render; only
                            // GetPlaceholderBytes results are cached.
                            placeholder = OverlayPlaceholderContent(placeholder, layerInput, input);
                            OverlayShadowIfNeeded(target, placeholder, layerInput, input);
                            OverlayImageOnResult(target, placeholder, MediaDisplayMode.Fill, layerInput, input);
                            continue;
                        }

                        if (media is ImageLocalEntity imageLayer)
                            overlayImageData = imageLayer.GetImageBytes();
                    }
                }

                // Shared tail for image bytes from any branch: filter, optional chroma key,
                // shadow, image, border.
                if (overlayImageData == null || overlayImageData.Length == 0)
                    continue;

                // The filter runs before chroma keying, so the key color is matched against the
                // filtered pixels.
                overlayImageData = ApplyFilterIfAny(overlayImageData, layerInput!);

                // On Android, the image of a Video layer is not chroma keyed here.
                // OverlayVideoOnResult also turns keying off on Android.
                var keyedOnDevice = OperatingSystem.IsAndroid() && layerInput!.LayerType == "Video";
                if (layerInput!.ClearBackground && !keyedOnDevice)
                    overlayImageData = _imageService.ApplyChromaKey(overlayImageData, layerInput.ChromeKeyColor, layerInput.ChromeKeyThreshold);

                // This order puts the shadow under the image and the outward border over it;
                // swapping the calls would let the shadow cover the layer.
                OverlayShadowIfNeeded(target, overlayImageData, layerInput, input);
                OverlayImageOnResult(target, overlayImageData, layerInput.ObjectFit, layerInput, input);
                OverlayOutwardStrokeIfNeeded(target, layerInput, input);
            }

            // A fresh empty array when every font resolved, so the previous render's warnings
            // never carry over.
            LastRenderFontFallbacks = fontWarnings.Count > 0 ? fontWarnings.ToList() : Array.Empty<string>();

            if (target.IsImage)
            {
                // Lossless PNG intermediate; later steps decode and re-encode these bytes.
                var imageData = input.FastIntermediateEncode
                    ? target.Image!.SnapshotEncodedFastLosslessPng()
                    : target.Image!.SnapshotEncoded(SKEncodedImageFormat.Png, 100);
                // The compositor is disposed only after the snapshot is encoded, since the bytes
                // come from it.
                target.Image.Dispose();
                target.Image = null;

                return new MediaData
                {
                    Data = imageData,
                    Type = MediaType.Image,
                };
            }

            // Fallback when no video was set: an empty image payload rather than null.
            return target.Video ?? new MediaData { Data = Array.Empty<byte>(), Type = MediaType.Image };
        }

        /// <summary>
        /// On an image target all styling is passed to the compositor. On a video target only the
        /// mode, box and rotation are passed on.
        /// </summary>
        private void OverlayImageOnResult(RenderTarget target, byte[] imageData, MediaDisplayMode mode, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            if (target.IsImage)
            {
                _imageService.DrawImageLayer(target.Image!, imageData, mode, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.Rotation, layerInput.CornerRadius, layerInput.Opacity);
                return;
            }

            OverlayRotatableImageOnVideo(target, imageData, mode, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.Rotation, input);
        }

        private void OverlayVideoOnResult(RenderTarget target, VideoLocalEntity video, LayerRenderInput layerInput, TemplateRenderInput input, MediaDisplayMode mode)
        {
            // Chroma keying of the clip is never requested on Android.
            var clearBackground = layerInput.ClearBackground && !OperatingSystem.IsAndroid();
            // Thresholds outside 1..255 fall back to 30: for example 0 or 300 becomes 30, while
            // 120 is kept.
            var keyThreshold = layerInput.ChromeKeyThreshold is > 0 and <= 255 ? layerInput.ChromeKeyThreshold : 30;
            // An empty filter or "none" is passed as null, which means no filter.
            var filter = string.IsNullOrEmpty(layerInput.Filter) || layerInput.Filter == "none" ? null : layerInput.Filter;

            if (target.IsImage)
            {
                // The composited image so far becomes the backdrop the clip is placed on.
                var baseImageBytes = target.Image!.SnapshotEncoded(SKEncodedImageFormat.Png, 100);
                // Importing stores the snapshot so the video service gets a file path for the
                // backdrop.
                var importResp = _imageService.ImportImageFromData(baseImageBytes, null);
                if (!importResp.Success || importResp.Image == null)
                    return;

                var overlayVideoOutputPath = GetTempVideoPath();
                var mediaData = _videoService.OverlayVideoOnImage(
                    importResp.Image.LocalPath, video, overlayVideoOutputPath,
                    (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height,
                    mode, input.OutputSize.Width, input.OutputSize.Height,
                    clearBackground,
                    layerInput.ChromeKeyColor, keyThreshold, filter);

                // On failure the target stays an image and this clip is left out.
                if (!mediaData.Success)
                    return;

                // Video is assigned before the compositor is released, so the target is never left
                // with neither.
                target.Video = mediaData;
                target.Image.Dispose();
                target.Image = null;
                return;
            }

            // Every step writes to a new temp file. The old file is deleted only after the new one
            // succeeded, so a failure keeps the last good video.
            var nextVideoOutputPath = GetTempVideoPath();
            var nextMedia = _videoService.OverlayVideoOnVideo(
                target.Video!.FilePath, video.LocalPath, nextVideoOutputPath,
                (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height,
                mode, clearBackground,
                layerInput.ChromeKeyColor, keyThreshold, filter);

            if (!nextMedia.Success)
                return;

            CleanupTempFile(target.Video!.FilePath);
            target.Video = nextMedia;
        }

        /// <summary>
        /// Font resolution is checked and recorded whichever kind of target is active.
        /// </summary>
        private void OverlayTextOnResult(RenderTarget target, string? text, LayerRenderInput layerInput, TemplateRenderInput input, ICollection<string> fontWarnings)
        {
            if (string.IsNullOrEmpty(text))
                return;

            // Blank family names are not checked or reported.
            if (!string.IsNullOrWhiteSpace(layerInput.FontFamily) && !_imageService.IsFontResolvable(layerInput.FontFamily))
                fontWarnings.Add(layerInput.FontFamily);

            if (target.IsImage)
            {
                // On the canvas, rotation, italics and opacity are handled directly by the
                // compositor.
                _imageService.DrawTextLayer(target.Image!, text!, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.FontFamily, layerInput.FontSize, layerInput.FontStyle, layerInput.TextColor, layerInput.TextAlign, false, null, 0, layerInput.Italic, layerInput.Opacity, layerInput.Rotation);
                return;
            }

            // Rotated text over video is first rendered onto a transparent layer-sized image, then
            // rotated and overlaid as an image. Unrotated text goes straight to the video service,
            // which takes no italic flag or opacity.
            if (Math.Abs(layerInput.Rotation) > 0.001)
            {
                var textW = (int)layerInput.Width;
                var textH = (int)layerInput.Height;
                if (textW <= 0 || textH <= 0)
                    return;

                var textBytes = _imageService.OverlayText(
                    _imageService.CreateBlankImage(textW, textH, TransparentFill),
                    text!, 0, 0, textW, textH,
                    layerInput.FontFamily, layerInput.FontSize, layerInput.FontStyle,
                    layerInput.TextColor, layerInput.TextAlign, false, 100, null, 0, layerInput.Italic,
                    layerInput.Opacity);
                if (!textBytes.Success || textBytes.Data == null)
                    return;

                OverlayRotatableImageOnVideo(target, textBytes.Data, MediaDisplayMode.Fill, (int)layerInput.X, (int)layerInput.Y, textW, textH, layerInput.Rotation, input);
                return;
            }

            var nextVideoOutputPath = GetTempVideoPath();
            var media = _videoService.OverlayText(target.Video!.FilePath, nextVideoOutputPath, text!, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.FontFamily, layerInput.FontSize, layerInput.FontStyle, layerInput.TextColor, layerInput.TextAlign);

            if (!media.Success)
                return;

            CleanupTempFile(target.Video!.FilePath);
            target.Video = media;
        }

        private void OverlayColorOnResult(RenderTarget target, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            if (target.IsImage)
            {
                // Rotated fills become a layer-sized image drawn with rotation and zero corner
                // radius. Unrotated fills use the direct color drawing call.
                if (Math.Abs(layerInput.Rotation) > 0.001)
                {
                    var colorBytes = _imageService.CreateBlankImage((int)layerInput.Width, (int)layerInput.Height, layerInput.FillColor);
                    if (colorBytes != null && colorBytes.Length > 0)
                        _imageService.DrawImageLayer(target.Image!, colorBytes, MediaDisplayMode.Fill, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.Rotation, 0, layerInput.Opacity);
                    return;
                }

                _imageService.DrawColorLayer(target.Image!, layerInput.FillColor, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.Opacity);
                return;
            }

            var outputPath = GetTempVideoPath();
            // On video only Color1 is used, defaulting to white, together with the layer box; a
            // gradient fill is reduced to its first color.
            var media = _videoService.OverlayColor(target.Video!.FilePath, outputPath, layerInput.FillColor?.Color1 ?? "#FFFFFF", (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height);
            if (!media.Success)
                return;

            CleanupTempFile(target.Video!.FilePath);
            target.Video = media;
        }

        /// <summary>
        /// Returns the input unchanged when there is no filter, when the filter call fails or when
        /// it throws, so filtering never drops a layer.
        /// </summary>
        private byte[] ApplyFilterIfAny(byte[] data, LayerRenderInput layerInput)
        {
            if (data == null || data.Length == 0)
                return data;

            if (string.IsNullOrEmpty(layerInput.Filter) || layerInput.Filter == "none")
                return data;

            try
            {
                var result = _imageService.ApplyFilter(data, layerInput.Filter);
                return result.Success ? result.Data! : data;
            }
            catch
            {
                return data;
            }
        }

        private void OverlayShapeOnResult(RenderTarget target, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            // The shape enum is cast across libraries by its underlying value. A missing fill
            // becomes "transparent".
            var shapeBytes = _imageService.RenderShapeToImage((GalriVio.Client.ImageProcessorLibrary.Enums.ShapeType)layerInput.ShapeType, layerInput.FillColor?.Color1 ?? "transparent", (int)layerInput.Width, (int)layerInput.Height, borderWidth: layerInput.BorderWidth, borderColorHex: layerInput.BorderColor);
            if (shapeBytes == null || shapeBytes.Length == 0)
                return;

            // Only rectangles keep the corner radius. Other shapes use their own outline.
            var shapeCornerRadius = layerInput.ShapeType == ShapeType.Rectangle ? layerInput.CornerRadius : 0;
            if (target.IsImage)
            {
                _imageService.DrawImageLayer(target.Image!, shapeBytes, MediaDisplayMode.Fill, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.Rotation, shapeCornerRadius, layerInput.Opacity);
                return;
            }

            OverlayRotatableImageOnVideo(target, shapeBytes, MediaDisplayMode.Fill, (int)layerInput.X, (int)layerInput.Y, (int)layerInput.Width, (int)layerInput.Height, layerInput.Rotation, input);
        }

        /// <summary>
        /// Border ring (BorderWidth/BorderColor) drawn outside the layer box, capped at half
        /// the layer's short side. QR and shape layers draw their own border.
        /// </summary>
        private void OverlayOutwardStrokeIfNeeded(RenderTarget target, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            if (layerInput.BorderWidth <= 0)
                return;

            if (layerInput.LayerType == "QR" || TemplateLayerCatalog.DrawsQrCode(layerInput.LayerType) || layerInput.LayerType == "Shape")
                return;

            // The ring width is capped at half the short side. For example, BorderWidth 40 on a
            // 60x100 layer gives min(40, 30) = 30, and the inset is Ceiling(30) = 30.
            var strokeWidth = Math.Min(layerInput.BorderWidth, Math.Min(layerInput.Width, layerInput.Height) / 2d);
            var inset = (int)Math.Ceiling(strokeWidth);
            var strokeBytes = _imageService.RenderOutwardStrokeFrame((int)layerInput.Width, (int)layerInput.Height, strokeWidth, string.IsNullOrWhiteSpace(layerInput.BorderColor) ? "#000000" : layerInput.BorderColor, layerInput.CornerRadius);
            if (strokeBytes == null || strokeBytes.Length == 0)
                return;

            // The frame grows by the inset on every side around the same center. With the 60x100
            // example it becomes 120x160 at (X-30, Y-30), so rotating it matches the layer's
            // rotation.
            var frameW = (int)layerInput.Width + inset * 2;
            var frameH = (int)layerInput.Height + inset * 2;
            var frameX = (int)layerInput.X - inset;
            var frameY = (int)layerInput.Y - inset;
            if (target.IsImage)
            {
                _imageService.DrawImageLayer(target.Image!, strokeBytes, MediaDisplayMode.Fill, frameX, frameY, frameW, frameH, layerInput.Rotation, 0, layerInput.Opacity);
                return;
            }

            OverlayRotatableImageOnVideo(target, strokeBytes, MediaDisplayMode.Fill, frameX, frameY, frameW, frameH, layerInput.Rotation, input);
        }

        /// <summary>
        /// Any blur or any non-zero offset turns the shadow on.
        /// </summary>
        private bool HasShadow(LayerRenderInput layerInput) => layerInput.ShadowBlur > 0 || layerInput.ShadowX != 0 || layerInput.ShadowY != 0;

        /// <summary>
        /// Shadows the visible pixels of the overlay image (its own opaque/alpha pixels drive the shadow shape).
        /// Must be called BEFORE overlaying the image itself so the shadow paints under it.
        /// </summary>
        private void OverlayShadowIfNeeded(RenderTarget target, byte[] overlayImageData, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            if (!HasShadow(layerInput))
                return;

            // The overlay's own alpha shapes the shadow. A default color is used when ShadowColor
            // is empty.
            var shadowBytes = _imageService.RenderDropShadow(overlayImageData, (int)layerInput.Width, (int)layerInput.Height, layerInput.ShadowBlur, string.IsNullOrEmpty(layerInput.ShadowColor) ? "#40000000" : layerInput.ShadowColor);
            if (shadowBytes == null || shadowBytes.Length == 0)
                return;

            // Room for the blur is three times the blur radius on each side. For example, blur 4
            // gives inflate 12, so a 100x50 layer gets a 124x74 shadow placed 12 pixels up and
            // left.
            var inflate = (int)Math.Ceiling(layerInput.ShadowBlur * 3);
            var shadowW = (int)layerInput.Width + inflate * 2;
            var shadowH = (int)layerInput.Height + inflate * 2;

            // Shadow offsets are in the layer's own pre-rotation pixels, so they rotate with
            // the layer instead of staying world-fixed.
            var radians = layerInput.Rotation * Math.PI / 180d;
            // Standard 2D rotation of the offset. At 90 degrees, an offset of (10, 0) becomes (0,
            // 10), so a shadow to the right of an upright layer falls below it once the layer is
            // turned.
            var rotatedShadowX = layerInput.ShadowX * Math.Cos(radians) - layerInput.ShadowY * Math.Sin(radians);
            var rotatedShadowY = layerInput.ShadowX * Math.Sin(radians) + layerInput.ShadowY * Math.Cos(radians);
            var finalX = (int)(layerInput.X + rotatedShadowX) - inflate;
            var finalY = (int)(layerInput.Y + rotatedShadowY) - inflate;

            if (target.IsImage)
            {
                // The shadow uses the layer's rotation and opacity, so a half-transparent layer
                // casts a half-transparent shadow.
                _imageService.DrawImageLayer(target.Image!, shadowBytes, MediaDisplayMode.Fill, finalX, finalY, shadowW, shadowH, layerInput.Rotation, 0, layerInput.Opacity);
                return;
            }

            OverlayRotatableImageOnVideo(target, shadowBytes, MediaDisplayMode.Fill, finalX, finalY, shadowW, shadowH, layerInput.Rotation, input);
        }

        /// <summary>
        /// Text is drawn at opacity 1 on a transparent layer-sized canvas so the shadow follows the
        /// glyphs. The layer's opacity is applied when the shadow itself is drawn.
        /// </summary>
        private void OverlayTextShadowIfNeeded(RenderTarget target, string? text, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            if (!HasShadow(layerInput) || string.IsNullOrEmpty(text))
                return;

            var canvasBytes = _imageService.CreateBlankImage((int)layerInput.Width, (int)layerInput.Height, new ColorSettingEntry { FillType = ColorFillType.Solid, Color1 = "#00000000" });
            var media = _imageService.OverlayText(canvasBytes, text!, 0, 0, (int)layerInput.Width, (int)layerInput.Height, layerInput.FontFamily, layerInput.FontSize, layerInput.FontStyle, layerInput.TextColor, layerInput.TextAlign, false, 100, null, 0, layerInput.Italic, 1);
            if (!media.Success)
                return;

            OverlayShadowIfNeeded(target, media.Data!, layerInput, input);
        }

        /// <summary>
        /// Renders the shape again with the same arguments as OverlayShapeOnResult, so the shadow
        /// outline matches what is drawn next.
        /// </summary>
        private void OverlayShapeShadowIfNeeded(RenderTarget target, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            if (!HasShadow(layerInput))
                return;

            var shapeBytes = _imageService.RenderShapeToImage((GalriVio.Client.ImageProcessorLibrary.Enums.ShapeType)layerInput.ShapeType, layerInput.FillColor?.Color1 ?? "transparent", (int)layerInput.Width, (int)layerInput.Height, borderWidth: layerInput.BorderWidth, borderColorHex: layerInput.BorderColor);
            if (shapeBytes == null || shapeBytes.Length == 0)
                return;

            OverlayShadowIfNeeded(target, shapeBytes, layerInput, input);
        }

        /// <summary>
        /// The shadow source is an opaque block of the fill color, so the shadow is a blurred
        /// rectangle of the layer's size.
        /// </summary>
        private void OverlayColorShadowIfNeeded(RenderTarget target, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            if (!HasShadow(layerInput))
                return;

            var canvasBytes = _imageService.CreateBlankImage((int)layerInput.Width, (int)layerInput.Height, layerInput.FillColor);
            OverlayShadowIfNeeded(target, canvasBytes, layerInput, input);
        }

        /// <summary>
        /// Pre-builds the placeholder bytes of empty capture slots (and, when empty template
        /// media placeholders are drawn, of empty video/image/logo slots) so the render pass
        /// finds them in the cache. Best effort: an exception here must never fail the render.
        /// </summary>
        public void PrewarmPlaceholders(TemplateRenderInput input)
        {
            // Uses the same tests Render applies to capture and empty video, image and logo slots,
            // so a later render finds these keys. Placeholders for other empty static slots are
            // not cached and so not prewarmed here.
            try
            {
                foreach (var layer in input.LayerInputs)
                {
                    if (layer == null || layer.Media != null || (int)layer.Width <= 0 || (int)layer.Height <= 0)
                        continue;

                    // The pattern "is X or Y or Z" binds tighter than &&, so the flag gates all
                    // three types.
                    var paintsPlaceholder = TemplateLayerCatalog.UsesCapture(layer.LayerType)
                        || (input.DrawEmptyTemplateMediaPlaceholders && layer.LayerType is "Video" or "Image" or "Logo");

                    if (!paintsPlaceholder)
                        continue;

                    GetPlaceholderBytes(layer, input);
                }
            }
            catch (Exception ex)
            {
                // Only the exception's type name is traced; any failure ends prewarming quietly.
                Trace.WriteLine($"[COVER] yer tutucu on hazirligi dustu ({ex.GetType().Name})");
            }
        }

        /// <summary>
        /// Layers that match in type, size, name, pose index and template type share one cached
        /// array. Width and height use round-trip formatting so that nearby fractional sizes never
        /// share a key.
        /// </summary>
        private byte[]? GetPlaceholderBytes(LayerRenderInput layerInput, TemplateRenderInput input)
        {
            // Cache key intentionally excludes the shadow settings: the shadow is applied
            // downstream by OverlayShadowIfNeeded on the returned bytes.
            var iv = CultureInfo.InvariantCulture;
            var cacheKey = string.Join("|",
                layerInput.LayerType,
                layerInput.Width.ToString("R", iv),
                layerInput.Height.ToString("R", iv),
                layerInput.Name ?? "",
                layerInput.PoseIndex.ToString(iv),
                input.TemplateType.ToString());

            lock (_placeholderCacheLock)
            {
                // A hit returns the cached array instance itself.
                if (_placeholderCache.TryGetValue(cacheKey, out var hit))
                    return hit;
            }

            // Placeholder bitmaps are built outside the lock.
            var gradientBytes = GetPlaceholderBaseBytes(layerInput);
            if (gradientBytes == null)
                return null;

            var bytes = OverlayPlaceholderContent(gradientBytes, layerInput, input);
            // Null or empty results are never cached, so they are rebuilt on each call.
            if (bytes == null || bytes.Length == 0)
                return bytes;

            lock (_placeholderCacheLock)
            {
                // Bound the process-lifetime cache: byte-capped and reset when full.
                if (_placeholderCacheBytes + bytes.Length > PlaceholderCacheMaxBytes)
                {
                    _placeholderCache.Clear();
                    _placeholderCacheBytes = 0;
                }

                if (_placeholderCache.TryAdd(cacheKey, bytes))
                    _placeholderCacheBytes += bytes.Length;
            }

            return bytes;
        }

        /// <summary>Background asset over its themed gradient base, encoded.</summary>
        private byte[]? GetPlaceholderBaseBytes(LayerRenderInput layerInput)
        {
            // Without a gradient there is no base, and the caller draws no placeholder.
            var gradient = LayerPlaceholderGradient(layerInput.LayerType);
            if (gradient == null)
                return null;

            var width = (int)layerInput.Width;
            var height = (int)layerInput.Height;
            var bytes = _imageService.CreateBlankImage(width, height, gradient);
            if (bytes == null)
                return null;

            // The asset is drawn with Contain over the gradient. If that fails, the plain gradient
            // is kept.
            var asset = CaptureBackgroundAssets.GetRaw(layerInput.LayerType);
            if (asset != null)
            {
                var imageResp = _imageService.OverlayImage(bytes, asset, MediaDisplayMode.Contain, 0, 0, width, height);
                if (imageResp.Success && imageResp.Data != null)
                    bytes = imageResp.Data;
            }

            return bytes;
        }

        /// <summary>
        /// Placeholder content for an empty slot: a white template icon centered together with
        /// the layer name (and "Pose N" / "Frame N" for pose slots). Slots too small for the
        /// icon only get the text.
        /// </summary>
        private byte[] OverlayPlaceholderContent(byte[] gradientBytes, LayerRenderInput layerInput, TemplateRenderInput input)
        {
            // An unnamed slot without a pose index gets no text, only the icon.
            var label = layerInput.Name ?? "";

            // A pose/frame slot adds a short "Pose 2" / "Frame 2" tag under its name.
            if (layerInput.PoseIndex > 0)
            {
                // GIF video templates call a slot "Frame"; every other template type calls it
                // "Pose".
                var slotNoun = input.TemplateType == TemplateType.GifVideo ? "Frame" : "Pose";
                label = string.IsNullOrEmpty(label) ? $"{slotNoun} {layerInput.PoseIndex}" : $"{label}\n{slotNoun} {layerInput.PoseIndex}";
            }
            var width = (int)layerInput.Width;
            var height = (int)layerInput.Height;
            // ~5% of the short side, at least 20.
            var nameSize = Math.Max(20d, Math.Min(layerInput.Width, layerInput.Height) * 0.05);

            // Glyph tile sized to the slot.
            var glyphSide = (int)Math.Round(Math.Min(layerInput.Width, layerInput.Height) * 0.22);
            var glyphGap = glyphSide * 0.18;

            // A named pose slot names the slot on top of "Pose N", so its group has two lines.
            var textLineCount = layerInput.PoseIndex > 0 && !string.IsNullOrEmpty(layerInput.Name) ? 2 : 1;
            var textLineHeight = nameSize * 1.25;
            var textGroupHeight = textLineHeight * textLineCount;

            var bytes = gradientBytes;
            var textTop = 0d;
            var textBoxHeight = (double)height;
            // The icon is drawn only if it is at least 8 pixels and the whole group fits the
            // height. A 30x30 slot gives an icon of 7 (from 6.6), so it gets text only, centered
            // in the full height.
            if (glyphSide >= 8 && glyphSide + glyphGap + textGroupHeight <= height)
            {
                var glyphBytes = CaptureIconAssets.RenderPng(layerInput.LayerType, glyphSide, glyphSide, SkiaSharp.SKColors.White, CaptureIconAssets.IsVideoTemplate(input.TemplateType));
                if (glyphBytes != null)
                {
                    // Icon, gap and text are centered vertically as one group.
                    var groupTop = (height - (glyphSide + glyphGap + textGroupHeight)) / 2d;
                    var glyphResp = _imageService.OverlayImage(bytes, glyphBytes, MediaDisplayMode.Fill, (int)Math.Round((width - glyphSide) / 2d), (int)Math.Round(groupTop), glyphSide, glyphSide, opacity: .9);
                    if (glyphResp.Success && glyphResp.Data != null)
                    {
                        bytes = glyphResp.Data;
                        // The text box is centered on the text group's middle and reaches the
                        // nearer image edge. In the example centerY = 1100.42, the margin is
                        // min(1100.42, 819.58) = 819.58, so the box is 1639.16 high starting at
                        // 280.84.
                        var centerY = groupTop + glyphSide + glyphGap + textGroupHeight / 2d;
                        var textMargin = Math.Min(centerY, height - centerY);
                        textBoxHeight = Math.Max(textGroupHeight, textMargin * 2);
                        textTop = centerY - textBoxHeight / 2d;
                    }
                }
            }

            // With no label the icon-only image, or the bare base if the icon failed, is returned.
            if (string.IsNullOrEmpty(label))
                return bytes;

            var nameResp = _imageService.OverlayText(
                bytes, label, 0, (int)Math.Round(textTop), width, (int)Math.Round(textBoxHeight),
                string.Empty, nameSize, FontWeightType.Bold, "#FFFFFF", TextAlignType.Center);
            // If the text fails, the icon-only bytes are kept rather than failing the placeholder.
            if (!nameResp.Success)
                return bytes;

            return nameResp.Data!;
        }

        /// <summary>
        /// Returns false and leaves the video unchanged on any failed step. Callers ignore the
        /// result, so a failure just drops that overlay.
        /// </summary>
        private bool OverlayRotatableImageOnVideo(RenderTarget target, byte[] imageData, MediaDisplayMode mode, int destX, int destY, int destWidth, int destHeight, double rotationDegrees, TemplateRenderInput input)
        {
            if (target.Video == null || imageData == null || imageData.Length == 0)
                return false;

            if (destWidth <= 0 || destHeight <= 0)
                return false;

            var effectiveBytes = imageData;
            var effectiveMode = mode;
            var effectiveDestX = destX;
            var effectiveDestY = destY;
            var effectiveDestWidth = destWidth;
            var effectiveDestHeight = destHeight;
            // The image is first fitted into a transparent layer-sized canvas, then rotated into
            // larger bounds. The origin is shifted by half the size difference to keep the center
            // fixed: if a 100x50 box comes back as 50x100, X moves by +25 and Y by -25.
            if (Math.Abs(rotationDegrees) > 0.001)
            {
                // Fit the image onto a transparent canvas of the layer size, then rotate it
                // into its enlarged bounds around the same center.
                var fitResponse = _imageService.OverlayImage(
                    _imageService.CreateBlankImage(effectiveDestWidth, effectiveDestHeight, TransparentFill),
                    imageData,
                    mode,
                    0,
                    0,
                    effectiveDestWidth,
                    effectiveDestHeight);
                if (!fitResponse.Success || fitResponse.Data == null)
                    return false;

                var rotatedBytes = _imageService.RotateImageToBounds(fitResponse.Data, rotationDegrees, effectiveDestWidth, effectiveDestHeight);
                if (rotatedBytes == null || rotatedBytes.Length == 0)
                    return false;

                var (rotatedWidth, rotatedHeight) = ImageProcessorLocalService.GetRotatedBounds(effectiveDestWidth, effectiveDestHeight, rotationDegrees);
                effectiveDestX = (int)Math.Round(destX + ((effectiveDestWidth - rotatedWidth) / 2d));
                effectiveDestY = (int)Math.Round(destY + ((effectiveDestHeight - rotatedHeight) / 2d));
                effectiveDestWidth = rotatedWidth;
                effectiveDestHeight = rotatedHeight;
                effectiveBytes = rotatedBytes;
                // The rotated bitmap already has its final size, so it is placed with Fill.
                effectiveMode = MediaDisplayMode.Fill;
            }

            // Importing stores the bytes so the video service can read them from a path.
            var importResp = _imageService.ImportImageFromData(effectiveBytes);
            if (!importResp.Success || importResp.Image == null)
                return false;

            var nextVideoOutputPath = GetTempVideoPath();
            var nextMedia = _videoService.OverlayImageOnVideo(target.Video.FilePath, importResp.Image.LocalPath, nextVideoOutputPath, effectiveDestX, effectiveDestY, effectiveDestWidth, effectiveDestHeight, effectiveMode, input.OutputSize.Width, input.OutputSize.Height);
            if (!nextMedia.Success)
                return false;

            // The previous intermediate video is deleted only after the new one exists.
            CleanupTempFile(target.Video.FilePath);
            target.Video = nextMedia;
            return true;
        }

        private string GetTempVideoPath()
        {
            // A new GUID name under the video repository's storage folder gives each intermediate
            // its own file.
            return Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString() + ".mp4");
        }

        private static void CleanupTempFile(string? path)
        {
            // Best-effort deletion: a null or empty path, a missing file and any delete error are
            // all ignored.
            if (string.IsNullOrEmpty(path))
                return;

            try
            {
                if (FileHelper.Exists(path))
                    FileHelper.Delete(path);
            }
            catch
            {
            }
        }

        private static Color HexToDrawingColor(string? hex)
        {
            // The first six hex digits after any leading '#' are read as red, green and blue;
            // "#FF8800" gives (255, 136, 0). Shorter strings give black, and non-hex characters
            // make Convert.ToInt32 throw.
            hex = (hex ?? "#000000").TrimStart('#');
            if (hex.Length >= 6)
            {
                var r = Convert.ToInt32(hex.Substring(0, 2), 16);
                var g = Convert.ToInt32(hex.Substring(2, 2), 16);
                var b = Convert.ToInt32(hex.Substring(4, 2), 16);
                return Color.FromArgb(r, g, b);
            }
            return Color.Black;
        }
    }
}
