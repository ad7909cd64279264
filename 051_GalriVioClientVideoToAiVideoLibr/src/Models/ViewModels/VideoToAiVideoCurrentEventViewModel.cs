using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels
{
	/// <summary>
	/// One effect linked to the current event. Title and order live on the event junction, the
	/// rest on the effect.
	/// </summary>
	public class VideoToAiVideoCurrentEventViewModel : ObservableObject, IGalleryItemBase
	{
		private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

		public VideoToAiVideoLocalEntity? VideoToAiVideo { get; set; }
		public VideoToAiVideoEventJunctionLocalEntity EffectEventJunc { get; set; }

		public VideoToAiVideoCurrentEventViewModel(VideoToAiVideoLocalEntity newItem, VideoToAiVideoEventJunctionLocalEntity effectEventJunc)
		{
			VideoToAiVideo = newItem;
			EffectEventJunc = effectEventJunc ?? throw new ArgumentNullException(nameof(effectEventJunc));
			_saveCoalescer = new LatestWinsCoalescer<SaveRequest>(ProcessSaveAsync, _ => { });
		}

		public bool Disabled { get; set; }

		/// <summary>
		/// The cover's aspect ratio, or 1 when it is unknown. Writes are discarded.
		/// </summary>
		public double AspectRatio
		{
			get => VideoToAiVideo?.CoverAspectRatio is > 0 ? VideoToAiVideo.CoverAspectRatio : 1;
			set { }
		}

		private bool addedToCurrentEvent;
		public bool AddedToCurrentEvent
		{
			get => addedToCurrentEvent;
			set
			{
				addedToCurrentEvent = value;
				OnPropertyChanged(nameof(AddedToCurrentEvent));
			}
		}

		/// <summary>
		/// The junction's sort order. The write is not saved here; the service saves the junctions.
		/// </summary>
		public int OrderId
		{
			get => EffectEventJunc.SortOrder;
			set => EffectEventJunc.SortOrder = value;
		}

		/// <summary>
		/// The name on the event junction. A trimmed value equal to the current name posts no save.
		/// </summary>
		public string? Title
		{
			get => EffectEventJunc.Name;
			set
			{
				value = value?.Trim();
				if (EffectEventJunc.Name == value) return;
				EffectEventJunc.Name = value;
				Save();
			}
		}

		public bool ShowTitle => !string.IsNullOrEmpty(Title);

		/// <summary>
		/// The junction's local id; writes are discarded.
		/// </summary>
		public int LocalId
		{
			get => EffectEventJunc.LocalId;
			set { }
		}

		public Action? UpdateDb { get; set; }

		public int MediaLocalId
		{
			get => VideoToAiVideo!.CoverMediaLocalId;
			set { }
		}

		public bool Favorite
		{
			get => VideoToAiVideo!.Favorite;
			set => VideoToAiVideo!.Favorite = value;
		}

		public string? Prompt => VideoToAiVideo!.Prompt;

		public MediaType MediaType => VideoToAiVideo!.CoverMediaType;

		public FileType FileType => MediaType == MediaType.Video ? FileType.Video : FileType.Image;

		/// <summary>
		/// Only the owner's own, non-default effects are edited in place; others are cloned.
		/// </summary>
		public bool IsInPlaceEditable => VideoToAiVideo!.IsOwnedByUser(VideoToAiVideoService.CurrentUserId) && !VideoToAiVideo.IsDefault;

		private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
		{
			UpdateDb?.Invoke();
			await Task.CompletedTask;
		}

		private void Save() => _saveCoalescer.Post(new SaveRequest());

		public void SetVisualPropertiesChanged()
		{
			OnPropertyChanged(nameof(LocalId));
			OnPropertyChanged(nameof(Title));
			OnPropertyChanged(nameof(OrderId));
			OnPropertyChanged(nameof(AddedToCurrentEvent));
			OnPropertyChanged(nameof(Favorite));
			OnPropertyChanged(nameof(MediaType));
			OnPropertyChanged(nameof(MediaLocalId));
			OnPropertyChanged(nameof(AspectRatio));
			OnPropertyChanged(nameof(IsInPlaceEditable));
		}

		public record SaveRequest;
	}
}
