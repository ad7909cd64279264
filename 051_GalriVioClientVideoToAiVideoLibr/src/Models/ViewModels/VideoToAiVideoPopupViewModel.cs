using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels
{
	/// <summary>
	/// One effect in the browse galleries (all local, defaults, favourites).
	/// </summary>
	public class VideoToAiVideoPopupViewModel : ObservableObject, IGalleryItemBase
	{
		private readonly LatestWinsCoalescer<SaveRequest> _saveCoalescer;

		public VideoToAiVideoPopupViewModel(VideoToAiVideoLocalEntity videoToAiVideo)
		{
			VideoToAiVideo = videoToAiVideo ?? throw new ArgumentNullException(nameof(videoToAiVideo));
			_saveCoalescer = new LatestWinsCoalescer<SaveRequest>(ProcessSaveAsync, _ => { });
		}

		public bool Disabled { get; set; }

		public VideoToAiVideoLocalEntity VideoToAiVideo { get; set; }

		public bool Favorite
		{
			get => VideoToAiVideo.Favorite;
			set => VideoToAiVideo.Favorite = value;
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
		/// Browse galleries are not ordered by hand; the order follows the local id and writes are
		/// discarded.
		/// </summary>
		public int OrderId
		{
			get => LocalId;
			set { }
		}

		/// <summary>
		/// A trimmed value equal to the current name posts no save.
		/// </summary>
		public string Title
		{
			get => VideoToAiVideo.Name;
			set
			{
				value = value?.Trim();
				if (VideoToAiVideo.Name == value) return;
				VideoToAiVideo.Name = value;
				Save();
			}
		}

		public int LocalId
		{
			get => VideoToAiVideo.LocalId;
			set { }
		}

		public Action UpdateDb { get; set; }

		public double AspectRatio { get; set; }

		/// <summary>
		/// Always the effect's cover; writes are discarded.
		/// </summary>
		public int MediaLocalId
		{
			get => VideoToAiVideo.CoverMediaLocalId;
			set { }
		}

		public MediaType MediaType => VideoToAiVideo.CoverMediaType;

		public FileType FileType => VideoToAiVideo.CoverMediaType == MediaType.Video ? FileType.Video : FileType.Image;

		public record SaveRequest;

		private async Task ProcessSaveAsync(SaveRequest request, CancellationToken token)
		{
			UpdateDb?.Invoke();
			await Task.CompletedTask;
		}

		private void Save() => _saveCoalescer.Post(new SaveRequest());

		public void SetVisualPropertiesChanged()
		{
			OnPropertyChanged(nameof(Title));
			OnPropertyChanged(nameof(MediaLocalId));
			OnPropertyChanged(nameof(MediaType));
			OnPropertyChanged(nameof(Favorite));
			OnPropertyChanged(nameof(AddedToCurrentEvent));
		}
	}
}
