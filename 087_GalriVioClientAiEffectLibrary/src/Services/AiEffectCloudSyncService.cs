/*
 * Connects AI effect entities to the shared version-controlled cloud sync base by supplying their
 * repository, result codes and the create, update and get server calls. Each call maps its API
 * response into the base's result type. Deletion and image pulls are handed to the AI effect
 * service, and a server-side deletion is announced before the base deletion runs.
 * CheckForEventUpdatesAsync asks the service to reload the effect lists at most once a minute. The
 * current-event list is reloaded only when the shared sync policy also allows it.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using System.Net;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;
using Core = GalriVio.AiEffectLibrary.Core;

namespace GalriVio.Client.AiEffectLibrary.Services;

/// <summary>
/// AiEffect entity syncing strategy
/// </summary>
public class AiEffectCloudSyncService : BaseVersionControlCloudSyncService<AiEffectLocalEntity, AiEffectDtoModel, AiEffectResultCode>
{
    /// <summary>
    /// Supplies the repository, the current event's effects, deletion, image pulls and the list
    /// reload requests that this class uses.
    /// </summary>
    private readonly AiEffectService _aiEffectService;
    private readonly EventSyncPolicy _syncPolicy;
    /// <summary>
    /// Optional; when null, server deletions are not announced, because the call below uses the
    /// null-conditional operator.
    /// </summary>
    private readonly IDeletedAssetAnnouncer? _deletedAnnouncer;

    /// <summary>
    /// List reconcile interval'i
    /// </summary>
    private static readonly TimeSpan ListReconcileInterval = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Starting at MinValue makes the first CheckForEventUpdatesAsync call pass the one-minute
    /// throttle at once.
    /// </summary>
    private DateTime _lastListReconcileUtc = DateTime.MinValue;

    /// <inheritdoc />
    protected override CloudSyncableRepository<AiEffectLocalEntity> EntityRepository => _aiEffectService.AiEffectRepository;
    /// <inheritdoc />
    protected override AiEffectResultCode ConflictResultCode => AiEffectResultCode.EffectConflict;
    /// <inheritdoc />
    protected override AiEffectResultCode NotFoundResultCode => AiEffectResultCode.EffectNotFound;
    /// <inheritdoc />
    protected override AiEffectResultCode UnauthorizedResultCode { get; } = AiEffectResultCode.NotMatchingUser;
    /// <inheritdoc />
    protected override AiEffectResultCode? DeletedResultCode => AiEffectResultCode.EffectAlreadyDeleted;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="aiEffectService"></param>
    /// <param name="syncPolicy"></param>
    /// <param name="apiClientService"></param>
    /// <param name="auth"></param>
    /// <param name="logger"></param>
    public AiEffectCloudSyncService(AiEffectService aiEffectService, EventSyncPolicy syncPolicy, IApiClientService apiClientService, IAuthReadOnly auth, ILogger<AiEffectCloudSyncService> logger, IDeletedAssetAnnouncer? announcer = null)
        : base(logger, apiClientService, auth)
    {
        _aiEffectService = aiEffectService;
        _syncPolicy = syncPolicy;
        _deletedAnnouncer = announcer;
        // Called after all fields are assigned, so overrides such as EntityRepository that read
        // _aiEffectService find it set if the base calls them here.
        InitializeEntitySync();
    }

    /// <summary>
    /// Sunucuda silinen efekti duyurur (mevcut etkinlikte takılı olup olmadığıyla birlikte),
    /// ardından yerel silme işlemini tabana bırakır.
    /// </summary>
    protected override async Task OnServerDeleted(AiEffectLocalEntity entity)
    {
        // True when any view model in the current event holds an effect with the same CloudId as
        // the deleted one.
        var wasEquipped = _aiEffectService.AiEffectsOfCurrentEvent
            .Any(vm => vm.AiEffect?.CloudId == entity.CloudId);
        // The announcement gets the kind name "AiEffect", a null second argument and the equipped
        // flag.
        _deletedAnnouncer?.AnnounceServerDeleted("AiEffect", null, wasEquipped);

        await base.OnServerDeleted(entity);
    }

    /// <inheritdoc />
    protected override async Task<CloudCreateResult<AiEffectDtoModel>> SendCreateRequestAsync(AiEffectLocalEntity entity)
    {
        // Sends the entity's full DTO; the enum result code is converted to its name because the
        // create result stores it as a string.
        var result = await ApiClientService.SendPostRequest<Core.Models.Api.CreateNewAiEffectRequest, Core.Models.Api.CreateNewAiEffectResponse>(
            "aieffect/createeffect",
            request: new Core.Models.Api.CreateNewAiEffectRequest { AiEffectDtoModel = entity.GetDtoModel() });

        return new CloudCreateResult<AiEffectDtoModel>
        {
            Success = result.Success,
            StatusCode = result.StatusCode,
            ResultCodeName = result.ResultCode.ToString(),
            Message = result.Message,
            DtoModel = result.Effect
        };
    }

    /// <inheritdoc />
    protected override async Task<CloudUpdateResult<AiEffectDtoModel, AiEffectResultCode>> SendUpdateRequestAsync(AiEffectLocalEntity entity)
    {
        // Varsayılan ve başkasına ait efekt sunucuya gönderilmez; mevcut
        // sürümle başarılı sonuç döndürülür.
        if (entity.IsDefault || !entity.IsOwnedByUser(AiEffectService.CurrentUserId))
        {
            // Reports success without contacting the server, echoing the stored server version,
            // timestamp and current DTO so the entity's recorded state stays as it is.
            return new CloudUpdateResult<AiEffectDtoModel, AiEffectResultCode>
            {
                Success = true,
                StatusCode = HttpStatusCode.OK,
                ServerVersion = entity.ActiveServerVersion,
                ServerUpdatedAtUtc = entity.ActiveServerUpdatedAtUtc,
                DtoModel = entity.GetDtoModel()
            };
        }

        var dtoModel = entity.GetDtoModel();
        // ExpectedServerVersion carries the version the local copy is based on. Every known field
        // is listed as changed against that version. Any conflicts the server returns go into
        // ConflictCount, which is 0 when Conflicts is null.
        var result = await ApiClientService.SendPostRequest<Core.Models.Api.UpdateAiEffectRequest, Core.Models.Api.UpdateAiEffectResponse>(
            "aieffect/updateeffect",
            request: new Core.Models.Api.UpdateAiEffectRequest
            {
                AiEffectDtoModel = dtoModel,
                ExpectedServerVersion = entity.ActiveServerVersion,
                // Tüm bilinen alanlar gönderilir
                Changes = SyncChangeSetBuilder.AllKnownFields(dtoModel, entity.ActiveServerVersion)
            });

        return new CloudUpdateResult<AiEffectDtoModel, AiEffectResultCode>
        {
            Success = result.Success,
            StatusCode = result.StatusCode,
            ResultCode = result.ResultCode,
            Message = result.Message,
            ServerVersion = result.ServerVersion,
            ServerUpdatedAtUtc = result.ServerUpdatedAtUtc,
            DtoModel = result.Effect,
            ConflictCount = result.Conflicts?.Count ?? 0
        };
    }

    /// <inheritdoc />
    protected override async Task<CloudGetResult<AiEffectDtoModel, AiEffectResultCode>> SendGetRequestAsync(AiEffectLocalEntity entity)
    {
        // The current server version goes along with the CloudId, so the server can compare it
        // with its own copy before answering.
        var result = await ApiClientService.SendPostRequest<Core.Models.Api.GetAiEffectRequest, Core.Models.Api.GetAiEffectResponse>(
            "aieffect/geteffect",
            request: new Core.Models.Api.GetAiEffectRequest
            {
                CloudId = entity.CloudId,
                CurrentServerVersion = entity.ActiveServerVersion
            });

        return new CloudGetResult<AiEffectDtoModel, AiEffectResultCode>
        {
            Success = result.Success,
            StatusCode = result.StatusCode,
            ResultCode = result.ResultCode,
            Message = result.Message,
            DtoModel = result.Effect
        };
    }

    /// <inheritdoc />
    protected override Task DeleteEntityAsync(AiEffectLocalEntity entity)
        => _aiEffectService.DeleteAsync(entity);

    /// <inheritdoc />
    protected override Task PullEntityMediaAsync(AiEffectLocalEntity entity)
        => _aiEffectService.RunPullImageAsync(entity);

    /// <inheritdoc />
    protected override Task CheckForEventUpdatesAsync()
    {
        // Liste tazelemesi event durumundan bağımsız ve throttle'lı
        if (DateTime.UtcNow - _lastListReconcileUtc >= ListReconcileInterval)
        {
            // The timestamp is set before the requests go out, so the throttle counts from this
            // attempt. A call 30 seconds later is skipped, and one 60 seconds later passes.
            _lastListReconcileUtc = DateTime.UtcNow;
            // The request methods are called without awaiting, so this method returns at once with
            // a completed task.
            _aiEffectService.RequestGetOwnEffects();
            _aiEffectService.RequestGetEditorEffects();

            // Mevcut etkinlik efektleri ortak politika izin verdiğinde getirilir
            if (_syncPolicy.ShouldReconcileNow("AiEffect"))
                _aiEffectService.RequestGetCurrentEventEffects();
        }
        return Task.CompletedTask;
    }
}
