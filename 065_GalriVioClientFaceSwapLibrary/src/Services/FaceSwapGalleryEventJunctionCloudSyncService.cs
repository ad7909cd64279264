/*
 * Keeps the cloud copy of gallery–event links in step with local galleries and events. The
 * constructor wires handlers to both parent repositories. When a parent is permanently deleted or
 * flagged deleted, deletion of its links is requested. When a parent gains a cloud id, that id is
 * copied onto links that still lack it. ResolveCloudIds gates each link on both parents having
 * cloud ids, and the three send methods post the link DTO to connect, reorder or disconnect
 * endpoints, mapping a related-item-not-found result code so OnRelatedEntityMissingAsync can drop
 * or reset the link.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace GalriVio.Client.FaceSwapLibrary.Services
{
    public class FaceSwapGalleryEventJunctionCloudSyncService : BaseStandardJunctionCloudSyncService<FaceSwapGalleryEventJunctionLocalEntity, FaceSwapGalleryEventJunctionDto>
    {
        private readonly FaceSwapGalleryService _galleryService;
        private readonly EventManagementService _eventManagementService;

        /// <summary>
        /// Both the handlers below and this override read links through the gallery service's
        /// JunctionRepository property.
        /// </summary>
        protected override GalriVio.Client.UserDataLibrary.Repositories.CloudSyncableRepository<FaceSwapGalleryEventJunctionLocalEntity> JunctionRepository => _galleryService.JunctionRepository;

        public FaceSwapGalleryEventJunctionCloudSyncService(
           FaceSwapGalleryService galleryService,
           EventManagementService eventManagementService,
           IApiClientService apiClientService,
           IAuthReadOnly authService,
           ILogger<FaceSwapGalleryEventJunctionCloudSyncService> logger)
           : base(logger, apiClientService, authService)
        {
            _galleryService = galleryService;
            _eventManagementService = eventManagementService;

            _galleryService.GalleryRepository.EntityUpdated += OnGalleryUpdated;
            _galleryService.GalleryRepository.EntityLocalIdPermanantlyDeleted += OnGalleryPermanentlyDeleted;

            _eventManagementService.Repository.EntityUpdated += OnEventUpdated;
            _eventManagementService.Repository.EntityLocalIdPermanantlyDeleted += OnEventPermanentlyDeleted;

            // Runs only after both fields are assigned, because the JunctionRepository override
            // dereferences _galleryService.
            InitializeJunctionSync();
        }

        private void OnGalleryPermanentlyDeleted(object sender, FaceSwapGalleryLocalEntity e)
        {
            // The full list is fetched before the loop starts, and each link then gets a delete
            // request rather than being removed here.
            var junctions = _galleryService.JunctionRepository.GetListByGalleryLocalId(e.LocalId);
            foreach (var junction in junctions)
            {
                _galleryService.JunctionRepository.DeleteRequest(junction);
            }
        }

        /// <summary>
        /// Example: if the gallery is flagged Deleted, every one of its links gets a delete
        /// request. If it instead now has CloudId 42 and a link has no gallery cloud id yet, the
        /// link takes 42 and is saved. A link that already holds a gallery cloud id is left
        /// unchanged, even if it differs from the gallery's.
        /// </summary>
        private void OnGalleryUpdated(object sender, FaceSwapGalleryLocalEntity e)
        {
            foreach (var junction in _galleryService.JunctionRepository.GetListByGalleryLocalId(e.LocalId))
            {
                if (e.Deleted)
                {
                    _galleryService.JunctionRepository.DeleteRequest(junction);
                }
                else if (e.IsCloudObjectExist && !junction.IsGalleryCloudIdExist)
                {
                    junction.GalleryCloudId = e.CloudId;
                    // The handler is a synchronous void method, so the Update task is discarded
                    // and not awaited.
                    _ = _galleryService.JunctionRepository.Update(junction);
                }
            }
        }

        /// <summary>
        /// Mirrors the gallery handler, matching links by event local id instead.
        /// </summary>
        private void OnEventPermanentlyDeleted(object sender, EventLocalEntity e)
        {
            var junctions = _galleryService.JunctionRepository.GetListByEventLocalId(e.LocalId);
            foreach (var junction in junctions)
            {
                _galleryService.JunctionRepository.DeleteRequest(junction);
            }
        }

        /// <summary>
        /// Same rules as OnGalleryUpdated, applied to the event side and EventCloudId.
        /// </summary>
        private void OnEventUpdated(object sender, EventLocalEntity e)
        {
            foreach (var junction in _galleryService.JunctionRepository.GetListByEventLocalId(e.LocalId))
            {
                if (e.Deleted)
                {
                    _galleryService.JunctionRepository.DeleteRequest(junction);
                }
                else if (e.IsCloudObjectExist && !junction.IsEventCloudIdExist)
                {
                    junction.EventCloudId = e.CloudId;
                    _ = _galleryService.JunctionRepository.Update(junction);
                }
            }
        }

        /// <summary>
        /// Returns true only when both sides come back Resolved. The gallery side is checked first,
        /// and the event side is not checked if the gallery side fails. The lookups are passed as
        /// lambdas, so a parent is fetched only if ResolveSide invokes its lookup.
        /// </summary>
        protected override bool ResolveCloudIds(FaceSwapGalleryEventJunctionLocalEntity junction)
        {
            if (ResolveSide(junction, junction.IsGalleryCloudIdExist,
                () => _galleryService.GalleryRepository.GetById(junction.GalleryLocalId),
                (j, cloudId) => j.GalleryCloudId = cloudId) != JunctionSideResult.Resolved)
            {
                return false;
            }

            if (ResolveSide(junction, junction.IsEventCloudIdExist,
                () => _eventManagementService.GetById(junction.EventLocalId),
                (j, cloudId) => j.EventCloudId = cloudId) != JunctionSideResult.Resolved)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The cloud reported a missing related item. If the gallery still exists locally, its
        /// cloud id is treated as stale: the gallery is flagged for recreation and the link is
        /// reset to unsynced so it is created again later. If the gallery is gone locally, the link
        /// is dropped. If the event is gone locally, the link is dropped before the gallery is
        /// checked.
        /// </summary>
        protected override Task OnRelatedEntityMissingAsync(FaceSwapGalleryEventJunctionLocalEntity junction)
        {
            if (_eventManagementService.GetById(junction.EventLocalId) == null)
            {
                JunctionRepository.DeleteRequest(junction);

                return Task.CompletedTask;
            }

            if (_galleryService.GalleryRepository.GetById(junction.GalleryLocalId) != null)
            {
                // The gallery's own stale cloud id is handled by the gallery service. The lines
                // below clear the link's copy and mark it LocalOnly, so the link no longer carries
                // the old gallery cloud id.
                _galleryService.InvalidatePhantomCloudIdForRecreate(junction.GalleryLocalId);

                junction.GalleryCloudId = null;
                junction.CurrentSyncStatus = SyncStatus.LocalOnly;
                JunctionRepository.Update(junction, true);

                return Task.CompletedTask;
            }

            JunctionRepository.DeleteRequest(junction);

            return Task.CompletedTask;
        }

        protected override async Task<JunctionCrudResult<FaceSwapGalleryEventJunctionDto>> SendCreateRequestAsync(
           FaceSwapGalleryEventJunctionLocalEntity junction)
        {
            // All three send methods share the same request and response types and the same result
            // mapping, differing only in endpoint. RelatedEntityMissing is true only for
            // FaceSwapResultCode.RelatedEntityNotFound. Any other failure is reported through
            // Success and StatusCode alone.
            var response = await ApiClientService.SendPostRequest<GalleryEventConnectionRequest, GalleryEventConnectionResponse>(
               "faceswap/connectgalleryevent",
               new GalleryEventConnectionRequest { GalleryEvent = junction.GetDtoModel() });

            return new JunctionCrudResult<FaceSwapGalleryEventJunctionDto>
            {
                Success = response.Success,
                Dto = response.GalleryEvent,
                StatusCode = response.StatusCode,
                RelatedEntityMissing = response.ResultCode == FaceSwapResultCode.RelatedEntityNotFound
            };
        }

        protected override async Task<JunctionCrudResult<FaceSwapGalleryEventJunctionDto>> SendUpdateRequestAsync(
           FaceSwapGalleryEventJunctionLocalEntity junction)
        {
            // Sends the whole DTO from GetDtoModel, in the same shape as a create.
            var response = await ApiClientService.SendPostRequest<GalleryEventConnectionRequest, GalleryEventConnectionResponse>(
               "faceswap/updategalleryeventorder",
               new GalleryEventConnectionRequest { GalleryEvent = junction.GetDtoModel() });

            return new JunctionCrudResult<FaceSwapGalleryEventJunctionDto>
            {
                Success = response.Success,
                Dto = response.GalleryEvent,
                StatusCode = response.StatusCode,
                RelatedEntityMissing = response.ResultCode == FaceSwapResultCode.RelatedEntityNotFound
            };
        }

        protected override async Task<JunctionCrudResult<FaceSwapGalleryEventJunctionDto>> SendDeleteRequestAsync(
           FaceSwapGalleryEventJunctionLocalEntity junction)
        {
            // A disconnect also sends the full link DTO, not only its cloud id.
            var response = await ApiClientService.SendPostRequest<GalleryEventConnectionRequest, GalleryEventConnectionResponse>(
               "faceswap/disconnectgalleryevent",
               new GalleryEventConnectionRequest { GalleryEvent = junction.GetDtoModel() });

            return new JunctionCrudResult<FaceSwapGalleryEventJunctionDto>
            {
                Success = response.Success,
                Dto = response.GalleryEvent,
                StatusCode = response.StatusCode,
                RelatedEntityMissing = response.ResultCode == FaceSwapResultCode.RelatedEntityNotFound
            };
        }

        /// <summary>
        /// Server values overwrite the local cloud ids and SortOrder unconditionally, so any local
        /// SortOrder change made after the request was built is replaced by the DTO's value.
        /// </summary>
        protected override void ApplyResponseToJunction(FaceSwapGalleryEventJunctionLocalEntity junction, FaceSwapGalleryEventJunctionDto dto)
        {
            junction.CloudId = dto.CloudId;
            junction.EventCloudId = dto.EventCloudId;
            junction.GalleryCloudId = dto.GalleryCloudId;
            junction.SortOrder = dto.SortOrder;
        }
    }
}
