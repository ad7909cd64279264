/*
 * Creates the built-in templates that ship with the client. Each is a 4x6 layout built from two
 * bundled resource images: a logo and a cover picture. Every creator method imports both images
 * through the image service and returns quietly if either import fails, so no template is inserted
 * in that case. Otherwise it builds a TemplateLocalEntity with a fixed DefaultId and a list of
 * layers, then inserts it into TemplateRepository. Next it attaches a push-sync handler for each
 * image, keyed by the entity's LocalId. Last, it adds a popup view model to the default video or
 * photo list.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.TemplateManagementLibrary.Core.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
    {
        /// <summary>
        /// Builds the one GifVideo built-in: a single Capture layer over the whole canvas, with the
        /// logo band listed after it along the bottom edge.
        /// </summary>
        private async Task CreateDefaultTemplateVideoAsync()
        {
            // The logo is imported first and the cover second, and every creator uses this order.
            // If the logo fails, the cover is never requested.
            var result = await _imageService.ImportFromResources("yourlogohere.png");
            // On a failed import the method simply returns. No entity is built, inserted or added
            // to a list, and the caller gets a completed task either way.
            if (!result.Success)
                return;

            var logoImageResult = result.Image;

            // A failed cover import also ends the method before anything reaches the repository or
            // the view-model lists.
            var result2 = await _imageService.ImportFromResources("templatevideo1.jpg");
            if (!result2.Success)
                return;

            var coverImageResult = result2.Image;
            // The logo layer takes the full canvas width but the logo's own pixel height, with Y
            // set so it ends exactly at the bottom edge. For a canvas 1800 tall and a logo 200
            // tall, the band spans Y 1600 to 1800.
            var defaultTemplateVideo = new Models.Entities.TemplateLocalEntity
            {
                Name = "Default Video Template",
                DefaultId = "photovideo1",
                IsDefault = true,
                TemplateType = GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.GifVideo,
                OutputSize = TemplateSize.Size4x6,
                Layers =
                [
                    new BlazorTemplateLayer
                    {
                        // This Capture layer covers the full canvas, so the logo band listed next
                        // overlaps its bottom strip rather than sitting beside it.
                        X = 0,
                        Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "Capture"
                    },
                    new BlazorTemplateLayer
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    },
                ],
                CoverImageLocalId = coverImageResult.LocalId,
                LoadedCoverImageLocalId = coverImageResult.LocalId
            };
            // The entity is inserted before the sync handlers are attached, because both handler
            // calls read defaultTemplateVideo.LocalId from this same instance.
            TemplateRepository.Insert(defaultTemplateVideo);
            // Each imported image gets its own handler tied to this template's LocalId. The logo
            // and cover are handled separately even though they belong to one template.
            AttachImagePushSyncHandler(logoImageResult, defaultTemplateVideo.LocalId);
            AttachImagePushSyncHandler(coverImageResult, defaultTemplateVideo.LocalId);
            // Only this method adds to the video list, matching its GifVideo template type. Every
            // other built-in goes to the photo list.
            DefaultVideoTemplates.Add(new TemplatePopupViewModel(defaultTemplateVideo));
        }



        /// <summary>
        /// Builds a two-by-two grid of Capture cells on a solid background, with the logo repeated
        /// in two half-width image layers along the bottom. The top row leaves PoseIndex unset, and
        /// the bottom row sets PoseIndex to 1.
        /// </summary>
        private async Task CreateDefaultTemplatePhoto2Async()
        {
            // This template uses a different logo resource from the other built-ins, and its two
            // image layers both point to that one imported logo.
            var result = await _imageService.ImportFromResources("yourlogohere2.png");
            if (!result.Success)
                return;

            var logoImageResult = result.Image;

            var result2 = await _imageService.ImportFromResources("template2.jpg");
            if (!result2.Success)
                return;

            var coverImageResult = result2.Image;
            // Two columns share the width left after three borders: left edge, gap between columns
            // and right edge. For a width of 1200 and a border of 20, (1200 - 60) / 2 = 570. The
            // columns start at X 20 and 610 and end at 1180. If the remainder is odd, the extra
            // pixel is dropped and widens the right margin by one.
            var layerWidth = (int)((TemplateSize.Size4x6.Width - 3 * borderPixel) / 2);
            // Two rows share the height left after the logo band and three borders: top, between
            // rows and above the logo. For a height of 1800, a logo 200 tall and a border of 20,
            // (1800 - 200 - 60) / 2 = 770. Rows start at Y 20 and 810, the second ends at 1580,
            // and the logo begins at 1600.
            var layerHeight = (int)((TemplateSize.Size4x6.Height - logoImageResult.Height - 3 * borderPixel) / 2);
            // The Name repeats the one used by several other photo built-ins, so DefaultId is the
            // only field here that tells these templates apart.
            var defaultTemplatePhotoMultiCapture = new Models.Entities.TemplateLocalEntity
            {
                Name = "Default Photo Template",
                DefaultId = "photomulti1",
                IsDefault = true,
                TemplateType = GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers =
                [
                    new BlazorTemplateLayer
                    {
                        // A full-canvas Color layer comes first, so the border gaps between the
                        // capture cells are covered only by this fill. The two logo layers at the
                        // end each span half the width, from X 0 and X Width/2.
                        X = 0,
                        Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "Color",
                        FillColor = SolidColor("#42307D")
                    },
                    new BlazorTemplateLayer
                    {
                        X = borderPixel,
                        Y = borderPixel,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "Capture"
                    },                    
                    new BlazorTemplateLayer
                    {
                        X = layerWidth+2*borderPixel,
                        Y = borderPixel,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "Capture"
                    },                    
                    new BlazorTemplateLayer
                    {
                        X = borderPixel,
                        Y = 2*borderPixel+layerHeight,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "Capture",
                        PoseIndex=1
                    },
                    new BlazorTemplateLayer
                    {
                        X = layerWidth+2*borderPixel,
                        Y = 2*borderPixel+layerHeight,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "Capture",
                        PoseIndex=1
                    },
                    new BlazorTemplateLayer
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width/2,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    },
                    new BlazorTemplateLayer
                    {
                        X =  TemplateSize.Size4x6.Width/2,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width/2,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    }
                ],
                CoverImageLocalId = coverImageResult.LocalId,
                LoadedCoverImageLocalId = coverImageResult.LocalId
            };
            // Insert comes before the handlers for the same reason as in the video template: both
            // calls use this entity's LocalId.
            TemplateRepository.Insert(defaultTemplatePhotoMultiCapture);
            AttachImagePushSyncHandler(logoImageResult, defaultTemplatePhotoMultiCapture.LocalId);
            AttachImagePushSyncHandler(coverImageResult, defaultTemplatePhotoMultiCapture.LocalId);
            // This goes to the photo list, matching its Photo template type.
            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplatePhotoMultiCapture));
        }

        /// <summary>
        /// Builds a single-column photo: a Capture cell above a FaceSwap cell, on a solid
        /// background, with a full-width logo band at the bottom.
        /// </summary>
        private async Task CreateDefaultTemplatePhotoFaceSwapAsync()
        {
            // The first import is the shared logo resource, and the second is this template's own
            // cover.
            var result = await _imageService.ImportFromResources("yourlogohere.png");
            if (!result.Success)
                return;

            var logoImageResult = result.Image;

            var result2 = await _imageService.ImportFromResources("template3.jpg");
            if (!result2.Success)
                return;

            var coverImageResult = result2.Image;
            // One column fills the width minus the left and right borders. For a width of 1200 and
            // a border of 20, that is 1160, starting at X 20.
            var layerWidth = (int)(TemplateSize.Size4x6.Width - 2 * borderPixel);
            // Only two borders are subtracted here, top and between rows, so the lower cell ends
            // exactly where the logo band starts. For a height of 1800, a logo 200 tall and a
            // border of 20, (1800 - 200 - 40) / 2 = 780. Rows start at Y 20 and 820 and the second
            // ends at 1600, the logo's Y.
            var layerHeight = (int)((TemplateSize.Size4x6.Height - logoImageResult.Height - 2 * borderPixel) / 2);
            // Its DefaultId, photofaceswap1, separates this template from photofaceswap2, which
            // has the same Name.
            var defaultTemplatePhotoFaceSwap = new Models.Entities.TemplateLocalEntity
            {
                Name = "Default Photo Template",
                DefaultId = "photofaceswap1",
                IsDefault = true,
                TemplateType = GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers =
                [
                    new BlazorTemplateLayer
                    {
                        // The Color layer fills the whole canvas behind the two cells, showing
                        // through the top and side borders and the gap between the cells.
                        X = 0,
                        Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "Color",
                        FillColor = SolidColor("#42307D")
                    },
                    new BlazorTemplateLayer
                    {
                        X = borderPixel,
                        Y = borderPixel,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "Capture"
                    },
                    new BlazorTemplateLayer
                    {
                        X = borderPixel,
                        Y = borderPixel*2+layerHeight,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "FaceSwap"
                    },
                    new BlazorTemplateLayer
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    }
                ],
                CoverImageLocalId = coverImageResult.LocalId,
                LoadedCoverImageLocalId = coverImageResult.LocalId
            };
            // Insert, then the two handler attachments, then the list addition, as in every other
            // creator here.
            TemplateRepository.Insert(defaultTemplatePhotoFaceSwap);
            AttachImagePushSyncHandler(logoImageResult, defaultTemplatePhotoFaceSwap.LocalId);
            AttachImagePushSyncHandler(coverImageResult, defaultTemplatePhotoFaceSwap.LocalId);
            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplatePhotoFaceSwap));
        }

        /// <summary>
        /// This has the same geometry as the face-swap photo above, but the lower cell is an Effect
        /// layer instead of FaceSwap.
        /// </summary>
        private async Task CreateDefaultTemplatePhotoEffectAsync()
        {
            // The logo comes from the shared resource, and the cover from this template's own
            // image.
            var result = await _imageService.ImportFromResources("yourlogohere.png");
            if (!result.Success)
                return;

            var logoImageResult = result.Image;

            var result2 = await _imageService.ImportFromResources("template4.jpg");
            if (!result2.Success)
                return;

            var coverImageResult = result2.Image;
            // This width formula is the same as in the face-swap photo: full width minus the left
            // and right borders.
            var layerWidth = (int)(TemplateSize.Size4x6.Width - 2 * borderPixel);
            // This height formula is also the same: two borders subtracted, so the Effect cell
            // meets the logo band with no gap.
            var layerHeight = (int)((TemplateSize.Size4x6.Height - logoImageResult.Height - 2 * borderPixel) / 2);
            // The DefaultId is photoeffect1, and photoeffect2 further down shares the same Name.
            var defaultTemplatePhotoEffect = new Models.Entities.TemplateLocalEntity
            {
                Name = "Default Photo Template",
                DefaultId = "photoeffect1",
                IsDefault = true,
                TemplateType = GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers =
                [
                    new BlazorTemplateLayer
                    {
                        // The solid Color background comes first, and the Capture and Effect cells
                        // are inset by borderPixel on top of it.
                        X = 0,
                        Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "Color",
                        FillColor = SolidColor("#42307D")
                    },
                    new BlazorTemplateLayer
                    {
                        X = borderPixel,
                        Y = borderPixel,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "Capture"
                    },
                    new BlazorTemplateLayer
                    {
                        X = borderPixel,
                        Y = borderPixel*2+layerHeight,
                        Width = layerWidth,
                        Height = layerHeight,
                        LayerType = "Effect"
                    },
                    new BlazorTemplateLayer
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    }
                ],
                CoverImageLocalId = coverImageResult.LocalId,
                LoadedCoverImageLocalId = coverImageResult.LocalId
            };
            // The handlers are keyed by the LocalId of the entity just inserted.
            TemplateRepository.Insert(defaultTemplatePhotoEffect);
            AttachImagePushSyncHandler(logoImageResult, defaultTemplatePhotoEffect.LocalId);
            AttachImagePushSyncHandler(coverImageResult, defaultTemplatePhotoEffect.LocalId);
            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplatePhotoEffect));
        }

        /// <summary>
        /// Builds a template with one full-canvas FaceSwap layer plus the logo band. It has no
        /// Color background and no borderPixel insets, so nothing here is computed from the border
        /// size.
        /// </summary>
        private async Task CreateDefaultTemplateFaceSwapAsync()
        {
            // Both imports must succeed, or the method returns with no template created.
            var result = await _imageService.ImportFromResources("yourlogohere.png");
            if (!result.Success)
                return;

            var logoImageResult = result.Image;

            var result2 = await _imageService.ImportFromResources("template5.jpg");
            if (!result2.Success)
                return;

            var coverImageResult = result2.Image;
            // The logo band overlaps the bottom of the FaceSwap layer, because both layers start
            // at X 0 and the FaceSwap layer covers the full height.
            var defaultTemplatePhotoFaceSwap2 = new Models.Entities.TemplateLocalEntity
            {
                Name = "Default Photo Template",
                DefaultId = "photofaceswap2",
                IsDefault = true,
                TemplateType = GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers =
                [
                    new BlazorTemplateLayer
                    {
                        // The FaceSwap layer spans the entire 4x6 canvas.
                        X = 0,
                        Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "FaceSwap"
                    },
                    new BlazorTemplateLayer
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    }
                ],
                LoadedCoverImageLocalId = coverImageResult.LocalId,
                CoverImageLocalId = coverImageResult.LocalId
            };
            // Insert precedes the handlers, which read defaultTemplatePhotoFaceSwap2.LocalId.
            TemplateRepository.Insert(defaultTemplatePhotoFaceSwap2);
            AttachImagePushSyncHandler(logoImageResult, defaultTemplatePhotoFaceSwap2.LocalId);
            AttachImagePushSyncHandler(coverImageResult, defaultTemplatePhotoFaceSwap2.LocalId);
            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplatePhotoFaceSwap2));
        }

        /// <summary>
        /// Builds a template with one full-canvas Effect layer and the logo band on top of its
        /// bottom strip, with no background or borders.
        /// </summary>
        private async Task CreateDefaultTemplateEffectAsync()
        {
            // Same failure handling as the other creators: if either import fails, nothing is
            // inserted or listed.
            var result = await _imageService.ImportFromResources("yourlogohere.png");
            if (!result.Success)
                return;

            var logoImageResult = result.Image;

            var result2 = await _imageService.ImportFromResources("template6.jpg");
            if (!result2.Success)
                return;

            var coverImageResult = result2.Image;
            // The cover for this template is template6.jpg, and its DefaultId is photoeffect2.
            var defaultTemplatePhotoEffect2 = new Models.Entities.TemplateLocalEntity
            {
                Name = "Default Photo Template",
                DefaultId = "photoeffect2",
                IsDefault = true,
                TemplateType = GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers =
                [
                    new BlazorTemplateLayer
                    {
                        // The Effect layer spans the whole canvas, so the logo band listed after
                        // it overlaps its lower edge.
                        X = 0,
                        Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "Effect"
                    },
                    new BlazorTemplateLayer
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    }
                ],
                LoadedCoverImageLocalId = coverImageResult.LocalId,
                CoverImageLocalId = coverImageResult.LocalId
            };
            // Insert runs first, then the handler attachments that use this entity's LocalId.
            TemplateRepository.Insert(defaultTemplatePhotoEffect2);
            AttachImagePushSyncHandler(logoImageResult, defaultTemplatePhotoEffect2.LocalId);
            AttachImagePushSyncHandler(coverImageResult, defaultTemplatePhotoEffect2.LocalId);
            // This goes to the photo list, as all non-video built-ins do.
            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplatePhotoEffect2));
        }
        /// <summary>
        /// Builds a template with one full-canvas GreenScreen layer plus the logo band. It is the
        /// only built-in here with its own Name besides the video template.
        /// </summary>
        private async Task CreateDefaultTemplateGreenScreenAsync()
        {
            // The logo comes from the shared resource and the cover from template1.jpg. A failure
            // in either import ends the method early.
            var result = await _imageService.ImportFromResources("yourlogohere.png");
            if (!result.Success)
                return;

            var logoImageResult = result.Image;

            var result2 = await _imageService.ImportFromResources("template1.jpg");
            if (!result2.Success)
                return;

            var coverImageResult = result2.Image;
            // The template type is Photo, so this template joins the photo list and not the video
            // list, even though it has a separate name.
            var defaultTemplatePhotoGreenScreenTemplate = new Models.Entities.TemplateLocalEntity
            {
                Name = "Default Green Screen Template",
                DefaultId = "greenscreen1",
                IsDefault = true,
                TemplateType = GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers =
                [
                    new BlazorTemplateLayer
                    {
                        // The GreenScreen layer fills the entire 4x6 canvas, and the logo band
                        // overlaps its bottom strip.
                        X = 0,
                        Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "GreenScreen"
                    },
                    new BlazorTemplateLayer
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - logoImageResult.Height,
                        Width = TemplateSize.Size4x6.Width,
                        Height = logoImageResult.Height,
                        LayerType = "Image",
                        ImageLocalId = logoImageResult.LocalId,
                        ImageCloudId = logoImageResult.CloudId
                    }
                ],
                LoadedCoverImageLocalId = coverImageResult.LocalId,
                CoverImageLocalId = coverImageResult.LocalId
            };
            // Insert comes before the handlers, because both read
            // defaultTemplatePhotoGreenScreenTemplate.LocalId.
            TemplateRepository.Insert(defaultTemplatePhotoGreenScreenTemplate);
            AttachImagePushSyncHandler(logoImageResult, defaultTemplatePhotoGreenScreenTemplate.LocalId);
            AttachImagePushSyncHandler(coverImageResult, defaultTemplatePhotoGreenScreenTemplate.LocalId);
            // Once this runs, the template is in both the repository and DefaultPhotoTemplates.
            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplatePhotoGreenScreenTemplate));
        }
    }
}
