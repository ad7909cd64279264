/*
 * Wraps a FaceSwap gallery row and its event junction row for the current event's gallery view.
 * Most properties read and write the entities directly and raise no change notifications, so
 * callers invoke SetVisualPropertiesChanged after the entities change. A title change posts an
 * empty SaveRequest to a latest-wins coalescer, whose handler runs the UpdateDb delegate that the
 * caller supplies.
 */
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.FaceSwapLibrary.Models.ViewModels
{
    /// <summary>
    /// Gallery view model for FaceSwap's gallery of the current event, backed by a gallery
    /// row and its event junction row.
    /// </summary>
    public class FaceSwapGalleryCurrentViewModel : ObservableObject, IGalleryItemBase
    {
        public FaceSwapGalleryLocalEntity GalleryEntity { get; set; }

        public FaceSwapGalleryEventJunctionLocalEntity JuncEntity { get; set; }

        /// <summary>
        /// Writes through to the gallery row without notifying; SetVisualPropertiesChanged raises
        /// the change.
        /// </summary>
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
        /// Both names are raised because NotAddedToCurrentEvent is computed from this flag and has
        /// no setter of its own.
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
        /// Unlike LocalId, the ordering is read from and written to the junction row rather than
        /// the gallery row.
        /// </summary>
        public int OrderId
        {
            get { return JuncEntity.SortOrder; }
            set
            {
                JuncEntity.SortOrder = value;
            }
        }

        public bool ShowTitle => !String.IsNullOrEmpty(Title);

        public string Title
        {
            get { return GalleryEntity.Name; }
            set
            {
                // An unchanged name posts nothing, so assigning the same text again never reaches
                // UpdateDb.
                if (value != GalleryEntity.Name)
                {
                    Save();
                    GalleryEntity.Name = value;
                }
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

        public double AspectRatio
        {
            // A missing entity or a ratio of zero or below yields 1; for example, 0 gives 1, while
            // 1.5 stays 1.5. Assigned values are discarded.
            get { return GalleryEntity is not null && GalleryEntity.AspectRatio > 0 ? GalleryEntity.AspectRatio : 1; }
            set { }
        }

        public bool Disabled { get; set; }

        /// <summary>True while this gallery is not synced with the cloud.</summary>
        public bool IsCloudNotSynced => GalleryEntity.CurrentSyncStatus != Client.UserDataLibrary.Models.SyncStatus.Synced;

        /// <summary>Coalesces title saves so that only the latest pending one runs.</summary>
        private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

        /// <summary>
        /// The token is not used, and the method completes synchronously; all of its work is the
        /// UpdateDb call, which is skipped when no delegate is set.
        /// </summary>
        private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
        {
            UpdateDb?.Invoke();
            await Task.CompletedTask;
        }
        
        private void Save()
        {
            _saveCoalescer.Post(new SaveRequest());
        }

        public FaceSwapGalleryCurrentViewModel(FaceSwapGalleryLocalEntity model, FaceSwapGalleryEventJunctionLocalEntity junc)
        {
            GalleryEntity = model;
            JuncEntity = junc;

            // The second delegate ignores its argument and does nothing.
            _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(ProcessSaveAsync, _ => { });
        }

        /// <summary>
        /// Needed because the entity-backed setters above never notify; includes IsCloudNotSynced,
        /// which depends on the gallery row's sync status.
        /// </summary>
        public void SetVisualPropertiesChanged()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Favorite));
            OnPropertyChanged(nameof(MediaLocalId));
            OnPropertyChanged(nameof(AspectRatio));
            OnPropertyChanged(nameof(AddedToCurrentEvent));
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
            OnPropertyChanged(nameof(IsCloudNotSynced));
        }

        /// <summary>
        /// Carries no data; each post only signals that a save is due.
        /// </summary>
        public record SaveRequest;

    }
}
