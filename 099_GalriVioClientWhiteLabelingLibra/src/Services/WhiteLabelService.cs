/*
 * Keeps the signed-in user's white-label branding settings in a local repository and notifies
 * listeners through WhiteLabelChanged when they change. Save compares incoming settings with the
 * stored active ones and writes only when something differs, while GetCurrent loads the user's
 * record or creates one. Server updates arrive as staging settings. RunPullImageAsync imports each
 * staged logo or background media from the cloud and hooks pull-completed handlers, and
 * CheckMediasPulled calls AtomicSwap once every staged media has a local path, which promotes
 * staging to active. ResetToDefault, Save and AtomicSwap serialize on _lockObject.
 */
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.WhiteLabelingLibrary.Models;
using GalriVio.Client.WhiteLabelingLibrary.Models.Entities;
using GalriVio.Client.WhiteLabelingLibrary.Repositories;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.WhiteLabelingLibrary.Services
{
    public class WhiteLabelService
    {
        /// <summary>
        /// Shared by ResetToDefault, Save and AtomicSwap, so each read-modify-write of the stored
        /// entity finishes before another of them starts.
        /// </summary>
        protected readonly object _lockObject = new object();
        /// <summary>
        /// LocalId of the entity GetAllowed last reported. GetAllowed raises WhiteLabelChanged only
        /// when this changes: for example, from 0 to 5 on the first load, and then not again while
        /// the record stays 5.
        /// </summary>
        int currentEntityId = 0;

        /// <summary>
        /// Save passes the incoming dto, while the other raisers pass entity.GetDtoModel().
        /// </summary>
        public event EventHandler<WhiteLabelingDtoModel>? WhiteLabelChanged;

        /// <summary>
        /// Lets code elsewhere in the library raise WhiteLabelChanged, including with a null dto.
        /// </summary>
        internal void RaiseWhiteLabelChanged(WhiteLabelingDtoModel? dto)
        {
            WhiteLabelChanged?.Invoke(this, dto);
        }

        public event EventHandler<string>? DomainSaveFailed;

        /// <summary>
        /// Raised only through this method, with the failure message as the event argument.
        /// </summary>
        internal void RaiseDomainSaveFailed(string message)
        {
            DomainSaveFailed?.Invoke(this, message);
        }

        private readonly WhiteLabelLocalRepository _whiteLabelingLocalRepository;
        private readonly ImageProcessorLocalService _imageService;
        private readonly IVideoProcessorService _videoService;
        /// <summary>
        /// In-memory bindings of entity, media type and media id that already have a PullCompleted
        /// handler. IsAttached reads this list so the same media is not subscribed twice.
        /// </summary>
        private List<MediaWhiteLabelBindRecord> mediaWhiteLabelJunctionRecords = new();

        private readonly IDeviceLicenseInfoManager _deviceLicenseInfoManager;
        private readonly IAuthReadOnly _auth;
        public WhiteLabelLocalRepository Repository { get => _whiteLabelingLocalRepository; }

        /// <summary>
        /// Requires both the "whitelabeling" license feature and a logged-in user. Save and
        /// GetCurrent gate on this.
        /// </summary>
        public bool IsWhiteLabelingAllowed =>
            (_deviceLicenseInfoManager?.Current?.LicenseData).IsFeatureAllowed("whitelabeling") &&
            _auth.IsLoggedIn;

        /// <summary>
        /// Puts the record back to default active parameters at server version 0, drops any staging
        /// snapshot, clears the dirty flag and marks the initial server sync as not completed. An
        /// unknown id returns without raising the event.
        /// </summary>
        internal void ResetToDefault(int entityLocalId)
        {
            lock (_lockObject)
            {
                var e = Repository.GetById(entityLocalId);
                if (e == null)
                    return;

                e.ActiveSettings = new WhiteLabelParameters();
                e.ActiveServerVersion = 0;
                e.ActiveServerUpdatedAtUtc = default;

                // With staging cleared, a later AtomicSwap for this record returns early instead
                // of reapplying the old server snapshot.
                e.StagingSettings = null;
                e.StagingServerVersion = null;
                e.StagingServerUpdatedAtUtc = null;

                e.IsDirty = false;
                e.InitialServerSyncCompleted = false;
                e.LocalModifiedAtUtc = DateTime.MinValue;
                _whiteLabelingLocalRepository.Update(e, true);

                WhiteLabelChanged?.Invoke(this, e.GetDtoModel());
            }
        }

        /// <summary>
        /// Checks only the license, not the login state, and returns the active settings of the
        /// first stored record without filtering by user. Returns null when the feature is not
        /// allowed or nothing is stored.
        /// </summary>
        public WhiteLabelParameters? GetLastKnownActiveSettings()
        {
            bool allowed = (_deviceLicenseInfoManager?.Current?.LicenseData).IsFeatureAllowed("whitelabeling");
            if (!allowed)
                return null;

            var cachedEntity = _whiteLabelingLocalRepository.GetAll().FirstOrDefault();

            return cachedEntity?.ActiveSettings;
        }

        public string? GetCustomShareBaseUrlOrNull()
        {
            return BuildCustomShareBaseUrlOrNull(GetLastKnownActiveSettings()?.DomainAddress);
        }

        public static string? BuildCustomShareBaseUrlOrNull(string? domainAddress)
        {
            if (string.IsNullOrWhiteSpace(domainAddress))
                return null;

            var value = domainAddress.Trim();
            // The two prefix checks run one after the other, so an http prefix is stripped before
            // the https check runs.
            if (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                value = value.Substring("http://".Length);

            if (value.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                value = value.Substring("https://".Length);

            value = value.TrimEnd('/');
            if (value.Length == 0)
                return null;

            return "https://" + value + "/";
        }


        public WhiteLabelService(WhiteLabelLocalRepository whiteLabelingLocalRepository, IVideoProcessorService videoService, IDeviceLicenseInfoManager deviceLicenseInfoManager, IAuthReadOnly auth, ImageProcessorLocalService imageService)
        {
            _imageService = imageService;
            _whiteLabelingLocalRepository = whiteLabelingLocalRepository;
            _deviceLicenseInfoManager = deviceLicenseInfoManager;
            _auth = auth;
            _videoService = videoService;
            // Ties the service to the auth object's login events for as long as that subscription
            // exists.
            _auth.LoginStatusChanged += _auth_LoginStatusChanged;
        }

        /// <summary>
        /// Logouts are ignored. On login, GetCurrent loads or creates the record, and the event is
        /// raised again here. So listeners can receive the same settings twice for one login: once
        /// from GetAllowed when the record id is new, and once here.
        /// </summary>
        private void _auth_LoginStatusChanged(object? sender, bool loggedIn)
        {
            if (!loggedIn)
                return;

            var response = GetCurrent();
            if (response.Success && response.ResponseObject != null)
            {
                WhiteLabelChanged?.Invoke(this, response.ResponseObject.GetDtoModel());
            }
        }

        /// <summary>
        /// Returns failure without a message when white-labeling is not allowed, and failure with a
        /// message when the license has no user id. Otherwise it writes only if CheckContentChanged
        /// reports a difference, and returns the stored entity unchanged when nothing differs.
        /// </summary>
        public RepositoryResponse<WhiteLabelingLocalEntity> Save(WhiteLabelingDtoModel data)
        {
            var userDataLocal = _deviceLicenseInfoManager?.Current?.LicenseData;
            if (!IsWhiteLabelingAllowed)
            {
                return new RepositoryResponse<WhiteLabelingLocalEntity>(false);
            }

            if (userDataLocal.User.Id == null || string.IsNullOrEmpty(userDataLocal.User.Id))
            {
                return new RepositoryResponse<WhiteLabelingLocalEntity>(false) { Message = "userId in null." };
            }

            lock (_lockObject)
            {
                // Lookup, comparison and write happen under one lock, so two concurrent saves
                // cannot both build a new record for the same user.
                var userDataExist = _whiteLabelingLocalRepository.GetByUserId(userDataLocal.User.Id);

                // First save for this user: a fresh entity stamped with the creation time, which
                // Upsert below stores.
                if (userDataExist == null)
                {
                    userDataExist = new WhiteLabelingLocalEntity();
                    userDataExist.GeneratedTime = DateTime.UtcNow;
                }

                if (CheckContentChanged(userDataExist, data))
                {
                    userDataExist.UpdateCurrentParameters(data);
                    // The owner is taken from the current license, not from the dto.
                    userDataExist.UserId = _deviceLicenseInfoManager.Current.LicenseData.User.Id;

                    RepositoryResponse<WhiteLabelingLocalEntity> addResult;
                    // A conflict-resolved record goes through Update with false as the second
                    // argument; every other status goes through Upsert.
                    if (userDataExist.CurrentSyncStatus == SyncStatus.IsConflictResolved)
                        addResult = _whiteLabelingLocalRepository.Update(userDataExist, false);
                    else
                        addResult = _whiteLabelingLocalRepository.Upsert(userDataExist);

                    // Listeners receive the caller's dto rather than a model rebuilt from the
                    // stored entity.
                    WhiteLabelChanged?.Invoke(this, data);
                    return addResult;
                }
                else
                {
                    return new RepositoryResponse<WhiteLabelingLocalEntity>(true) { ResponseObject = userDataExist };
                }
            }
        }

        /// <summary>
        /// Returns true when the dto differs from the stored active settings, and also when no
        /// active settings exist yet. Every field is ANDed into one flag. Media entries compare by
        /// CloudId and IsToggled, colors by value, and text by exact string equality, so a domain
        /// differing only by a trailing slash counts as a change.
        /// </summary>
        internal bool CheckContentChanged(WhiteLabelingLocalEntity userDataExist, WhiteLabelingDtoModel data)
        {
            bool equals = true;

            if (userDataExist.ActiveSettings == null)
                return true;

            equals &= userDataExist.ActiveSettings.Enabled == data.Enabled;
            // MicrositeEnabled is read from the entity itself rather than from ActiveSettings.
            equals &= userDataExist.MicrositeEnabled == data.MicrositeEnabled;
            equals &= userDataExist.ActiveSettings.HidePromoSections == data.HidePromoSections;
            equals &= userDataExist.ActiveSettings.AppLogo?.CloudId == data.AppLogo?.CloudId;
            equals &= userDataExist.ActiveSettings.AppLogo?.IsToggled == data.AppLogo?.IsToggled;

            equals &= userDataExist.ActiveSettings.AppSquareLogo?.CloudId == data.AppSquareLogo?.CloudId;
            equals &= userDataExist.ActiveSettings.AppSquareLogo?.IsToggled == data.AppSquareLogo?.IsToggled;
            equals &= userDataExist.ActiveSettings.WebsiteLogo?.CloudId == data.WebsiteLogo?.CloudId;
            equals &= userDataExist.ActiveSettings.WebsiteLogo?.IsToggled == data.WebsiteLogo?.IsToggled;
            equals &= userDataExist.ActiveSettings.BackgroundMedia?.IsToggled == data.BackgroundMedia?.IsToggled;
            equals &= userDataExist.ActiveSettings.BackgroundMedia?.CloudId == data.BackgroundMedia?.CloudId;
            equals &= ColorEntryEquals(userDataExist.ActiveSettings.BackgroundColor, data.BackgroundColor);
            equals &= ColorEntryEquals(userDataExist.ActiveSettings.QRBackgroundColor, data.QRBackgroundColor);
            equals &= ColorEntryEquals(userDataExist.ActiveSettings.ButtonBackgroundColor, data.ButtonBackgroundColor);
            equals &= ColorEntryEquals(userDataExist.ActiveSettings.ButtonTextColor, data.ButtonTextColor);
            equals &= ColorEntryEquals(userDataExist.ActiveSettings.PrimaryTextColor, data.PrimaryTextColor);
            equals &= ColorEntryEquals(userDataExist.ActiveSettings.SecondaryTextColor, data.SecondaryTextColor);
            equals &= ColorEntryEquals(userDataExist.ActiveSettings.CountdownColor, data.CountdownColor);
            equals &= userDataExist.ActiveSettings.TitleText == data.TitleText;
            equals &= userDataExist.ActiveSettings.CompanyNameText == data.CompanyNameText;
            equals &= userDataExist.ActiveSettings.AppName == data.AppName;
            equals &= userDataExist.ActiveSettings.CopyrightText == data.CopyrightText;
            equals &= userDataExist.ActiveSettings.DomainAddress == data.DomainAddress;
            equals &= userDataExist.ActiveSettings.TxtRecordVerifyId == data.TxtRecordVerifyId;
            equals &= userDataExist.ActiveSettings.TxtRecordVerifyName == data.TxtRecordVerifyName;

            return !equals;
        }

        /// <summary>
        /// Compares two ColorSettingEntry objects for equality by value, handling null.
        /// </summary>
        private static bool ColorEntryEquals(ColorSettingEntry? a, ColorSettingEntry? b)
        {
            // Covers both-null as equal before the one-null check below.
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            return a.Color1 == b.Color1 &&
                   a.Color2 == b.Color2 &&
                   a.Color3 == b.Color3 &&
                   a.FillType == b.FillType &&
                   a.GradientType == b.GradientType &&
                   a.LineerGradientAngle == b.LineerGradientAngle;
        }

        /// <summary>
        /// True when a handler binding for this exact entity, media type and media id is already
        /// recorded.
        /// </summary>
        private bool IsAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId)
        {
            return mediaWhiteLabelJunctionRecords.Exists(x => x.WhiteLabelLocalId == whiteLabelLocalId && x.MediaLocalId == mediaLocalId && x.Type == type);
        }

        /// <summary>
        /// When the license is missing or the feature is unavailable, returns success with a new,
        /// unsaved entity that is not written to the repository. Otherwise it delegates to
        /// GetAllowed with the license user id.
        /// </summary>
        public RepositoryResponse<WhiteLabelingLocalEntity> GetCurrent()
        {
            var userDataLocal = _deviceLicenseInfoManager?.Current?.LicenseData;

            if (userDataLocal == null || !IsWhiteLabelingAllowed)
            {
                return new RepositoryResponse<WhiteLabelingLocalEntity>(true) { ResponseObject = new WhiteLabelingLocalEntity(userDataLocal?.User.Id) };
            }

            string userId = userDataLocal.User.Id;
            return GetAllowed(userId);
        }

        /// <summary>
        /// Returns the stored record for the user and raises WhiteLabelChanged when its LocalId
        /// differs from currentEntityId.
        /// </summary>
        private RepositoryResponse<WhiteLabelingLocalEntity> GetAllowed(string userId)
        {
            if (userId == null || string.IsNullOrEmpty(userId))
            {
                return new RepositoryResponse<WhiteLabelingLocalEntity>(false) { ResponseObject = new WhiteLabelingLocalEntity(userId), Message = "userId in null." };
            }

            WhiteLabelingLocalEntity? userDataExist = null;
            try
            {
                userDataExist = _whiteLabelingLocalRepository.GetByUserId(userId);
            }
            catch (Exception)
            {
                _whiteLabelingLocalRepository.ClearRepository();
            }

            if (userDataExist == null)
            {
                // Stores a blank record but returns failure with a separate new instance. The next
                // call finds the stored record and succeeds.
                _whiteLabelingLocalRepository.Insert(new WhiteLabelingLocalEntity(userId));
                return new RepositoryResponse<WhiteLabelingLocalEntity>(false) { ResponseObject = new WhiteLabelingLocalEntity(userId), Message = "Data with this userId not exists." };
            }
            else
            {
                if (currentEntityId != userDataExist.LocalId)
                {
                    currentEntityId = userDataExist.LocalId;
                    WhiteLabelChanged?.Invoke(this, userDataExist.GetDtoModel());
                }
            }

            return new RepositoryResponse<WhiteLabelingLocalEntity>(true) { ResponseObject = userDataExist };
        }


        /// <summary>
        /// Collects staged media with a non-empty CloudId in the order AppLogo, AppSquareLogo,
        /// BackgroundMedia, WebsiteLogo. A null entity or null staging settings gives an empty
        /// list.
        /// </summary>
        private List<MediaInfoDtoModel> GetEntityStagingMedias(WhiteLabelingLocalEntity? entity)
        {
            List<MediaInfoDtoModel> medias = new List<MediaInfoDtoModel>();

            if (!string.IsNullOrEmpty(entity?.StagingSettings?.AppLogo?.CloudId))
                medias.Add(entity.StagingSettings.AppLogo);

            if (!string.IsNullOrEmpty(entity?.StagingSettings?.AppSquareLogo?.CloudId))
                medias.Add(entity.StagingSettings.AppSquareLogo);

            if (!string.IsNullOrEmpty(entity?.StagingSettings?.BackgroundMedia?.CloudId))
                medias.Add(entity.StagingSettings.BackgroundMedia);

            if (!string.IsNullOrEmpty(entity?.StagingSettings?.WebsiteLogo?.CloudId))
                medias.Add(entity.StagingSettings.WebsiteLogo);

            return medias;
        }

        /// <summary>
        /// With no staged media the swap happens at once. Otherwise the swap waits for
        /// CheckMediasPulled, and the first failed import marks SyncFailed and stops, leaving
        /// handlers on media already started.
        /// </summary>
        internal async Task RunPullImageAsync(WhiteLabelingLocalEntity? entity)
        {
            List<MediaInfoDtoModel> medias = GetEntityStagingMedias(entity);
            if (medias.Count == 0)
            {
                // AtomicSwap itself returns without changes when staging settings or the staging
                // version are absent.
                AtomicSwap(entity.LocalId);
                return;
            }

            foreach (var item in medias)
            {
                if (item.CloudId != null)
                {
                    if (item.MediaType == MediaType.Image)
                    {
                        // Imports are awaited one at a time, so a later media is not requested
                        // until the earlier one is imported.
                        var importResult = await _imageService.ImportFromCloudByCloudIdAsync(item.CloudId);
                        if (importResult.Success == false)
                        {
                            entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                            Repository.Update(entity, true);
                            return;
                        }
                        else
                        {
                            // Either checks completion at once if the image is already local, or
                            // subscribes to its pull completion.
                            AttachImageDownloadSyncHandler(importResult.Image, entity.LocalId);
                        }
                    }
                    else if (item.MediaType == MediaType.Video)
                    {
                        var importResult = await _videoService.ImportFromCloudByCloudIdAsync(item.CloudId);
                        if (importResult.Success == false)
                        {
                            entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                            Repository.Update(entity, true);
                            return;
                        }
                        else
                        {
                            AttachVideoDownloadSyncHandler(importResult.Video, entity.LocalId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Promotes the staging snapshot to active under the lock. It carries over the server
        /// version and timestamp, clears staging, marks the record Synced and not dirty, persists
        /// it and notifies listeners. It does nothing when the record or its staging data is
        /// missing.
        /// </summary>
        internal void AtomicSwap(int entityLocalId)
        {
            lock (_lockObject)
            {
                var entity = Repository.GetById(entityLocalId);
                if (entity == null)
                    return;

                // Only settings and version are checked; the staging timestamp is read with .Value
                // below.
                if (entity.StagingSettings == null || entity.StagingServerVersion == null)
                    return;

                entity.UpdateCurrentParameters(entity.StagingSettings);
                entity.ActiveServerVersion = entity.StagingServerVersion.Value;
                entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc.Value;
                // The record's update time follows the server time of the promoted snapshot, not
                // the local clock.
                entity.UpdatedTime = entity.ActiveServerUpdatedAtUtc;

                entity.StagingSettings = null;
                entity.StagingServerVersion = null;
                entity.StagingServerUpdatedAtUtc = null;

                entity.IsDirty = false;
                entity.CurrentSyncStatus = SyncStatus.Synced;
                Repository.Update(entity, true);
                // MarkAsPulled runs after the update, so it sees the promoted state.
                Repository.MarkAsPulled(entity);

                WhiteLabelChanged?.Invoke(this, entity.GetDtoModel());
            }
        }

        /// <summary>
        /// Counts a staged media as pulled only when the image or video repository finds it by
        /// CloudId and it has a non-empty LocalPath. Media of other types do not block the swap.
        /// Every handler calls this, so only the call after the last download finishes reaches
        /// AtomicSwap. An entity with no staged media swaps at once.
        /// </summary>
        internal void CheckMediasPulled(int entityLocalId)
        {
            var entity = Repository.GetById(entityLocalId);
            if (entity == null)
                return;

            var medias = GetEntityStagingMedias(entity);

            bool allMediasPulled = true;
            foreach (var media in medias)
            {
                if (!string.IsNullOrEmpty(media.CloudId))
                {
                    if (media.MediaType == MediaType.Image)
                    {
                        var imageResponse = _imageService.Repository.GetByCloudId(media.CloudId);
                        if (imageResponse.Success == false)
                        {
                            allMediasPulled = false;
                        }
                        else if (string.IsNullOrEmpty(imageResponse.ResponseObject.LocalPath))
                        {
                            allMediasPulled = false;
                        }
                    }
                    else if (media.MediaType == MediaType.Video)
                    {
                        var videoResponse = _videoService.Repository.GetByCloudId(media.CloudId);
                        if (videoResponse.Success == false)
                        {
                            allMediasPulled = false;
                        }
                        else if (string.IsNullOrEmpty(videoResponse.ResponseObject.LocalPath))
                        {
                            allMediasPulled = false;
                        }
                    }
                }
            }

            if (allMediasPulled)
            {
                AtomicSwap(entity.LocalId);
            }
        }

        /// <summary>
        /// Needs the entity to exist. An image that already has a local path triggers an immediate
        /// completion check instead of a handler.
        /// </summary>
        private void AttachImageDownloadSyncHandler(ImageLocalEntity image, int entityLocalId)
        {
            var entity = Repository.GetById(entityLocalId);
            if (entity == null) return;

            if (!string.IsNullOrEmpty(image?.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
                return;
            }

            // Prevents a second handler, and a second completion check, for an image already being
            // watched for this entity.
            if (IsAttached(entityLocalId, MediaType.Image, image.LocalId))
                return;

            // Declared before it is assigned so the lambda can unsubscribe itself.
            EventHandler? handler = null;
            handler = (sender, e) =>
            {
                // Events that arrive while the path is still empty leave the handler subscribed.
                if (sender is ImageLocalEntity pulledImage && !string.IsNullOrEmpty(pulledImage.LocalPath))
                {
                    pulledImage.PullCompleted -= handler;
                    CheckMediasPulled(entityLocalId);
                }
            };

            // The binding is recorded before subscribing, so a repeat call for the same image is
            // caught by IsAttached.
            mediaWhiteLabelJunctionRecords.Add(new MediaWhiteLabelBindRecord(entityLocalId, MediaType.Image, image.LocalId));
            image.PullCompleted += handler;
        }

        /// <summary>
        /// Mirrors the image path: an immediate check if the video is already local, otherwise a
        /// single self-removing PullCompleted handler per entity and video.
        /// </summary>
        private void AttachVideoDownloadSyncHandler(VideoLocalEntity video, int entityLocalId)
        {
            var entity = Repository.GetById(entityLocalId);
            if (entity == null) return;

            if (!string.IsNullOrEmpty(video?.LocalPath))
            {
                CheckMediasPulled(entityLocalId);
                return;
            }

            if (IsAttached(entityLocalId, MediaType.Video, video.LocalId))
                return;

            EventHandler? handler = null;
            handler = (sender, e) =>
            {
                // Stays subscribed until an event arrives with a non-empty local path, then
                // unsubscribes and rechecks the entity.
                if (sender is VideoLocalEntity pulledVideo && !string.IsNullOrEmpty(pulledVideo.LocalPath))
                {
                    pulledVideo.PullCompleted -= handler;
                    CheckMediasPulled(entityLocalId);
                }
            };

            mediaWhiteLabelJunctionRecords.Add(new MediaWhiteLabelBindRecord(entityLocalId, MediaType.Video, video.LocalId));
            video.PullCompleted += handler;
        }
    }
}
