/*
 * Pushes locally stored email results to the cloud email API and records the outcome. Repository
 * insert and update events put the entity's id on the main queue and force an immediate sync. When
 * the secondary queue is empty, each job run refills it with every not-completed entity. Each id
 * is looked up and, by status, sent, passed to recovery, or skipped. Failed sends are counted per
 * id and requeued.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.EmailServiceLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.EmailServiceLibrary.Core.Models.Api;
using GalriVio.EmailServiceLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;

namespace GalriVio.Client.EmailServiceLibrary.Services;

public class EmailResultCloudSyncService : CloudSyncServiceBase
{
    private readonly EmailService _emailService;
    /// <summary>
    /// Keyed by LocalId; counts non-OK send responses since the last successful send and is cleared
    /// on success.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _failedSendAttempts = new();
    public EmailResultCloudSyncService(EmailService emailService, ILogger<EmailResultCloudSyncService> logger, IApiClientService apiClientService, IAuthReadOnly authService) : base(logger, apiClientService, authService, TimeSpan.FromMilliseconds(500))
    {
        _emailService = emailService;
        _emailService.Repository.EntityUpdated += EmailResultRepository_EntityUpdated;
        _emailService.Repository.NewEntityInserted += EmailResultRepository_EntityUpdated;
    }

    private void EmailResultRepository_EntityUpdated(object? sender, EmailResultLocalEntity e)
    {
        MainQueue.Enqueue(e.LocalId);
        ForceSyncNow();
    }

    protected override async Task JobAsync(CancellationToken stoppingToken)
    {
        // Refilling only when empty keeps ids already waiting from being queued twice.
        if(SecondQueue.Count == 0)
        {
            FillLowPriorityQueue();
        }
        do
        {
            // The count is taken up front, so ids requeued during this pass, such as failed sends,
            // wait for the next loop iteration.
            int count = MainQueue.Count;
            if(count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if(MainQueue.TryDequeue(out var id)) await ProcessEntity(id);
                }
                
            }
            // One low-priority id per iteration, so every low-priority send is preceded by a full
            // drain of the main queue.
            if(SecondQueue.TryDequeue(out var id1))
            {
                await ProcessEntity(id1);
            }
        }
        while (SecondQueue.Count > 0);
    }
    private async Task ProcessEntity(int id)
    {
        var entity =_emailService.Repository.GetById(id);
        // Missing or deleted entities are dropped without further action.
        if (entity == null || entity.Deleted) return;
        switch (entity.Status)
        {
            case EmailResultLocalStatus.SessionResultSet: _emailService.TryRecoverStalledEmail(entity); break;
            case EmailResultLocalStatus.ReadyToStart: await SendEmailAsync(entity); break;
            case EmailResultLocalStatus.Initialized: break;
            case EmailResultLocalStatus.Completed: break;
        }

    }
    private async Task SendEmailAsync(EmailResultLocalEntity entity)
    {
        var stopwatch = Stopwatch.StartNew();
        var response = await ApiClientService.SendPostRequest<EmailResultDto, EmailSendResponse>("email/sendemail", entity.GetDtoModel());
        stopwatch.Stop();
        // Only HTTP 200 counts as delivered; the returned ResultCode may still be a failure, which
        // telemetry reports as "failed" while the entity is marked completed.
        if (response.StatusCode == HttpStatusCode.OK)
        {
            entity.SetParameters(response.Result);
            _emailService.Repository.SetAsCompleted(entity);
            // attempts is 0 when no failure was recorded.
            _failedSendAttempts.TryRemove(entity.LocalId, out var attempts);
            EmailTelemetry.Stage(entity,
                entity.ResultCode == EmailResultCode.OK ? "sent" : "failed",
                ("result_code", entity.ResultCode.ToString()),
                ("send_ms", EmailTelemetry.ClampMs(stopwatch.Elapsed.TotalMilliseconds)),
                ("failed_attempts", attempts),
                ("provider", entity.Request?.Provider.ToString() ?? ""),
                ("attachment", entity.Request?.SendMediaAsAttachment ?? false));
        }
        else
        {
            // For example, the third failed response for id 7 leaves the count at 3.
            _failedSendAttempts.AddOrUpdate(entity.LocalId, 1, (_, n) => n + 1);
            MainQueue.Enqueue(entity.LocalId);
        }
    }
    private void FillLowPriorityQueue()
    {
        var res = _emailService.Repository.GetNotCompletedEntities();
        foreach (var r in res)
        {
            SecondQueue.Enqueue(r.LocalId);
        }
    }
}
