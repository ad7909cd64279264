using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels
{
	/// <summary>
	/// Form state for creating an effect. GetDtoModel builds the payload of a test run.
	/// </summary>
	public class VideoToAiVideoCreateEditViewModel
	{
		public string? Name { get; set; }
		public string? Prompt { get; set; }
		public bool IsPublic { get; set; }
		public string? DefaultId { get; set; }
		public bool IsDefault { get; set; }

		public VideoToAiVideoModelType ModelType { get; set; }
		public VideoToAiVideoQuality? Quality { get; set; }
		public int? Duration { get; set; }

		public int CoverMediaLocalId { get; set; }
		public string? CoverMediaCloudId { get; set; }
		public FileType CoverMediaType { get; set; }
		public CoverMediaOptionType SelectedCoverMediaOptionType { get; set; }

		/// <summary>
		/// A missing quality is sent as Default, as the local entity does.
		/// </summary>
		public VideoToAiVideoDtoModel GetDtoModel()
		{
			return new VideoToAiVideoDtoModel
			{
				Name = Name,
				Prompt = Prompt,
				IsPublic = IsPublic,
				DefaultId = DefaultId,
				IsDefault = IsDefault,
				ModelType = ModelType,
				Quality = Quality ?? VideoToAiVideoQuality.Default,
				Duration = Duration,
				CoverMediaCloudId = CoverMediaCloudId,
				SelectedCoverMediaOptionType = SelectedCoverMediaOptionType,
			};
		}
	}
}
