/*
 * Wraps a FaceSwap gallery row for gallery display, exposing the row's name, favorite flag, ids
 * and cover image. It implements INotifyPropertyChanged itself. Only AddedToCurrentEvent raises
 * events when it is set, and SetVisualPropertiesChanged raises the entity-backed names after the
 * row changes.
 */
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.FaceSwapLibrary.Models.ViewModels
{
    public class FaceSwapGalleryViewModel : IGalleryItemBase, INotifyPropertyChanged
    {
        /// <summary>
        /// MediaType is fixed to Image, so this always yields FileType.Image.
        /// </summary>
        public FileType FileType => MediaType == MediaType.Video ? FileType.Video : FileType.Image;

        public FaceSwapGalleryLocalEntity GalleryEntity { get; set; }

        public bool Favorite
        {
            get { return GalleryEntity.Favorite; }
            set
            {
                GalleryEntity.Favorite = value;
            }
        }

        private bool addedToCurrentEvent = false;
        /// <summary>
        /// Also raises NotAddedToCurrentEvent, because that value is computed from this flag.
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
        /// Order follows the gallery's local id, and assignments are discarded, as with LocalId and
        /// MediaLocalId.
        /// </summary>
        public int OrderId
        {
            get { return GalleryEntity.LocalId; }
            set { }
        }

        public string Title
        {
            get { return GalleryEntity.Name; }
            // Assigns the row's name directly; nothing is saved and no event is raised.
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

        public bool Disabled { get; set; }

        /// <summary>
        /// A plain stored value that starts at 0 and is independent of the gallery row.
        /// </summary>
        public double AspectRatio { get; set; }

        public FaceSwapGalleryViewModel(FaceSwapGalleryLocalEntity model)
        {
            GalleryEntity = model;
        }

        public void SetVisualPropertiesChanged()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Favorite));
            OnPropertyChanged(nameof(MediaLocalId));
            OnPropertyChanged(nameof(AddedToCurrentEvent));
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when this is called from inside a property; the
        /// nameof calls above pass the name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
