/*
 * Gallery item that wraps a Word Portrait result and the image it was made from, for
 * IGalleryItemBase lists. Identity and title read through to the entity, and the media id and
 * aspect ratio are copied from the image when the item is built. Saves are posted to a
 * LatestWinsCoalescer whose handler calls the UpdateDb callback that the owner assigns.
 */
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.WordPortraitLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.WordPortraitLibrary.Models
{
    public class WordPortraitLibraryViewModel : ObservableObject, SettingsLibrary.Interfaces.IGalleryItemBase
    {

        /// <summary>
        /// Carries no data; posting one only signals that a save is needed.
        /// </summary>
        public record SaveRequest
        {

        }

        readonly CommonLibrary.Services.LatestWinsCoalescer<SaveRequest> _saveCoalescer;
        public WordPortraitLibraryViewModel(WordPortraitGenerateResultLocalEntity entity, ImageLocalEntity image)
        {
            // The coalescer runs ProcessSaveAsync for posted requests; the second delegate does
            // nothing.
            _saveCoalescer = new CommonLibrary.Services.LatestWinsCoalescer<SaveRequest>(ProcessSaveAsync, _ => { });
            Entity = entity;
            // Copied once, so later changes to the image are not reflected here.
            AspectRatio = image.AspectRatio;
            mediaLocalId = image.LocalId;
        }

        public bool Disabled { get; set; }
        public WordPortraitGenerateResultLocalEntity Entity { get; set; }
        public bool SetBoxDisabled(int boxIndex, bool isDisabled)
        {
            return true;
        }
        public int OrderId { get; set; }

        public string Title
        {
            get { return Entity.Name; }
            set
            {
                // A value that trims to the current name returns without saving; any other value,
                // including null, posts a save request.
                value = value?.Trim();
                if (Entity.Name == value)
                    return;
                Save();
            }
        }

        async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
        {
            // If UpdateDb is unset, the save does nothing.
            UpdateDb?.Invoke();
        }

        void Save()
        {
            _saveCoalescer.Post(new SaveRequest());
        }

        /// <summary>
        /// Raises change notifications for the properties read from the entity and image, so bound
        /// views read them again.
        /// </summary>
        public void SetVisualPropertiesChanged()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(MediaLocalId));
            OnPropertyChanged(nameof(LocalId));
        }

        /// <summary>
        /// Reads through to Entity; assigned values are ignored.
        /// </summary>
        public int LocalId { get => Entity.LocalId; set { } }
        public System.Action UpdateDb { get; set; }
        int mediaLocalId;
        public int MediaLocalId { get => mediaLocalId; set { } }
        public MediaType MediaType { get => MediaType.Image; }
        public FileType FileType { get => FileType.Image; }
        public bool ShowTitle { get => !string.IsNullOrEmpty(Title); }
        public bool Favorite { get; set; }
        public double AspectRatio { get; set; }
        public string? ThumbnailPath { get; set; }
        /// <summary>
        /// The thumbnail path when one is set, otherwise the media local id boxed as object, so the
        /// view must handle both a string and an int.
        /// </summary>
        public object DisplayMediaSource => string.IsNullOrEmpty(ThumbnailPath) ? (object)MediaLocalId : ThumbnailPath;
    }
}
