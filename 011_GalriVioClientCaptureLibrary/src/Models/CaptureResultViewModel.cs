/*
 * Wraps a CaptureResultEntity as an image gallery item for data binding. Most item properties are
 * fixed values or are read straight from the entity, and their setters do nothing, so the gallery
 * interface can assign them without effect. Setting Title is the one write path: it posts a
 * request to a LatestWinsCoalescer whose handler runs the UpdateDb callback supplied by the owner.
 */
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.CaptureLibrary.Models
{
    public class CaptureResultViewModel : ObservableObject, IGalleryItemBase
    {
        public FileType FileType => FileType.Image;

        public CaptureResultEntity Entity { get; set; }

        private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

        public CaptureResultViewModel(CaptureResultEntity entity)
        {
            // A null entity is rejected here because LocalId and MediaLocalId read through it
            // without checks.
            ArgumentNullException.ThrowIfNull(entity);
            Entity = entity;

            _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(
                ProcessSaveAsync,
                OnSaveFailed
            );
        }

        public bool Disabled { get; set; } = false;

        public bool Favorite { get => true; set {} }

        bool addedToCurrentEvent = false;
        /// <summary>
        /// The setter raises change notifications for both this flag and its inverse, so bindings
        /// on NotAddedToCurrentEvent refresh too.
        /// </summary>
        public bool AddedToCurrentEvent
        {
            get => addedToCurrentEvent;
            set
            {
                addedToCurrentEvent = value;
                OnPropertyChanged(nameof(AddedToCurrentEvent));
                OnPropertyChanged(nameof(NotAddedToCurrentEvent));
            }
        }
        public bool NotAddedToCurrentEvent => !AddedToCurrentEvent;

        int? orderId = null;

        /// <summary>
        /// Falls back to the entity's LocalId until an order is assigned; for example, LocalId 7
        /// with nothing set reads 7.
        /// </summary>
        public int OrderId
        {
            get => orderId ?? LocalId;
            set => orderId = value;
        }

        /// <summary>
        /// Title always reads empty; assigning it stores nothing and only posts a save.
        /// </summary>
        public string Title
        {
            get => "";
            set => Save();
        }

        public int LocalId { get => Entity.LocalId; set {} }

        public Action? UpdateDb { get; set; }

        public double AspectRatio { get; set; }

        public int MediaLocalId { get => Entity.ResultMediaLocalId; set {} }

        public bool Editable => false;

        public MediaType MediaType => MediaType.Image;

        /// <summary>
        /// The request carries no data; this only invokes UpdateDb if one is set.
        /// </summary>
        private async Task ProcessSaveAsync(
            SaveRequest request,
            CancellationToken token)
        {
            UpdateDb?.Invoke();
            await Task.CompletedTask;
        }

        private void OnSaveFailed(Exception ex)
        {
        }

        public record SaveRequest();

        private void Save()
        {
            _saveCoalescer.Post(new SaveRequest());
        }

        public void SetVisualPropertiesChanged()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(MediaLocalId));
            OnPropertyChanged(nameof(Favorite));
            OnPropertyChanged(nameof(AddedToCurrentEvent));
            OnPropertyChanged(nameof(NotAddedToCurrentEvent));
            OnPropertyChanged(nameof(Editable));
        }
    }
    
}
