/*
 * Wraps a FaceSwap gallery row for a picker popup, passing the name, favorite, package and default
 * flags straight from the row. Only AddedToCurrentEvent raises change notifications when assigned;
 * other entity-backed values reach the view when SetVisualPropertiesChanged is called. Nothing
 * here saves, so edits stay on the in-memory row.
 */
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.FaceSwapLibrary.Models.ViewModels
{
    /// <summary>
    /// Gallery view model for FaceSwap's Gallery Select Popup, a picker to choose a Face
    /// for the face swap.
    /// </summary>
    public class FaceSwapGalleryPopupViewModel : ObservableObject, IGalleryItemBase
    {
        public FaceSwapGalleryLocalEntity GalleryEntity { get; set; }

        public bool Favorite
        {
            get { return GalleryEntity.Favorite; }
            set
            {
                GalleryEntity.Favorite = value;
            }
        }

        public bool IsPurchasedPackage => GalleryEntity.IsPurchasedPackage;

        public bool IsDefault => GalleryEntity.IsDefault;

        private bool addedToCurrentEvent = false;
        /// <summary>
        /// Also raises NotAddedToCurrentEvent, since that property is derived from this flag.
        /// </summary>
        public bool AddedToCurrentEvent
        {
            get { return addedToCurrentEvent; }
            set
            {
                addedToCurrentEvent = value;
                OnPropertyChanged(nameof(AddedToCurrentEvent));
                OnPropertyChanged(nameof(NotAddedToCurrentEvent));
            }
        }

        public bool NotAddedToCurrentEvent => !AddedToCurrentEvent;

        /// <summary>
        /// Ordering falls back to the gallery's local id; assignments are ignored.
        /// </summary>
        public int OrderId
        {
            get { return GalleryEntity.LocalId; }
            set { }
        }

        public string Title
        {
            get { return GalleryEntity.Name; }
            // Writes the row's name directly, with no equality check, save or notification.
            set
            {
                GalleryEntity.Name = value;
            }
        }

        public int LocalId
        {
            get { return GalleryEntity.LocalId; }
            set
            { }
        }

        public int MediaLocalId
        {
            get { return GalleryEntity.CoverImageLocalId; }
            set
            { }
        }

        public Action? UpdateDb { get; set; }

        public MediaType MediaType => MediaType.Image;

        public FileType FileType => FileType.Image;

        private double _aspectRatio;
        /// <summary>
        /// Held on the view model rather than the row, and stays 0 until it is assigned.
        /// </summary>
        public double AspectRatio
        {
            get { return _aspectRatio; }
            set { _aspectRatio = value; }
        }

        public bool Disabled { get; set; }

        /// <summary>
        /// True for any non-empty name, including one made only of whitespace.
        /// </summary>
        public bool ShowTitle => !String.IsNullOrEmpty(Title);

        public FaceSwapGalleryPopupViewModel(FaceSwapGalleryLocalEntity model)
        {
            GalleryEntity = model;
        }

        /// <summary>
        /// AspectRatio, IsPurchasedPackage and IsDefault are not among the names raised here.
        /// </summary>
        public void SetVisualPropertiesChanged()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Favorite));
            OnPropertyChanged(nameof(MediaLocalId));
            OnPropertyChanged(nameof(AddedToCurrentEvent));
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }
    }
}
