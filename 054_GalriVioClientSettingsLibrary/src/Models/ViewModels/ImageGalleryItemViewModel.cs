/*
 * Gallery item view model for a single image, built from a bare local id or from an image entity.
 * Both public constructors chain to a private one that assigns the order id and sets the media
 * type to Image. LocalId and MediaLocalId always get the same image id.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.IO;

namespace GalriVio.Client.SettingsLibrary.Models.ViewModels
{
    public class ImageGalleryItemViewModel : ObservableObject, IGalleryItemBase
    {

        /// <summary>
        /// Shared across all instances; each auto-assigned item takes the current value and then
        /// increments it, starting at 0.
        /// </summary>
        private static int _orderCounter = 0; // Static counter for generating unique order IDs

        public int OrderId { get; set; }
        public string Title { get; set; }

        public int LocalId { get; set; }
        public int MediaLocalId { get; set; }
        public Action UpdateDb { get; set; }
        public MediaType MediaType { get; set; }
        public FileType FileType => FileType.Image;
        public bool Disabled { get; set; }
        public double AspectRatio { get; set; }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private ImageGalleryItemViewModel(int orderId = -1)
        {
            // Use the given order ID, otherwise assign an automatic one
            if (orderId > 0)
            {
                // Only positive ids are kept, so an explicit 0 is treated like the default -1 and
                // draws from the counter.
                OrderId = orderId;
            }
            else
            {
                OrderId = _orderCounter++;
            }

            MediaType = MediaType.Image;
        }

        public ImageGalleryItemViewModel(int imageLocalId, int orderId = -1) : this(orderId)
        {
            LocalId = imageLocalId;
            MediaLocalId = imageLocalId;
            Title = "";
        }

        public ImageGalleryItemViewModel(ImageLocalEntity imageEntity, int orderId = -1) : this(orderId)
        {
            var title = Path.GetFileName(imageEntity.FileName);

            // Names over 30 characters keep the first 15 and the last 10 around "..."; a
            // 40-character name becomes 28 characters.
            if (title.Length > 30)
            {
                title = title.Substring(0, 15) + "..." + title.Substring(title.Length - 10);
            }

            Title = title;

            LocalId = imageEntity.LocalId;
            MediaLocalId = imageEntity.LocalId;
            MediaType = MediaType.Image;
        }

        public void SetVisualPropertiesChanged()
        {

        }
    }
}
