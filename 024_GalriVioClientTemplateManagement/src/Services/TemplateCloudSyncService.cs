using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models.Api;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.TemplateManagementLibrary.Services;

/// <summary>
/// Cloud sync for templates, built on
/// <see cref="BaseVersionControlCloudSyncService{TEntity,TDto,TEnum}"/>.
///
/// Creates, updates and reads templates through the template endpoints, sends the
/// expected server version with updates so conflicts can be detected, announces
/// templates deleted on the server and periodically reconciles the user's own
/// template list.
/// </summary>
public class TemplateCloudSyncService : BaseVersionControlCloudSyncService<
    TemplateLocalEntity, TemplateDto, TemplateResultCode>
{
    /// <summary>
    /// This is a minimum gap between own-list reconciles. Polling itself may run more often.
    /// </summary>
    private static readonly TimeSpan ListReconcileInterval = TimeSpan.FromMinutes(1);

    private readonly TemplateService _templateService;
    private readonly GalriVio.Client.SettingsLibrary.Services.EventSyncPolicy _syncPolicy;
    private readonly IDeletedAssetAnnouncer? _deletedAnnouncer;
    /// <summary>
    /// MinValue makes the first poll reconcile immediately.
    /// </summary>
    private DateTime _lastListReconcileUtc = DateTime.MinValue;

    // MARK: - EntityRepository

    protected override CloudSyncableRepository<TemplateLocalEntity> EntityRepository =>
        _templateService.TemplateRepository;

    // MARK: - Service-specific failure codes

    protected override TemplateResultCode ConflictResultCode => TemplateResultCode.Conflict;
    /// <summary>
    /// These map the base class's generic outcomes onto template-specific result codes.
    /// </summary>
    protected override TemplateResultCode NotFoundResultCode => TemplateResultCode.TemplateNotFound;
    protected override TemplateResultCode UnauthorizedResultCode => TemplateResultCode.Unauthorized;
    protected override TemplateResultCode? DeletedResultCode => TemplateResultCode.Deleted;

    // MARK: - Constructor

    public TemplateCloudSyncService(
        TemplateService templateService,
        GalriVio.Client.SettingsLibrary.Services.EventSyncPolicy syncPolicy,
        IApiClientService apiClientService,
        IAuthReadOnly auth,
        ILogger<TemplateCloudSyncService> logger,
        IDeletedAssetAnnouncer? announcer = null)
        : base(logger, apiClientService, auth)
    {
        _templateService = templateService;
        _syncPolicy = syncPolicy;
        _deletedAnnouncer = announcer;
        // This runs after the fields are assigned because overrides such as EntityRepository read
        // _templateService, which would still be null before that.
        base.InitializeEntitySync();
    }

    protected override async Task OnServerDeleted(TemplateLocalEntity entity)
    {
        // A template counts as active if any of the current event's photo capture, video print or
        // GIF lists refers to it by CloudId.
        bool active = _templateService.PhotoCaptureTemplatesOfCurrentEvent.Any(vm => vm.Template?.CloudId == entity.CloudId) ||
                      _templateService.VideoPrintTemplatesOfCurrentEvent.Any(vm => vm.Template?.CloudId == entity.CloudId) ||
                      _templateService.VideoCaptureGifTemplatesOfCurrentEvent.Any(vm => vm.Template?.CloudId == entity.CloudId);
        // The announcer is optional. Either way, the base deletion handling runs afterwards.
        _deletedAnnouncer?.AnnounceServerDeleted("Template", entity.Name, active);
        await base.OnServerDeleted(entity);
    }

    /// <summary>
    /// A false result postpones the push until the template's pending media cloud ids can be
    /// resolved.
    /// </summary>
    protected override bool CanPushNow(TemplateLocalEntity entity) =>
        _templateService.ResolvePendingMediaCloudIds(entity);

    // MARK: - CRUD overrides
    //
    //   - Create posts the DTO to `template/createtemplate`.
    //   - Update posts the DTO with the expected server version and change set
    //     to `template/updatetemplate`.
    //   - Read posts the cloud id and current server version to `template/gettemplate`.

    protected override async Task<CloudCreateResult<TemplateDto>> SendCreateRequestAsync(TemplateLocalEntity entity)
    {
        var response = await ApiClientService.SendPostRequest<CreateNewTemplateRequest, CreateNewTemplateResponse>(
            "template/createtemplate", new CreateNewTemplateRequest { TemplateDtoModel = entity.GetDtoModel() });
        return new CloudCreateResult<TemplateDto>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCodeName = response.ResultCode.ToString(),
            Message = response.Message,
            DtoModel = response.Template,
        };
    }

    protected override async Task<CloudUpdateResult<TemplateDto, TemplateResultCode>> SendUpdateRequestAsync(
        TemplateLocalEntity entity)
    {
        // One DTO instance is both the payload and the source of the change set, so the two always
        // agree.
        var dto = entity.GetDtoModel();
        var response = await ApiClientService.SendPostRequest<UpdateTemplateRequest, UpdateTemplateResponse>(
            "template/updatetemplate",
            new UpdateTemplateRequest
            {
                TemplateDtoModel = dto,
                ExpectedServerVersion = entity.ActiveServerVersion,
                // The full form is the edit buffer, so all known fields form the change set.
                Changes = SyncChangeSetBuilder.AllKnownFields(dto, entity.ActiveServerVersion),
            });
        return new CloudUpdateResult<TemplateDto, TemplateResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            ServerVersion = response.ServerVersion,
            ServerUpdatedAtUtc = response.ServerUpdatedAtUtc,
            DtoModel = response.Template,
            ConflictCount = response.Conflicts?.Count ?? 0,
        };
    }

    protected override async Task<CloudGetResult<TemplateDto, TemplateResultCode>> SendGetRequestAsync(
        TemplateLocalEntity entity)
    {
        var response = await ApiClientService.SendPostRequest<GetTemplateRequest, GetTemplateResponse>(
            "template/gettemplate",
            new GetTemplateRequest
            {
                CloudId = entity.CloudId,
                CurrentServerVersion = entity.ActiveServerVersion,
            });
        return new CloudGetResult<TemplateDto, TemplateResultCode>
        {
            Success = response.Success,
            StatusCode = response.StatusCode,
            ResultCode = response.ResultCode,
            Message = response.Message,
            DtoModel = response.Template,
        };
    }

    // MARK: - Hooks into TemplateService image/media helpers

    protected override Task DeleteEntityAsync(TemplateLocalEntity entity) =>
        _templateService.DeleteAsync(entity);

    protected override Task PullEntityMediaAsync(TemplateLocalEntity entity) =>
        _templateService.RunPullImageAsync(entity);

    // MARK: - Incoming-changes polling override
    //
    // Reconciles the user's own template list with the server at most once per
    // interval, and the current event's effects when the sync policy allows it.

    protected override Task CheckForEventUpdatesAsync()
    {
        // If the clock moves backwards, the difference turns negative and reconciles are skipped
        // until the interval has passed again.
        if (DateTime.UtcNow - _lastListReconcileUtc < ListReconcileInterval)
            return Task.CompletedTask;

        // The stamp is set before the requests, so a failing request still waits a full interval
        // before the next attempt.
        _lastListReconcileUtc = DateTime.UtcNow;
        _templateService.RequestGetOwnTemplates();
        // Event effects are also gated by the sync policy, and they are only checked inside this
        // once-per-interval window.
        if (_syncPolicy.ShouldReconcileNow("Template"))
            _templateService.RequestGetCurrentEventEffects();
        // The requests are not awaited, so the returned task completes without waiting for their
        // results.
        return Task.CompletedTask;
    }
}
