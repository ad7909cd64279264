/*
 * Wraps a FaceSwap target row for a library gallery tile, exposing its name, image ids, aspect
 * ratio and detected face boxes. The constructor may fill in a missing aspect ratio from the
 * target image. A title edit is trimmed and written to the row, then posted to a latest-wins
 * coalescer whose handler invokes UpdateDb. FaceTargets turns each face detail into a box entry
 * for the view.
 */
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace GalriVio.Client.FaceSwapLibrary.Models.ViewModels
{
    public class FaceSwapTargetLibraryViewModel : ObservableObject, IGalleryItemBox, IGalleryItemBase
    {
        public FaceSwapTargetLibraryViewModel(FaceSwapTargetLocalEntity target, ImageLocalEntity? targetImage)
        {
            Target = target;
            _saveCoalescer = new LatestWinsCoalescer<SaveRequest>(ProcessSaveAsync, _ => { });

            // Copies the image's ratio only when the target has none (0 or below) and the image
            // has positive width and height. For example, a target ratio of 0 with an 800x600
            // image takes the image's value. The row changes in memory but is not saved here.
            if (Target is not null
                && Target.AspectRatio <= 0
                && targetImage is not null
                && targetImage.Width > 0
                && targetImage.Height > 0)
            {
                Target.AspectRatio = targetImage.AspectRatio;
            }
        }

        public bool Disabled { get; set; }

        private void Target_SyncCompleted(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(FaceTargets));
        }

        public FaceSwapTargetLocalEntity? Target { get; set; }

        /// <summary>
        /// Any missing coordinate becomes 0, so a partly filled box still converts.
        /// </summary>
        private BoundingBox GetUiBox(GalriVio.FaceSwapLibrary.Core.Models.BoundingBox box)
        {
            return new BoundingBox()
            {
                Height = box.Height ?? 0f,
                Left = box.Left ?? 0f,
                Top = box.Top ?? 0f,
                Width = box.Width ?? 0f,
            };
        }

        public ObservableCollection<GalleryItemBoxData> FaceTargets
        {
            get
            {
                // A new collection is built on every read, so each access returns separate
                // instances; the collection is empty when the target has no face details.
                var result = new ObservableCollection<GalleryItemBoxData>();

                if (Target.FaceDetails is null) return result;

                for (int i = 0; i < Target.FaceDetails.Count; i++)
                {
                    // Index matches the position in FaceDetails, and every box starts enabled.
                    result.Add(new GalleryItemBoxData()
                    {
                        UiBox = GetUiBox(Target.FaceDetails[i].BoundingBox),
                        Disabled = false,
                        Index = i,
                    });
                }

                return result;
            }
        }

        /// <summary>
        /// Ignores both arguments and reports true without changing any box.
        /// </summary>
        public bool SetBoxDisabled(int boxIndex, bool isDisabled) => true;

        public int OrderId { get; set; }

        public string Title
        {
            get { return Target.Name; }
            set
            {
                // Trimming first makes " Beach " equal to an existing "Beach", so such an edit
                // neither changes the row nor saves.
                value = value?.Trim();

                if (Target.Name == value) return;

                Target.Name = value;
                Save();
            }
        }

        /// <summary>Coalesces title saves so that only the latest pending one runs.</summary>
        private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

        private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
        {
            UpdateDb?.Invoke();
            await Task.CompletedTask;
        }

        private void Save()
        {
            _saveCoalescer.Post(new SaveRequest());
        }

        public void SetVisualPropertiesChanged()
        {
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(MediaLocalId));
            OnPropertyChanged(nameof(LocalId));
        }

        public int LocalId
        {
            get { return Target.LocalId; }
            set { }
        }

        public Action? UpdateDb { get; set; }

        public int MediaLocalId
        {
            get { return Target.ImageLocalId; }
            set { }
        }

        public MediaType MediaType => MediaType.Image;

        public FileType FileType => FileType.Image;
        public bool ShowTitle => !String.IsNullOrEmpty(Title);

        /// <summary>
        /// Favorite and OrderId are plain stored values and are not tied to the target row.
        /// </summary>
        public bool Favorite { get; set; }

        public double AspectRatio
        {
            // Falls back to 1 when the target is missing or its ratio is 0 or below.
            get { return Target is not null && Target.AspectRatio > 0 ? Target.AspectRatio : 1; }
            set { }
        }

        /// <summary>Crop/fill path for the gallery tile; null falls back to the Image row.</summary>
        public string? ThumbnailPath { get; set; }

        /// <summary>
        /// Yields a string when a thumbnail path is set and the boxed image local id otherwise, so
        /// consumers must handle both types.
        /// </summary>
        public object? DisplayMediaSource => !string.IsNullOrEmpty(ThumbnailPath) ? ThumbnailPath : MediaLocalId;

        public record SaveRequest;
    }
}
