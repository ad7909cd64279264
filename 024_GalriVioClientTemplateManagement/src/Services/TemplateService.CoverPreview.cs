/*
 * Builds and checks template cover previews, and manages how templates join or leave the current
 * event. For previews, layers become render inputs, the render is shrunk to a bounded PNG, and a
 * SHA256 fingerprint of the inputs is built with a stamp form that appends the cover id. Checks
 * report whether a cover file is present and non-empty, whether an automatic cover is smaller than
 * its canvas warrants, and whether every layer's media is already on disk. The event part relies
 * on the shared `currentEventInfo` and the junction repository. Prewarming is serialized through
 * the shared `_prewarmRunning` flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.Messaging;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
    {
        /// <summary>
        /// Kapak secenegi secilmemis sablonda medyasi bos olan katmanlarin yer tutucularini
        /// onceden hazirlar. Ayni anda yalnizca bir hazirlik calisir.
        /// </summary>
        public void PrewarmCoverPlaceholders(int templateLocalId)
        {
            // Exchange sets the flag to 1 and returns its old value. If that value was 1, another
            // prewarm owns the flag, so this call leaves before the try and does not clear it.
            if (Interlocked.Exchange(ref _prewarmRunning, 1) == 1)
                return;

            try
            {
                // Returns inside the try still reach the finally block, so the flag is cleared on
                // every path after it was taken.
                if (templateLocalId <= 0)
                    return;

                var template = TemplateRepository.GetById(templateLocalId);
                // Only templates whose cover option is LatestRender get prewarmed. A missing
                // template ends the call quietly.
                if (template == null || template.SelectedCoverImageOptionType != CoverImageOptionType.LatestRender)
                    return;

                // The render input holds only the layers with empty media, each with null Media,
                // so the renderer gets just the placeholder slots.
                var renderInput = new TemplateRenderInput(template) { DrawEmptyTemplateMediaPlaceholders = true };
                foreach (var layer in template.Layers ?? new List<BlazorTemplateLayer>())
                {
                    bool hasImage = layer.ImageLocalId > 0 || !string.IsNullOrEmpty(layer.ImageCloudId);
                    // Video layers count as empty when they have no local video id. Every other
                    // layer type counts as empty when it has neither a local nor a cloud image id,
                    // so a non-video layer with no image, such as a text layer, is also added.
                    bool uninitializedMedia = layer.LayerType == "Video" ? layer.VideoLocalId <= 0 : !hasImage;
                    if (uninitializedMedia)
                        renderInput.LayerInputs.Add(new LayerRenderInput(layer) { Media = null });
                }
                _templateRender.PrewarmPlaceholders(renderInput);
            }
            catch (Exception ex)
            {
                // Failures are only traced with the exception type name. The caller never sees
                // them.
                Trace.WriteLine($"[COVER] kapak on hazirligi dustu tpl={templateLocalId} ({ex.GetType().Name})");
            }
            finally
            {
                // Volatile.Write publishes the reset, so the next caller's Exchange sees 0 and can
                // start a new run.
                Volatile.Write(ref _prewarmRunning, 0);
            }
        }

        /// <summary>
        /// Kapak dosyasinin diskte var oldugunu ve bos olmadigini ucuzca dogrular.
        /// </summary>
        private static bool IsCoverFileUsable(ImageLocalEntity cover)
        {
            try
            {
                // A cover with no path, or whose file is not on disk, is unusable.
                if (string.IsNullOrEmpty(cover.LocalPath) || !FileHelper.Exists(cover.LocalPath))
                    return false;

                // Opening the file also proves it can be read. A zero-length file counts as
                // unusable, and any exception here yields false.
                using var stream = FileHelper.OpenRead(cover.LocalPath);
                return stream.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one render input per layer, chosen by layer type. Video layers use their cover
        /// image, QR layers get sample data, lead-answer layers get a label, and every other layer
        /// gets its resolved image.
        /// </summary>
        private TemplateRenderInput BuildPreviewRenderInput(TemplateLocalEntity template)
        {
            var layerInputs = new List<LayerRenderInput>();
            foreach (var layer in template.Layers)
            {
                if (layer.LayerType == "Video")
                {
                    if (layer.VideoLocalId > 0)
                    {
                        // The video's cover image stands in for the video, because a preview draws
                        // a still frame.
                        var responseResult = _videoService.GetByLocalId(layer.VideoLocalId);
                        if (responseResult.ResponseObject is VideoLocalEntity videoEntity && videoEntity.CoverImageLocalId > 0)
                        {
                            layerInputs.Add(new LayerRenderInput(layer)
                            {
                                Media = _imageService.GetByLocalId(videoEntity.CoverImageLocalId).ResponseObject
                            });
                        }
                        else if (responseResult.ResponseObject is VideoLocalEntity)
                        {
                            // A video entity without a cover image gets a null-media input, which
                            // the placeholder flag later draws. If the lookup returns no
                            // VideoLocalEntity at all, no input is added for that layer.
                            layerInputs.Add(new LayerRenderInput(layer) { Media = null });
                        }
                    }
                    else
                    {
                        // A video layer without a local id also becomes a placeholder slot.
                        layerInputs.Add(new LayerRenderInput(layer) { Media = null });
                    }
                }
                else if (layer.LayerType == "QR" || TemplateLayerCatalog.DrawsQrCode(layer.LayerType))
                {
                    // QR layers and layer types the catalog marks as drawing a QR code all get the
                    // same fixed sample payload, so their preview does not depend on real data.
                    layerInputs.Add(new LayerRenderInput(layer) { QrData = "https://preview.example/" });
                }
                else if (layer.LayerType == "LeadAnswer")
                {
                    // The enum text with "Answer" removed gives the number. For example, a value
                    // printed as "Answer3" becomes "3" and the label becomes "Answer 3".
                    var answerNumberStr = layer.SelectedLeadAnswerNumber.ToString().Replace("Answer", "");
                    layerInputs.Add(new LayerRenderInput(layer) { LeadAnswerText = "Answer " + answerNumberStr });
                }
                else
                {
                    // All remaining layer types take their image from ResolveLayerImage and their
                    // object fit from the template.
                    var logoImage = ResolveLayerImage(template, layer);
                    layerInputs.Add(new LayerRenderInput(layer) { Media = logoImage, ObjectFit = template.ResolveLayerObjectFit(layer) });
                }
            }

            // Preview mode, placeholder drawing for empty media, and fast intermediate encoding
            // are all switched on together for cover rendering.
            return new TemplateRenderInput(template)
            {
                LayerInputs = layerInputs,
                PreviewMode = true,
                DrawEmptyTemplateMediaPlaceholders = true,
                FastIntermediateEncode = true
            };
        }

        /// <summary>
        /// Kaynak oranini koruyarak kapak boyutunu genislik 1024 / yukseklik 2048 sinirina indirir.
        /// Yalnizca kucultur; gecersiz boyutta (0, 0) doner.
        /// </summary>
        private static (int Width, int Height) CoverTargetSize(int width, int height)
        {
            // A zero or negative side returns (0, 0), which callers treat as "no target".
            if (width <= 0 || height <= 0)
                return (0, 0);

            // The scale is the smallest of 1, 1024/width and CoverMaxHeight/height, so the image
            // is only ever shrunk. For example, take a 4096x2048 source: if CoverMaxHeight/2048 is
            // above 0.25, the scale is 0.25 and the result is 1024x512.
            double scale = Math.Min(1d, Math.Min(1024d / width, CoverMaxHeight / (double)height));
            // Each side is rounded and kept at least 1, so a very thin source such as 5000x1 still
            // gives a valid size.
            return (Math.Max(1, (int)Math.Round(width * scale)), Math.Max(1, (int)Math.Round(height * scale)));
        }

        private MediaData RenderPreviewToPng(TemplateLocalEntity template, TemplateRenderInput templateRenderInput)
        {
            // Only a non-empty image result is re-encoded. Null, video or empty results pass
            // through unchanged.
            MediaData mediaData = _templateRender.Render(templateRenderInput);
            if (mediaData != null && mediaData.Type == MediaType.Image && mediaData.Data != null && mediaData.Data.Length > 0)
            {
                byte[] reduced = EncodeCover(mediaData.Data);
                // A null from EncodeCover means no shrink was needed or the encode failed, so the
                // original rendered bytes are kept.
                if (reduced != null)
                    mediaData.Data = reduced;
            }
            return mediaData;
        }

        /// <summary>
        /// Kapak cizimi icin girdi parmak izi. Sema, derleme surumleri, cikti boyutu, arka plan,
        /// sablon tipi ve katman girdilerinden SHA256 ile hesaplanir; hata olursa null doner.
        /// </summary>
        private static string ComputeCoverFingerprint(TemplateRenderInput input)
        {
            try
            {
                // CoverMaxHeight is used here only as the builder's initial capacity. It does not
                // limit the text.
                var sb = new StringBuilder(CoverMaxHeight);
                // The renderer and image-processor assembly versions are part of the text, so a
                // change in either changes the hash. A null OutputSize adds nothing to its
                // segments.
                sb.Append(CoverFingerprintSchema).Append('|')
                  .Append(typeof(TemplateRender).Assembly.GetName().Version).Append('|')
                  .Append(typeof(ImageProcessorLocalService).Assembly.GetName().Version).Append('|')
                  .Append(input.OutputSize?.Type).Append(':').Append(input.OutputSize?.Width).Append('x').Append(input.OutputSize?.Height).Append('|')
                  .Append(System.Text.Json.JsonSerializer.Serialize(input.BackgroundColor)).Append('|')
                  .Append(input.TemplateType).Append('|')
                  .Append(input.PreviewMode).Append(input.DrawEmptyTemplateMediaPlaceholders);
                // Each layer adds a newline and then every reflected property of its input,
                // serialized as JSON by its declared type.
                foreach (var layer in input.LayerInputs)
                {
                    sb.Append('\n');
                    foreach (var property in _layerRenderInputProps)
                        sb.Append(property.Name).Append('=').Append(System.Text.Json.JsonSerializer.Serialize(property.GetValue(layer), property.PropertyType))
                          .Append(';');
                    // Media is summarized by its type name, local id and whether its file exists.
                    // File contents are not hashed, so only adding or removing the file changes
                    // the result.
                    var media = layer.Media;
                    if (media == null) { sb.Append("media=-"); continue; }
                    sb.Append("media=").Append(media.GetType().Name).Append(':')
                      .Append(media.LocalId).Append(':')
                      .Append(!string.IsNullOrEmpty(media.LocalPath) && FileHelper.Exists(media.LocalPath)
                          ? "file" : "nofile");
                }
                // The SHA256 of the UTF-8 text is returned as uppercase hex.
                return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(sb.ToString())));
            }
            catch (Exception ex)
            {
                // Returning null tells the caller there is no fingerprint to compare. The trace
                // text says the cover will be drawn.
                Trace.WriteLine("[COVER] kapak ozeti hesaplanamadi (" + ex.GetType().Name + ") - kapak cizilecek");
                return null;
            }
        }

        private static string CoverFingerprintStamp(string fingerprint, int coverLocalId)
        {
            // Invariant culture keeps the id digits the same under any locale. For example,
            // fingerprint "AB12" and id 42 give "AB12:42", and a null fingerprint gives ":42".
            return fingerprint + ':' +
                   coverLocalId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Kaynak orani korunarak kapak kucultulur ve PNG olarak yeniden kodlanir. Kucultme
        /// gerekmiyorsa ya da islem basarisizsa null doner.
        /// </summary>
        private static byte[] EncodeCover(byte[] pngData)
        {
            try
            {
                // Decode returns null for bytes it cannot read, and the method then returns null.
                using var original = SkiaSharp.SKBitmap.Decode(pngData);
                if (original == null)
                    return null;

                var (width, height) = CoverTargetSize(original.Width, original.Height);
                // If the target is no smaller in both dimensions, there is nothing to shrink, and
                // null tells RenderPreviewToPng to keep the original data.
                if (width >= original.Width && height >= original.Height)
                    return null;

                // Linear filtering with linear mipmaps is used for the downscale.
                using var resized = original.Resize(
                    new SkiaSharp.SKImageInfo(width, height),
                    new SkiaSharp.SKSamplingOptions(SkiaSharp.SKFilterMode.Linear, SkiaSharp.SKMipmapMode.Linear));
                if (resized == null)
                    return null;
                using var pixmap = resized.PeekPixels();
                // PNG encoding uses no row filters and zlib level 1, which favors speed over file
                // size.
                using var encoded = pixmap?.Encode(new SkiaSharp.SKPngEncoderOptions(
                    SkiaSharp.SKPngEncoderFilterFlags.None, 1));
                // A failed pixel peek or encode also yields null through the null-conditional
                // calls.
                return encoded?.ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Otomatik uretilmis (secili secenegi olmayan) resim kapaginin uzun kenari, sablon
        /// kanvasindan beklenen kapak boyutundan kucukse true doner. Yalnizca dosya basligi okunur.
        /// </summary>
        private bool IsLowResAutoCover(TemplateLocalEntity template, out int coverLongSide, out int expectedLongSide)
        {
            // Both out values are set before any early return, so callers always get defined
            // numbers, with 0 meaning unknown.
            coverLongSide = 0;
            // The expected long side is the canvas run through the same cover bounds. For example,
            // a canvas that scales to 1024x512 expects 1024.
            var (width, height) = CoverTargetSize(template.CanvasWidth, template.CanvasHeight);
            expectedLongSide = Math.Max(width, height);

            try
            {
                // Only LatestRender image covers with a cover id and a valid expected size are
                // checked.
                if (template.SelectedCoverImageOptionType != CoverImageOptionType.LatestRender ||
                    template.CoverMediaType == MediaType.Video ||
                    template.CoverImageLocalId <= 0 || expectedLongSide <= 0)
                    return false;

                var cover = _imageService.Repository.GetById(template.CoverImageLocalId);
                if (cover == null || !IsCoverFileUsable(cover))
                    return false;

                using var stream = FileHelper.OpenRead(cover.LocalPath);
                // SKCodec reads only the header for dimensions, so the image is never fully
                // decoded.
                using var codec = SkiaSharp.SKCodec.Create(stream);
                if (codec == null)
                    return false;

                coverLongSide = Math.Max(codec.Info.Width, codec.Info.Height);
                // Two pixels of tolerance absorb rounding. With 1024 expected, a 1022 cover is
                // accepted and a 1021 cover counts as low resolution.
                return coverLongSide > 0 && coverLongSide < expectedLongSide - 2;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sablonun tum katman medyalarinin (resimler ve videolarin kapak resimleri) diskte
        /// kullanilabilir olup olmadigini denetler.
        /// </summary>
        private bool AllLayerMediaLocal(TemplateLocalEntity template)
        {
            // Any exception while checking makes the result false.
            try
            {
                foreach (var layer in template.Layers)
                {
                    // A layer that references an image by local or cloud id must resolve to an
                    // image whose file is present and non-empty.
                    if ((layer.ImageLocalId > 0 || !string.IsNullOrEmpty(layer.ImageCloudId)))
                    {
                        var img = ResolveLayerImage(template, layer);
                        if (img == null || !IsCoverFileUsable(img))
                            return false;
                    }
                    if ((layer.VideoLocalId > 0 || !string.IsNullOrEmpty(layer.VideoCloudId)))
                    {
                        // A video known only by its cloud id has no local copy, so the whole check
                        // fails.
                        if (layer.VideoLocalId <= 0)
                            return false;
                        VideoLocalEntity video = _videoService.GetByLocalId(layer.VideoLocalId).ResponseObject as VideoLocalEntity;
                        // The video counts as local only through its cover image, because previews
                        // draw that image instead of the video.
                        ImageLocalEntity cover = video != null && video.CoverImageLocalId > 0
                            ? _imageService.GetByLocalId(video.CoverImageLocalId).ResponseObject as ImageLocalEntity
                            : null;
                        if (cover == null || !IsCoverFileUsable(cover))
                            return false;
                    }
                }
                // Layers without media pass. A template with no layers also returns true.
                return true;
            }
            catch
            {
                return false;
            }
        }


        public void DeleteFromCurrentEventByTemplateId(int templateLocalId)
        {
            // The template is looked up first so its id, together with the current event's id, can
            // find the junction. A missing event passes 0 as the event id.
            var templateEntity = TemplateRepository.GetById(templateLocalId);
            if (templateEntity == null) return;
            var templateEventJunctionEntity = TemplateEventJunctionRepository.GetByTemplateAndEventLocalId(templateEntity.LocalId, currentEventInfo?.LocalId ?? 0);
            if (templateEventJunctionEntity == null) return;
            // Deletion goes through the junction-id path, which holds the event, repository and
            // gallery logic.
            DeleteFromCurrentEventByJuncId(templateEventJunctionEntity.LocalId);
        }

        public async Task DeleteFromCurrentEventByJuncId(int juncLocalId)
        {
            // Without a current event nothing happens.
            if (currentEventInfo == null) return;
            var templateEventJuncEntity = TemplateEventJunctionRepository.GetById(juncLocalId);
            if (templateEventJuncEntity == null)
            {
                // A missing junction still refreshes all three galleries, with -1 as the id, so
                // views that hold a stale entry get reloaded.
                RequestUpdateCurrentPhotoTemplateGallery(-1, "DeleteFromCurrentEventByJuncId");
                RequestUpdateCurrentVideoPrintTemplateGallery(-1, "DeleteFromCurrentEventByJuncId");
                RequestUpdateCurrentVideoGifTemplateGallery(-1, "DeleteFromCurrentEventByJuncId");
                return;
            }
            var templateEntity = TemplateRepository.GetById(templateEventJuncEntity.TemplateLocalId);
            // A junction that exists in the cloud gets a delete request. A local-only junction is
            // deleted directly.
            if (templateEventJuncEntity.IsCloudObjectExist)
            {
                TemplateEventJunctionRepository.DeleteRequest(templateEventJuncEntity);
            }
            else
            {
                TemplateEventJunctionRepository.Delete(templateEventJuncEntity);
            }
            // The event's remaining templates are re-sorted after the removal.
            SortTemplatesOfCurrentEventAndGiveNewSortOrderId();
            if (templateEntity != null)
            {
                // Only the galleries matching the template's type are refreshed.
                RefreshGalleriesForTemplate(templateEntity.TemplateType, juncLocalId);
                _ = templateEntity.IsDefault;
            }
        }

        public int GetCurrentEventJunctionLocalId(int templateLocalId)
        {
            // Returns 0 both when no event is selected and when the template has no junction in
            // it.
            if (currentEventInfo == null)
                return 0;

            return TemplateEventJunctionRepository.GetByTemplateAndEventLocalId(templateLocalId, currentEventInfo.LocalId)?.LocalId ?? 0;
        }

        public IReadOnlyList<TemplateLayerUsage> FindLayers(string layerType, bool currentEventOnly)
        {
            var usages = new List<TemplateLayerUsage>();

            // A blank layer type or a logged-out user gives an empty list, never null.
            if (string.IsNullOrWhiteSpace(layerType) || !_auth.IsLoggedIn)
                return usages;

            IEnumerable<TemplateLocalEntity> templates;
            if (currentEventOnly)
            {
                var currentEvent = currentEventInfo;
                if (currentEvent == null)
                    return usages;

                // Template ids come from the event's junctions, with duplicates removed so each
                // template is scanned once.
                var templateLocalIds = TemplateEventJunctionRepository.GetListByEventLocalId(currentEvent.LocalId)
                    .Select(x => x.TemplateLocalId)
                    .Distinct()
                    .ToList();

                templates = TemplateRepository.GetByLocalIds(templateLocalIds);
            }
            else
            {
                // Outside the current event, every template with a positive local id that the
                // logged-in user owns is scanned.
                templates = TemplateRepository.GetAll()
                    .Where(x => x.LocalId > 0 && x.IsOwnedByUser(_auth.UserId));
            }

            foreach (var template in templates)
            {
                // Null, not-ready and deleted templates are skipped.
                if (template == null || template.NotReadyToUse || template.Deleted)
                    continue;

                // The layer list is copied before looping, so the loop runs over a snapshot.
                foreach (var layer in (template.Layers ?? new List<BlazorTemplateLayer>()).ToList())
                {
                    // Layer types match case-insensitively. For example, "qr" finds layers typed
                    // "QR".
                    if (layer == null || !string.Equals(layer.LayerType, layerType, StringComparison.OrdinalIgnoreCase))
                        continue;

                    usages.Add(new TemplateLayerUsage(
                        template.LocalId,
                        template.Name ?? string.Empty,
                        layer.Name ?? string.Empty,
                        layer.LayerSettingsJson));
                }
            }

            return usages;
        }

        public RepositoryResponse<TemplateEventJunctionLocalEntity> AddTemplateToCurrentEvent(int templateLocalId)
        {
            var templateEntity = TemplateRepository.GetById(templateLocalId);
            if (templateEntity == null)
            {
                // An unknown template id gives a failed response with no junction.
                return new RepositoryResponse<TemplateEventJunctionLocalEntity>(false);
            }
            return AddTemplateToCurrentEvent(templateEntity);
        }

        /// <summary>
        /// Sablonu secili etkinlige ekler. Editor sablonlarinda once bir kopya olusturulup
        /// kaydedilir ve etkinlige kopya eklenir.
        /// </summary>
        public RepositoryResponse<TemplateEventJunctionLocalEntity> AddTemplateToCurrentEvent(
            TemplateLocalEntity templateEntity)
        {
            // Without a current event the add fails.
            if (currentEventInfo == null)
                return new RepositoryResponse<TemplateEventJunctionLocalEntity>(false);

            if (templateEntity is { IsEditor: true })
            {
                // Editor templates are not attached directly. A copy is saved with the current
                // event, and that copy is what joins it.
                var clone = CloneForCopyOnWrite(templateEntity);
                // If the copy has a cover id but no loaded cover, the cover ids are copied into
                // the loaded fields, so the copy keeps the same cover.
                if (clone.CoverImageLocalId > 0 && clone.LoadedCoverImageLocalId <= 0)
                {
                    clone.LoadedCoverImageLocalId = clone.CoverImageLocalId;
                    clone.LoadedCoverImageCloudId = clone.CoverImageCloudId;
                }
                var cloneSaveResponse = SaveTemplate(
                    clone, currentEventInfo);
                if (!cloneSaveResponse.Success || cloneSaveResponse.ResponseObject == null)
                {
                    return new RepositoryResponse<TemplateEventJunctionLocalEntity>(false)
                    {
                        Message = "Editor template clone failed"
                    };
                }
                // Success depends on a junction for the copy existing after the save.
                var clonePer = TemplateEventJunctionRepository.GetByTemplateAndEventLocalId(
                    cloneSaveResponse.ResponseObject.LocalId, currentEventInfo.LocalId);
                // The event is raised with the copy's id, not the editor template's id.
                if (clonePer != null)
                    RaiseTemplateAddedToCurrentEvent(cloneSaveResponse.ResponseObject.LocalId);
                return new RepositoryResponse<TemplateEventJunctionLocalEntity>(clonePer != null)
                {
                    ResponseObject = clonePer
                };
            }

            // A null entity also reaches this path, because the editor pattern does not match
            // null. The event is raised only for a non-null entity.
            var response = AddTemplateToEvent(templateEntity, currentEventInfo);
            if (response.Success && templateEntity != null)
                RaiseTemplateAddedToCurrentEvent(templateEntity.LocalId);
            return response;
        }

        /// <summary>
        /// Secili etkinlige bir sablon eklendiginde sablonun yerel kimligiyle tetiklenir.
        /// </summary>
        public event EventHandler<int> TemplateAddedToCurrentEvent;

        private void RaiseTemplateAddedToCurrentEvent(int templateLocalId)
        {
            // Subscriber exceptions are caught and traced, so a failing handler cannot undo or
            // break the add that has already happened.
            try { TemplateAddedToCurrentEvent?.Invoke(this, templateLocalId); }
            catch (Exception ex)
            {
                Trace.WriteLine($"[TplFlow] TemplateAddedToCurrentEvent abonesi hata verdi: {ex.GetType().Name}: {ex.Message}");
            }
        }
    }
}
