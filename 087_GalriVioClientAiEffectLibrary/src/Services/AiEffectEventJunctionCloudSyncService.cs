/*
 * Keeps the local links between AI effects and events in step with the server. The class supplies
 * the effect- and event-specific parts of BaseStandardJunctionCloudSyncService. It fills in each
 * link's effect and event cloud ids from the local entities, sends create, update and delete calls
 * to three separate endpoints, and copies the server's reply back onto the link. It also decides
 * what happens when the server cannot find one side. The constructor hooks into the effect and
 * event repositories, so a deleted side requests deletion of its links, and a side that gains a
 * cloud id passes that id down to links still lacking it.
 */
using GalriVio.AiEffectLibrary.Core;
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.UserDataLibrary.Core;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AiEffectLibrary.Services
{
    public class AiEffectEventJunctionCloudSyncService
        : BaseStandardJunctionCloudSyncService<AiEffectEventJunctionLocalEntity, AiEffectEventJunctionDto>
    {
        private readonly AiEffectService _aiEffectService;
        private readonly EventManagementService _eventManagementService;

        /// <summary>
        /// Typed view of the junction repository, needed for the lookups by effect or event local
        /// id; the overridden JunctionRepository hands the same instance to the base class.
        /// </summary>
        private AiEffectEventJunctionRepository ConcreteJunctionRepository => _aiEffectService.AiEffectEventJunctionRepository;
        protected override CloudSyncableRepository<AiEffectEventJunctionLocalEntity> JunctionRepository => ConcreteJunctionRepository;

        public AiEffectEventJunctionCloudSyncService(
            AiEffectService aiEffectService,
            EventManagementService eventManagementService,
            IApiClientService apiClientService,
            IAuthReadOnly auth,
            ILogger<AiEffectEventJunctionCloudSyncService> logger)
            : base(logger, apiClientService, auth)
        {
            _aiEffectService = aiEffectService;
            _eventManagementService = eventManagementService;

            // Soft updates and permanent deletions are handled separately: updates may fill in a
            // missing cloud id or react to the Deleted flag, while permanent deletions always
            // request removal of the links.
            _aiEffectService.AiEffectRepository.EntityUpdated += OnAiEffectUpdated;
            _aiEffectService.AiEffectRepository.EntityLocalIdPermanantlyDeleted += OnAiEffectPermanentlyDeleted;

            _eventManagementService.Repository.EntityUpdated += OnEventUpdated;
            _eventManagementService.Repository.EntityLocalIdPermanantlyDeleted += OnEventPermanentlyDeleted;

            // Handlers are attached before InitializeJunctionSync runs, so repository changes
            // raised during that call already reach this service.
            InitializeJunctionSync();
        }

        protected override bool ResolveCloudIds(AiEffectEventJunctionLocalEntity junction)
        {
            // The effect side is resolved first; if it reports NotYetAvailable the event side is
            // never tried and false is returned. True means neither side reported NotYetAvailable.
            // Each call gets whether the id is already set, a lookup of the local entity and a
            // setter that writes the found cloud id onto the link.
            if (ResolveSide(junction, junction.IsEffectCloudIdExist,
                    () => _aiEffectService.AiEffectRepository.GetById(junction.EffectLocalId),
                    (j, cloudId) => j.EffectCloudId = cloudId)
                == JunctionSideResult.NotYetAvailable)
                return false;

            if (ResolveSide(junction, junction.IsEventCloudIdExist,
                    () => _eventManagementService.GetById(junction.EventLocalId),
                    (j, cloudId) => j.EventCloudId = cloudId)
                == JunctionSideResult.NotYetAvailable)
                return false;

            return true;
        }

        /// <summary>
        /// Runs when the server reports the effect or event as not found. If the event is gone
        /// locally, the link is asked to be deleted. Otherwise, if the effect still exists locally,
        /// its cloud id is treated as phantom so it can be recreated. If it is gone, the link is
        /// asked to be deleted.
        /// </summary>
        protected override System.Threading.Tasks.Task OnRelatedEntityMissingAsync(AiEffectEventJunctionLocalEntity junction)
        {
            var effect = _aiEffectService.AiEffectRepository.GetById(junction.EffectLocalId);
            if (effect != null && _eventManagementService.GetById(junction.EventLocalId) != null)
            {
                _aiEffectService.InvalidatePhantomCloudIdForRecreate(junction.EffectLocalId);
                // Only the effect side is reset; EventCloudId is kept, so the link drops back to
                // LocalOnly with just its effect id to be filled in again.
                junction.EffectCloudId = null;
                junction.CurrentSyncStatus = SyncStatus.LocalOnly;
                // Repository return values are discarded here and below; the method itself does no
                // awaited work and always returns an already completed task.
                _ = JunctionRepository.Update(junction);
            }
            else
            {
                _ = JunctionRepository.DeleteRequest(junction);
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override async System.Threading.Tasks.Task<JunctionCrudResult<AiEffectEventJunctionDto>> SendCreateRequestAsync(AiEffectEventJunctionLocalEntity junction)
        {
            // Create, update and delete send the same request shape built from GetDtoModel and
            // differ only in the endpoint path.
            var request = new AiEffectConnectEventRequest() { Junc = junction.GetDtoModel() };
            var response = await ApiClientService.SendPostRequest<AiEffectConnectEventRequest, AiEffectConnectEventResponse>(
                "aieffect/connecteffectevent", request);

            return new JunctionCrudResult<AiEffectEventJunctionDto>
            {
                Success = response.Success,
                Dto = response.Junc,
                StatusCode = response.StatusCode,
                RelatedEntityMissing = response.ResultCode == AiEffectResultCode.EFFECT_OR_EVENT_NOT_FOUND
            };
        }

        protected override async System.Threading.Tasks.Task<JunctionCrudResult<AiEffectEventJunctionDto>> SendUpdateRequestAsync(AiEffectEventJunctionLocalEntity junction)
        {
            var request = new AiEffectConnectEventRequest() { Junc = junction.GetDtoModel() };
            var response = await ApiClientService.SendPostRequest<AiEffectConnectEventRequest, AiEffectConnectEventResponse>(
                "aieffect/updateeffecteventjunc", request);

            return new JunctionCrudResult<AiEffectEventJunctionDto>
            {
                Success = response.Success,
                Dto = response.Junc,
                StatusCode = response.StatusCode,
                RelatedEntityMissing = response.ResultCode == AiEffectResultCode.EFFECT_OR_EVENT_NOT_FOUND
            };
        }

        protected override async System.Threading.Tasks.Task<JunctionCrudResult<AiEffectEventJunctionDto>> SendDeleteRequestAsync(AiEffectEventJunctionLocalEntity junction)
        {
            var request = new AiEffectConnectEventRequest() { Junc = junction.GetDtoModel() };
            var response = await ApiClientService.SendPostRequest<AiEffectConnectEventRequest, AiEffectConnectEventResponse>(
                "aieffect/disconnecteffectevent", request);

            return new JunctionCrudResult<AiEffectEventJunctionDto>
            {
                Success = response.Success,
                Dto = response.Junc,
                StatusCode = response.StatusCode,
                RelatedEntityMissing = response.ResultCode == AiEffectResultCode.EFFECT_OR_EVENT_NOT_FOUND
            };
        }

        protected override void ApplyResponseToJunction(AiEffectEventJunctionLocalEntity junction, AiEffectEventJunctionDto dto)
        {
            // Server values overwrite the local ones, including both side cloud ids and the sort
            // order.
            junction.CloudId = dto.CloudId;
            junction.EventCloudId = dto.EventCloudId;
            junction.EffectCloudId = dto.EffectCloudId;
            junction.SortOrder = dto.SortOrder;
        }

        private void OnAiEffectPermanentlyDeleted(object? sender, AiEffectLocalEntity e)
        {
            // Every link pointing at the removed effect's LocalId gets a delete request, whatever
            // its current sync status.
            var junctions = ConcreteJunctionRepository.GetListByEffectLocalId(e.LocalId);
            foreach (var junction in junctions)
                _ = JunctionRepository.DeleteRequest(junction);
        }

        private void OnAiEffectUpdated(object? sender, AiEffectLocalEntity e)
        {
            var junctions = ConcreteJunctionRepository.GetListByEffectLocalId(e.LocalId);
            foreach (var junction in junctions)
            {
                // For an effect with Deleted set, its links are asked to be deleted. Otherwise a
                // link is touched only when the effect now has a cloud object and the link still
                // lacks its effect cloud id. Links that already hold an id are left alone even if
                // it differs.
                if (e.Deleted)
                    _ = JunctionRepository.DeleteRequest(junction);
                else if (e.IsCloudObjectExist && !junction.IsEffectCloudIdExist)
                {
                    // The effect's cloud id is copied down and the link is saved with true as the
                    // second argument, where the event handler below passes false.
                    junction.EffectCloudId = e.CloudId;
                    _ = JunctionRepository.Update(junction, true);
                }
            }
        }

        private void OnEventPermanentlyDeleted(object? sender, Client.SettingsLibrary.Models.Entities.EventLocalEntity e)
        {
            // Mirrors the effect deletion handler, matching links by the event's LocalId.
            var junctions = ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId);
            foreach (var junction in junctions)
                _ = JunctionRepository.DeleteRequest(junction);
        }

        private void OnEventUpdated(object? sender, Client.SettingsLibrary.Models.Entities.EventLocalEntity e)
        {
            var junctions = ConcreteJunctionRepository.GetListByEventLocalId(e.LocalId);
            foreach (var junction in junctions)
            {
                // Same rule as for effects: the Deleted flag requests removal, and a newly
                // available event cloud id is filled in only where the link has none.
                if (e.Deleted)
                    _ = JunctionRepository.DeleteRequest(junction);
                else if (e.IsCloudObjectExist && !junction.IsEventCloudIdExist)
                {
                    junction.EventCloudId = e.CloudId;
                    _ = JunctionRepository.Update(junction, false);
                }
            }
        }
    }
}
