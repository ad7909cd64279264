using System.Text.Json.Serialization;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Models.Entities
{
	/// <summary>
	/// Local record of one video-to-AI-video generation run for a capture. It always produces video.
	/// </summary>
	public class VideoToAiVideoGenerateResultLocalEntity
		: MediaTransformerResultEntityBase<VideoToAiVideoGenerateResultDto, VideoToAiVideoGenerateRunRequest,
			VideoToAiVideoResultCode, VideoToAiVideoGenerateInputParameters, VideoToAiVideoDtoModel>
	{
		public override string Name => "Video to AI Video";

		/// <summary>
		/// Success depends only on the result code, not on ProcessStatus.
		/// </summary>
		[JsonIgnore]
		public override bool IsSuccess => ResultCode == VideoToAiVideoResultCode.Success;

		/// <summary>
		/// The preview is the cover of the effect carried in the request. Assigned values are
		/// discarded.
		/// </summary>
		[JsonIgnore]
		public override string PreviewImageCloudId
		{
			get => Request?.Data == null ? null : Request.Data.CoverMediaCloudId;
			set { }
		}

		public VideoToAiVideoGenerateResultLocalEntity()
		{
			ResultMediaType = MediaType.Video;
		}

		public override VideoToAiVideoGenerateResultDto GetDtoModel()
		{
			// Completed comes from the local process status and Success from the result code.
			return new VideoToAiVideoGenerateResultDto
			{
				Request = Request,
				Completed = ProcessStatus == ProcessLocalResultStatus.Completed,
				Success = ResultCode == VideoToAiVideoResultCode.Success,
				ResultVideoCloudId = ResultMediaCloudId,
				Message = Message,
				CloudId = CloudId,
				CreditsConsumed = CreditsConsumed,
			};
		}

		public override void SetParameters(VideoToAiVideoGenerateResultDto result)
		{
			CloudId = result.CloudId;
			Request = result.Request;
			ResultMediaType = MediaType.Video;
			ResultMediaCloudId = result.ResultVideoCloudId;
			// A null message becomes empty.
			Message = result.Message ?? string.Empty;
			CreditsConsumed = result.CreditsConsumed;
		}
	}
}
