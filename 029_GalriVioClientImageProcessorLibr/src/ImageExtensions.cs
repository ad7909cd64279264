/*
 * Builds MAUI image sources for locally stored images and their size variants. Lookups by local id
 * go through the service's Repository, then optionally pick a variant with GetVariant, then hand
 * the file to GetImageSource to resolve its path; a missing entity or variant returns null instead
 * of throwing.
 */
namespace GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions
{
    using System.IO;
    using GalriVio.Client.ImageProcessorLibrary.Interfaces;
    using GalriVio.Client.ImageProcessorLibrary.Models;
    using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
    using GalriVio.Client.ImageProcessorLibrary.Services;
    using GalriVio.UserDataLibrary.Core.Models;
    using GalriVio.UserDataLibrary.Core.Models.Dto;
    using Microsoft.Maui.Controls;

    public static class ImageExtensions
    {
        public static ImageSource? GetImageSource(this IImageFile image)
        {
            // On iOS the stored directory is dropped. Only the file name of LocalPath is kept and
            // joined to ImageStoragePath, so a LocalPath ending in a.jpg resolves to
            // ImageStoragePath/a.jpg.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                try
                {
                    var filename = Path.GetFileName(image.LocalPath);
                    var newPath = Path.Combine(ImageProcessorLocalService.ImageStoragePath, filename);


                    return ImageSource.FromFile(newPath);
                }
                catch 
                {
                    // Any exception while building the iOS path or source gives null. The non-iOS
                    // branch has no such guard.
                    return null;
                }
            }
            else
            {
                // Other platforms use LocalPath exactly as stored.
                return ImageSource.FromFile(image.LocalPath);
            }
        }

        public static ImageSource? GetThumbnailImageSource(this GalriVio.Client.ImageProcessorLibrary.Models.Entities.ImageLocalEntity imageEntity)
        {
            var thumb = imageEntity.GetVariant(ImageVariantType.Thumb);

            if (thumb == null)
            {
                return null;
            }

            return GetImageSource(thumb);
        }

        /// <summary>
        /// Works like the thumbnail lookup, but for a variant the caller chooses.
        /// </summary>
        public static ImageSource? GetVariantImageSource(this GalriVio.Client.ImageProcessorLibrary.Models.Entities.ImageLocalEntity imageEntity, ImageVariantType imageVariantTpe)
        {
            var thumb = imageEntity.GetVariant(imageVariantTpe);

            if (thumb == null)
            {
                return null;
            }

            return GetImageSource(thumb);
        }

        public static ImageSource? ImageSourceFromLocalId(this ImageProcessorLocalService imageService, int coverImageLocalId)
        {
            var coverImage = imageService.Repository.GetById(coverImageLocalId);
            if (coverImage == null)
            {
                return null;
            }

            // Uses the entity's own file, not one of its variants.
            var res = coverImage.GetImageSource();
            return res;
        }

        public static ImageSource? ThumbnailImageSourceFromLocalId(this ImageProcessorLocalService imageService, int coverImageLocalId)
        {
            var coverImage = imageService.Repository.GetById(coverImageLocalId);
            if (coverImage == null)
            {
                return null;
            }

            // Returns null if either the entity or its thumbnail variant is missing.
            var res = coverImage.GetThumbnailImageSource();
            return res;
        }

        public static ImageSource? SmallImageSourceFromLocalId(this ImageProcessorLocalService imageService, int coverImageLocalId)
        {
            var coverImage = imageService.Repository.GetById(coverImageLocalId);

            if (coverImage == null)
            {
                return null;
            }

            // Returns null if the entity has no Small variant.
            var res = coverImage.GetVariantImageSource(ImageVariantType.Small);

            return res;
        }
    }
}
