/*
 * Keeps local entities of one type in step with the cloud: a derived class supplies the repository
 * and the create and update calls, and this base class decides which to run. Repository insert and
 * update events push local ids onto MainQueue and trigger a sync, while ids of unsynced entities
 * from the repository go onto SecondQueue. JobAsync drains both queues, and ProcessEntityAsync
 * picks an action from each entity's CurrentSyncStatus. Two lock-guarded collections are shared
 * across calls: one holds the ids whose create is still running, the other the time of each id's
 * last pull.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using SendGrid.Helpers.Errors.Model;

namespace GalriVio.Client.UserDataLibrary.Services
{
    public abstract class BaseEntityCloudSyncService<TEntity> : CloudSyncServiceBase
    where TEntity : CloudSyncableObject, new()
    {
        protected abstract CloudSyncableRepository<TEntity> EntityRepository { get; }
        protected abstract Task CreateCloudAsync(TEntity entity);
        protected abstract Task UpdateCloudAsync(TEntity entity);

        protected virtual TimeSpan SyncingTimeout => TimeSpan.FromMinutes(1);

        protected virtual bool CanPushNow(TEntity entity) => true;

        /// <summary>
        /// Logging is split into three levels: deferred outcomes go to debug, conflicts and offline
        /// go to warning, and everything else goes to error, which alone adds the exception message
        /// and the timestamp.
        /// </summary>
        protected virtual void OnSyncFailure(SyncErrorContext ctx)
        {
            if (ctx.IsDeferred)
            {
                _logger.LogDebug("[CloudSyncDeferred] type={EntityType} localId={LocalId} op={Op} resultCode={Rc} msg={Msg}",
                    ctx.EntityTypeName, ctx.LocalId, ctx.Operation, ctx.ResultCodeName, ctx.ServerMessage ?? "<empty>");
                return;
            }

            // Conflicts (an account already holds this identity) and offline are expected,
            // self-explaining outcomes — warn, not error. Transient rejections and unexpected
            // exceptions are the actionable ones.
            if (ctx.IsConflict || ctx.IsOffline)
            {
                _logger.LogWarning("[CloudSyncFailure] type={EntityType} localId={LocalId} cloudId={CloudId} op={Op} status={Status} resultCode={Rc} msg={Msg}",
                    ctx.EntityTypeName, ctx.LocalId, ctx.CloudId ?? "<null>", ctx.Operation,
                    ctx.StatusCode?.ToString() ?? "<none>", ctx.ResultCodeName ?? "<none>",
                    ctx.ServerMessage ?? "<empty>");
                return;
            }

            _logger.LogError("[CloudSyncFailure] type={EntityType} localId={LocalId} cloudId={CloudId} op={Op} status={Status} resultCode={Rc} msg={Msg} ex={Ex} at={At:O}",
                ctx.EntityTypeName, ctx.LocalId, ctx.CloudId ?? "<null>", ctx.Operation,
                ctx.StatusCode?.ToString() ?? "<none>", ctx.ResultCodeName ?? "<none>",
                ctx.ServerMessage ?? "<empty>", ctx.ExceptionMessage ?? "<none>", ctx.AtUtc);
        }

        protected virtual Task<bool> TryFixSyncErrorAsync(SyncErrorContext ctx) => Task.FromResult(false);

        /// <summary>
        /// A null entity still yields a context, with LocalId 0 and a null CloudId; AtUtc is the
        /// moment the context is built.
        /// </summary>
        protected SyncErrorContext BuildSyncErrorContext(
            TEntity entity,
            string operation,
            HttpStatusCode? statusCode = null,
            string? resultCodeName = null,
            string? serverMessage = null,
            string? exceptionMessage = null) => new()
            {
                EntityTypeName = typeof(TEntity).Name,
                LocalId = entity?.LocalId ?? 0,
                CloudId = entity?.CloudId,
                Operation = operation,
                StatusCode = statusCode,
                ResultCodeName = resultCodeName,
                ServerMessage = serverMessage,
                ExceptionMessage = exceptionMessage,
                AtUtc = DateTime.UtcNow,
            };


        /// <summary>
        /// Holds the local ids whose CreateCloudAsync is being awaited, so a second create for the
        /// same id is refused until the first one ends.
        /// </summary>
        private readonly HashSet<int> _inFlightCreates = new();
        private readonly object _inFlightCreateLock = new();

        /// <summary>
        /// Limits pulls for any one id to one per five seconds.
        /// </summary>
        private static readonly TimeSpan PullCooldown = TimeSpan.FromSeconds(5);
        private readonly Dictionary<int, DateTime> _lastPullUtc = new();
        private readonly object _pullCooldownLock = new();

        protected BaseEntityCloudSyncService(
            ILogger<CloudSyncServiceBase> logger,
            IApiClientService apiClientService,
            IAuthReadOnly authService)
            : base(logger, apiClientService, authService)
        {
        }
        /// <summary>
        /// Until this runs, repository changes are not queued, so a derived class must call it for
        /// live syncing. It also seeds the low-priority queue once.
        /// </summary>
        protected void InitializeEntitySync()
        {
            EntityRepository.EntityUpdated += OnEntityChanged;
            EntityRepository.NewEntityInserted += OnEntityChanged;
            FillLowPriorityQueue();
        }
        /// <summary>
        /// Inserts and updates share this handler: the id goes on the main queue and a sync is
        /// requested straight away.
        /// </summary>
        private void OnEntityChanged(object? sender, TEntity e)
        {
            MainQueue.Enqueue(e.LocalId);
            this.ForceSyncNow();
        }

        /// <summary>
        /// Lets a derived sync job refuse to do a full cycle at all. Called from the job
        /// itself, so it also suppresses the low-priority queue refill.
        /// </summary>
        protected virtual bool ShouldPauseJob() => false;

        protected override async Task JobAsync(CancellationToken stoppingToken)
        {
            if (ShouldPauseJob())
            {
                return;
            }
            // Refilling only when SecondQueue is empty avoids stacking a second copy of every
            // unsynced id on it.
            if (SecondQueue.Count == 0)
            {
                FillLowPriorityQueue();
            }


            do
            {

                // The count is taken before draining, so ids enqueued while this pass runs wait
                // for the next pass instead of extending this one.
                var mainCount = MainQueue.Count;
                if(mainCount > 0){
                    for (int i = 0; i < mainCount; i++)
                    {
                        if (MainQueue.TryDequeue(out var id))
                        {
                            await ProcessEntityAsync(id);
                        }
                    }
                }


                // One low-priority item per pass lets fresh main-queue work interleave. For
                // example, with 2 main and 3 low items the passes are 2+1, 0+1 and 0+1, and the
                // loop ends when SecondQueue reaches zero.
                if (SecondQueue.TryDequeue(out var lowId))
                {
                    await ProcessEntityAsync(lowId);
                }
            } while (SecondQueue.Count > 0);
            
        }

        private bool TryBeginCreate(int localId)
        {
            lock (_inFlightCreateLock)
            {
                // HashSet.Add returns false when the id is already present, which signals a create
                // in flight.
                return _inFlightCreates.Add(localId);
            }
        }
        private void EndCreate(int localId)
        {
            lock (_inFlightCreateLock)
            {
                _inFlightCreates.Remove(localId);
            }
        }


        private bool ShouldPullNow(int localId)
        {
            lock (_pullCooldownLock)
            {
                // The timestamp is written only when a pull is allowed, so the window runs from
                // the last permitted pull. A pull at 0 s is allowed, one at 3 s is refused, and
                // one at 6 s is allowed.
                if (_lastPullUtc.TryGetValue(localId, out var last) &&
                    DateTime.UtcNow - last < PullCooldown)
                {
                    return false;
                }
                _lastPullUtc[localId] = DateTime.UtcNow;
                return true;
            }
        }


        protected virtual bool IsReadyToCreate(TEntity entity) => true;

private async Task TryCreateSerializedAsync(TEntity entity)
{
    if (!IsReadyToCreate(entity)) return;        // ← automatically retried next cycle
    if (!TryBeginCreate(entity.LocalId)) return;
    try
    {
        // The Syncing status is saved before the cloud call, so a later pass routes the entity to
        // the timeout check rather than to a second create.
        entity.CurrentSyncStatus = SyncStatus.Syncing;
        EntityRepository.Update(entity, skipChangeTracking: false);
        await CreateCloudAsync(entity);
    }
    finally { EndCreate(entity.LocalId); }
}
        /// <summary>
        /// BeginSyncing and EndSyncing bracket each id, and the finally block runs EndSyncing even
        /// when the entity is missing or a hook throws. Exceptions are not caught here.
        /// </summary>
        private async Task ProcessEntityAsync(int id)
        {
            EntityRepository.BeginSyncing(id);
            try
            {
                var entity = EntityRepository.GetById(id);
                if (entity == null) return;

                switch (entity.CurrentSyncStatus)
                {
                    case SyncStatus.LocalOnly:
                        if (!CanPushNow(entity)) break;
                        await TryCreateSerializedAsync(entity);
                        break;

                    case SyncStatus.RemoteOnly:
                        await GetCloudAsync(entity);
                        break;

                    case SyncStatus.LocalChanged:
                        if (!CanPushNow(entity)) break;
                        // An entity that was edited but never reached the cloud is created instead
                        // of updated.
                        if (!entity.IsCloudObjectExist)
                        {
                            await TryCreateSerializedAsync(entity);
                            break;
                        }
                        entity.CurrentSyncStatus = SyncStatus.Syncing;
                        await UpdateCloudAsync(entity);
                        break;

                    case SyncStatus.PullSyncing:
                        // While the cooldown is active the entity stays in PullSyncing and is
                        // tried again when next dequeued.
                        if (!ShouldPullNow(entity.LocalId)) break;
                        await PullMediaAsync(entity);
                        break;

                    case SyncStatus.Syncing:
                        HandleSyncingTimeout(entity);
                        break;

                    case SyncStatus.LocalDeleted:
                        await DeleteLocalAsync(entity);
                        break;
                }
            }
            finally
            {
                EntityRepository.EndSyncing(id);
            }
        }

        protected virtual void HandleSyncingTimeout(TEntity entity)
        {
            // This resets an entity stuck in Syncing. With UpdatedTime at 10:00 UTC and the
            // one-minute default, a check at 10:01:30 sets LocalChanged if a cloud object exists,
            // otherwise LocalOnly, and saves it so the push is retried. Any check before 10:01
            // changes nothing.
            if (entity.UpdatedTime.ToUniversalTime().Add(SyncingTimeout) < DateTime.UtcNow)
            {
                entity.CurrentSyncStatus = entity.IsCloudObjectExist
                    ? SyncStatus.LocalChanged
                    : SyncStatus.LocalOnly;
                EntityRepository.Update(entity, skipChangeTracking: false);
            }
        }


        // ── Hooks with sensible defaults — override per entity type ──────────────

        protected virtual Task GetCloudAsync(TEntity entity) => Task.CompletedTask;
        protected virtual Task PullMediaAsync(TEntity entity) => Task.CompletedTask;
        /// <summary>
        /// By default a locally deleted entity is only passed to the repository's DeleteRequest,
        /// with no cloud call.
        /// </summary>
        protected virtual Task DeleteLocalAsync(TEntity entity) { EntityRepository.DeleteRequest(entity); return Task.CompletedTask; }
        private void FillLowPriorityQueue()
        {
            // Ids queued here may also sit on MainQueue, so one id can be processed twice in a
            // single run.
            foreach (var entity in EntityRepository.GetNotSyncedEntities())
            {
                SecondQueue.Enqueue(entity.LocalId);
            }
        }
    }
}
