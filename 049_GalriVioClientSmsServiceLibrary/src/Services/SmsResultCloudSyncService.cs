/*
 * Sends locally stored SMS results to the cloud API in the background, using two queues of local
 * ids. Repository insert and update events push ids onto MainQueue and ask for an immediate run.
 * Each JobAsync run first refills SecondQueue with every not-completed record when it is empty. It
 * then alternates between draining MainQueue and taking one SecondQueue id. ProcessEntity reloads
 * each id and sends only records in ReadyToStart status; failed sends go back onto MainQueue.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SmsServiceLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.SmsServiceLibrary.Core.Models.Api;
using GalriVio.SmsServiceLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;

namespace GalriVio.Client.SmsServiceLibrary.Services
{
    /// <summary>
    /// Background sync service:
    /// - Sends pending SMS results to the cloud server.
    /// </summary>
    public class SmsResultCloudSyncService : CloudSyncServiceBase
    {
        private readonly SmsService _smsService;

        public SmsResultCloudSyncService(SmsService smsService,
                                         ILogger<SmsResultCloudSyncService> logger,
                                         IApiClientService apiClientService,
                                         IAuthReadOnly authService) : base(logger, apiClientService, authService, TimeSpan.FromMilliseconds(500))
        {
            _smsService = smsService;
            // Inserts and updates share one handler, so any saved change to an SMS result,
            // including status changes written by SmsService, queues that record for a status
            // check.
            _smsService.Repository.EntityUpdated += SmsResultRepository_EntityUpdated;
            _smsService.Repository.NewEntityInserted += SmsResultRepository_EntityUpdated;
        }

        private void SmsResultRepository_EntityUpdated(object? sender, SmsResultLocalEntity e)
        {
            // The same id may sit in MainQueue and SecondQueue at once; ProcessEntity reloads the
            // record and re-checks its status each time, so a later copy does nothing once the
            // status has moved past ReadyToStart.
            MainQueue.Enqueue(e.LocalId);
            ForceSyncNow();
        }

        protected override async Task JobAsync(CancellationToken stoppingToken)
        {
            // lazy refill
            if (SecondQueue.Count == 0)
            {
                FillLowPriorityQueue();
            }

            do
            {
                // The count is read once per iteration, so ids enqueued while this batch runs,
                // such as failed sends re-queued by SendSmsAsync, wait for the next iteration or
                // the next job run rather than extending this for loop.
                int count = MainQueue.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (MainQueue.TryDequeue(out int id))
                        {
                            await ProcessEntity(id);
                        }
                    }
                }

                // Only one low-priority id is handled per iteration, so main-queue ids that arrive
                // in the meantime are served between each of them.
                if (SecondQueue.TryDequeue(out int secId))
                {
                    await ProcessEntity(secId);
                }
            } while (SecondQueue.Count > 0); // keep spinning until the low priority queue is empty
        }

        private async Task ProcessEntity(int id)
        {
            var entity = _smsService.Repository.GetById((int)id);
            // Ids whose record no longer exists or is marked deleted are dropped without being
            // re-queued.
            if (null == entity || entity.Deleted) return;

            // Only ReadyToStart triggers a send; the other listed statuses, and any status not
            // listed, leave the record untouched.
            switch (entity.Status)
            {
                case SmsResultLocalStatus.ReadyToStart: await SendSmsAsync(entity); break;
                case SmsResultLocalStatus.Initialized: break;
                case SmsResultLocalStatus.SessionResultSet: break;
                case SmsResultLocalStatus.Completed: break;
            }
        }

        private async Task SendSmsAsync(SmsResultLocalEntity entity)
        {
            SmsSendResponse response = await ApiClientService.SendPostRequest<SmsResultDto, SmsSendResponse>("sms/sendsms", entity.GetDtoModel(), 60);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // On an OK status the response result is copied onto the entity before it is
                // stored as completed.
                entity.SetParameters(response.Result);
                _smsService.Repository.SetAsCompleted(entity);
            }
            else
            {
                // Any non-OK status puts the id back on the main queue, so the same send is
                // attempted again on a later iteration or run.
                MainQueue.Enqueue(entity.LocalId);
            }
        }

        private void FillLowPriorityQueue()
        {
            // Every record not yet completed is queued, whatever its status; ProcessEntity later
            // skips those that are not ReadyToStart.
            foreach (var entity in _smsService.Repository.GetNotCompletedEntities())
            {
                SecondQueue.Enqueue(entity.LocalId);
            }
        }
    }
}
