using System.Text.Json.Serialization;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Models.Entities
{
	/// <summary>
	/// Local link between a video-to-AI-video effect and an event. It holds both local and cloud ids,
	/// so the link can exist before either side has been uploaded.
	/// </summary>
	public class VideoToAiVideoEventJunctionLocalEntity
		: CloudSyncableVersionControlObject<VideoToAiVideoEventJunctionDto>, IDbEntityObject
	{
		public string Name { get; set; }
		public string EventCloudId { get; set; }

		[JsonIgnore]
		public bool IsEventCloudIdExist => !string.IsNullOrEmpty(EventCloudId);

		[JsonIgnore]
		public bool IsVideoToAiVideoCloudIdExist => !string.IsNullOrEmpty(VideoToAiVideoCloudId);
		public int EventLocalId { get; set; }
		public string VideoToAiVideoCloudId { get; set; }
		public int VideoToAiVideoLocalId { get; set; }
		public int SortOrder { get; set; }

		public VideoToAiVideoEventJunctionLocalEntity()
		{
		}

		/// <summary>
		/// Raised once the linked effect has a cloud id, after it has been copied here.
		/// </summary>
		public event EventHandler<VideoToAiVideoEventJunctionLocalEntity> VideoToAiVideoSyncCompleted;

		/// <summary>
		/// When the effect raises SyncStatusUpdated and it has a cloud object, its cloud id is copied
		/// here and VideoToAiVideoSyncCompleted is raised.
		/// </summary>
		public void AttachVideoToAiVideoSyncHandler(VideoToAiVideoLocalEntity effect)
		{
			EventHandler handler = null;
			handler = (sender, e) =>
			{
				if (sender is VideoToAiVideoLocalEntity source && effect.IsCloudObjectExist)
				{
					VideoToAiVideoCloudId = source.CloudId;
					VideoToAiVideoSyncCompleted?.Invoke(this, this);
				}
			};
			effect.SyncStatusUpdated += handler;
		}

		/// <summary>
		/// GeneratedTime is sent as AddedTime. Local ids are never sent.
		/// </summary>
		public override VideoToAiVideoEventJunctionDto GetDtoModel()
		{
			return new VideoToAiVideoEventJunctionDto
			{
				CloudId = CloudId,
				VideoToAiVideoCloudId = VideoToAiVideoCloudId,
				SortOrder = SortOrder,
				EventCloudId = EventCloudId,
				AddedTime = GeneratedTime,
				Name = Name
			};
		}

		/// <summary>
		/// Only the cloud-side fields are refreshed. Local ids and GeneratedTime keep their local
		/// values.
		/// </summary>
		public override void UpdateCurrentParameters(VideoToAiVideoEventJunctionDto dtoModel)
		{
			SortOrder = dtoModel.SortOrder;
			Name = dtoModel.Name;
			VideoToAiVideoCloudId = dtoModel.VideoToAiVideoCloudId;
			EventCloudId = dtoModel.EventCloudId;
		}
	}
}
