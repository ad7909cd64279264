/*
 * Holds one effect's settings as stored in the local database and converts them between the cloud
 * DTO, the create/edit view model and the entity itself. A cloud DTO builds an entity through one
 * constructor and later refreshes it through UpdateCurrentParameters. A user edit builds or
 * refreshes it through the view-model constructor and UpdateParameters. GetDtoModel produces the
 * DTO sent back to the cloud. Local-only fields such as the cover's local id and the last test ids
 * never travel through the DTO.
 */
using System;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
namespace GalriVio.Client.VideoToAiVideoLibrary.Models.Entities
{
	/// <summary>
	/// Local stored form of an effect. It converts to and from the cloud DTO, where a quality of
	/// Default stands for "no quality".
	/// </summary>
	public class VideoToAiVideoLocalEntity : MediaTransformerEntityBase<VideoToAiVideoDtoModel>, IDbEntityObject
	{
		public string Prompt { get; set; } = null!;

		public bool IsPublic { get; set; }

		public VideoToAiVideoModelType ModelType { get; set; }

		public VideoToAiVideoQuality? Quality { get; set; }

		/// <summary>
		/// A null duration is sent to the cloud as null, and an incoming null leaves the stored
		/// value in place, so a duration can be cleared through UpdateParameters but not through a
		/// cloud update.
		/// </summary>
		public int? Duration { get; set; }

        public int CoverMediaLocalId { get; set; }

        public string? CoverMediaCloudId { get; set; }

        public CoverMediaOptionType SelectedCoverMediaOptionType { get; set; }

        public MediaType CoverMediaType { get; set; }

        /// <summary>
        /// Only the DTO constructor and UpdateCurrentParameters set this, so an entity made from
        /// the view model keeps 1.0 until a cloud update arrives.
        /// </summary>
        public double CoverAspectRatio { get; set; } = 1.0;

        /// <summary>
        /// No constructor or update method here assigns this or LastTestInputVideoLocalId, so both
        /// start at 0.
        /// </summary>
        public int LastTestMediaLocalId { get; set; }

        public int LastTestInputVideoLocalId { get; set; }

		public VideoToAiVideoLocalEntity()
		{
		}

        /// <summary>
        /// Favorite, FavoritedTime, the owner id and IsEditor are not copied here, and neither are
        /// the timestamps; UpdateCurrentParameters copies all of these except the timestamps.
        /// </summary>
        public VideoToAiVideoLocalEntity(VideoToAiVideoDtoModel newModel)
        {
            CloudId = newModel.CloudId;
            Name = newModel.Name;
            Prompt = newModel.Prompt;
            IsPublic = newModel.IsPublic;
            CoverMediaCloudId = newModel.CoverMediaCloudId;
            SelectedCoverMediaOptionType = newModel.SelectedCoverMediaOptionType;
            CoverMediaType = newModel.CoverMediaType;
            CoverAspectRatio = newModel.CoverAspectRatio;
            DefaultId = newModel.DefaultId;
            IsDefault = newModel.IsDefault;
            ModelType = newModel.ModelType;
            // The DTO's Default becomes null here, and GetDtoModel turns null back into Default, so a
            // missing quality survives the round trip.
            Quality = newModel.Quality == VideoToAiVideoQuality.Default ? null : newModel.Quality;
            Duration = newModel.Duration;
        }

		/// <summary>
		/// Gives a new entity no CloudId and stamps both times with the current UTC time before
		/// UpdateParameters copies the user's values, which sets DefaultId and IsDefault a second
		/// time.
		/// </summary>
		public VideoToAiVideoLocalEntity(VideoToAiVideoCreateEditViewModel newModel)
		{
			CloudId				= null;
            DefaultId = newModel.DefaultId;
            IsDefault = newModel.IsDefault;
			GeneratedTime		= DateTime.UtcNow;
			UpdatedTime			= DateTime.UtcNow;
			Deleted				= false;

            UpdateParameters(newModel);
		}

        /// <summary>
        /// The DTO carries no local ids, owner id, IsEditor flag or timestamps; those stay on the
        /// entity alone.
        /// </summary>
        public override VideoToAiVideoDtoModel GetDtoModel()
        {
            return new VideoToAiVideoDtoModel()
            {
                CloudId = CloudId,
                Name = Name,
                Prompt = Prompt,
                IsPublic = IsPublic,
                CoverMediaCloudId = CoverMediaCloudId,
                SelectedCoverMediaOptionType = SelectedCoverMediaOptionType,
                CoverMediaType = CoverMediaType,
                CoverAspectRatio = CoverAspectRatio,
                Favorite = Favorite,
                FavoritedTime = FavoritedTime,
                IsDefault = IsDefault,
                DefaultId = DefaultId,
                ModelType = ModelType,
                Quality = Quality ?? VideoToAiVideoQuality.Default,
                Duration = Duration
            };
        }

        public void UpdateParameters(VideoToAiVideoCreateEditViewModel effect)
        {
            Name = effect.Name;
            Prompt = effect.Prompt;
            IsPublic = effect.IsPublic;
            CoverMediaCloudId = effect.CoverMediaCloudId;
            CoverMediaLocalId = effect.CoverMediaLocalId;
            SelectedCoverMediaOptionType = effect.SelectedCoverMediaOptionType;
            // Video becomes MediaType.Video; every other FileType value is stored as Image.
            CoverMediaType = effect.CoverMediaType == FileType.Video ? MediaType.Video : MediaType.Image;
            DefaultId = effect.DefaultId;
            IsDefault = effect.IsDefault;
            ModelType = effect.ModelType;
            Quality = effect.Quality;
            Duration = effect.Duration;
        }

        /// <summary>
        /// Applies a cloud update. A Default quality or a null duration keeps the local value instead
        /// of clearing it. Local-only ids such as CoverMediaLocalId are left untouched.
        /// </summary>
        public override void UpdateCurrentParameters(VideoToAiVideoDtoModel effectDto)
        {
            Name = effectDto.Name;
            Prompt = effectDto.Prompt;
            IsPublic = effectDto.IsPublic;
            Favorite = effectDto.Favorite;
            FavoritedTime = effectDto.FavoritedTime;
            OwnerUserId = effectDto.UserId;
            CoverMediaCloudId = effectDto.CoverMediaCloudId;
            SelectedCoverMediaOptionType = effectDto.SelectedCoverMediaOptionType;
            CoverMediaType = effectDto.CoverMediaType;
            CoverAspectRatio = effectDto.CoverAspectRatio;
            DefaultId = effectDto.DefaultId;
            IsDefault = effectDto.IsDefault;
            ModelType = effectDto.ModelType;
            // For example, a stored quality Q meeting an incoming Default stays Q, while any other
            // incoming quality replaces it.
            if (effectDto.Quality != VideoToAiVideoQuality.Default)
            {
                Quality = effectDto.Quality;
            }
            if (effectDto.Duration.HasValue)
            {
                Duration = effectDto.Duration;
            }
            IsEditor = effectDto.IsEditor;
        }

        public bool IsOwnedByUser(string userId)
        {
            // An entity with a null or empty owner id counts as owned by every user; otherwise the
            // ids must match exactly, case included.
            return string.IsNullOrEmpty(OwnerUserId) || OwnerUserId.Equals(userId);
        }
	}
}
