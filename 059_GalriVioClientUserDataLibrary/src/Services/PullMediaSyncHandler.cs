using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// 미디어(이미지 등) 준비 대기 처리.
    /// 미디어가 PullCompleted/SyncCompleted됐을 때
    /// 외부에서 주입된 콜백을 호출함.
    /// </summary>
    public class MediaSyncHandler<TEntity> where TEntity : CloudSyncableObject
    {
        /// <summary>
        /// Records each entity/type/media triple that has a subscription. Records are removed only
        /// by Clear, so a triple is never subscribed twice, even after its handler has fired.
        /// </summary>
        private readonly List<MediaBindRecord> _bindRecords = new();
        private readonly object _bindLock = new();

        /// <summary>해당 미디어에 이미 바인딩되었는지 확인.</summary>
        public bool IsAttached(int entityLocalId, MediaType mediaType, int mediaLocalId)
        {
            lock (_bindLock)
            {
                return _bindRecords.Any(r =>
                    r.EntityLocalId == entityLocalId &&
                    r.Type == mediaType &&
                    r.MediaLocalId == mediaLocalId);
            }
        }

        /// <summary>
        /// 로컬 미디어의 SyncCompleted를 구독. media.CloudId 기준.
        /// Push되어 CloudId 생기면 onCloudIdReady 호출.
        /// 이미 IsCloudObjectExist면 즉시 호출.
        /// </summary>
        public void AttachPushHandler(
            CloudSyncableObject media,
            int entityLocalId,
            MediaType mediaType,
            Action<string> onCloudIdReady)
        {
            if (media == null) return;

            // Already in the cloud: the callback runs immediately and nothing is recorded.
            if (media.IsCloudObjectExist)
            {
                onCloudIdReady(media.CloudId);
                return;
            }

            if (IsAttached(entityLocalId, mediaType, media.LocalId)) return;

            EventHandler handler = null;
            // Declared before it is assigned so the lambda can unsubscribe itself.
            handler = (sender, e) =>
            {
                // Events whose sender has no cloud object are ignored, and the handler stays
                // subscribed.
                if (sender is CloudSyncableObject content && content.IsCloudObjectExist)
                {
                    onCloudIdReady(content.CloudId);
                    content.SyncCompleted -= handler;
                }
            };

            lock (_bindLock)
            {
                _bindRecords.Add(new MediaBindRecord(entityLocalId, mediaType, media.LocalId));
            }

            media.SyncCompleted += handler;
        }

        /// <summary>
        /// Pull된 미디어의 PullCompleted를 구독.
        /// isDownloaded: "이 미디어가 다운로드됐는지" 판단하는 함수
        /// 조건 충족 시 onDownloadComplete 호출.
        /// 이미 조건 충족이면 즉시 호출.
        /// </summary>
        public void AttachPullHandler(
            CloudSyncableObject media,
            int entityLocalId,
            MediaType mediaType,
            Func<CloudSyncableObject, bool> isDownloaded,
            Action onDownloadComplete)
        {
            if (media == null) return;

            if (isDownloaded(media))
            {
                onDownloadComplete();
                return;
            }

            if (IsAttached(entityLocalId, mediaType, media.LocalId)) return;

            EventHandler handler = null;
            handler = (sender, e) =>
            {
                if (sender is CloudSyncableObject content && isDownloaded(content))
                {
                    // Unsubscribes before the callback, so the callback runs once even if it
                    // triggers another PullCompleted.
                    content.PullCompleted -= handler;
                    onDownloadComplete();
                }
            };

            lock (_bindLock)
            {
                _bindRecords.Add(new MediaBindRecord(entityLocalId, mediaType, media.LocalId));
            }

            media.PullCompleted += handler;
        }

        public void Clear()
        {
            lock (_bindLock)
            {
                _bindRecords.Clear();
            }
        }
    }

    /// <summary>
    /// 미디어 cloudId 기준 준비 상태 확인.
    /// </summary>
    public class MediaPullChecker
    {
        /// <summary>
        /// 모든 미디어의 준비 상태를 확인하고, 준비 안 된 게 있으면 false.
        /// 모두 준비됐으면 onAllReady 호출.
        /// </summary>
        public static bool CheckAndSwapIfReady(
            IReadOnlyList<MediaCheckItem> medias,
            Func<string, MediaType, bool> isMediaReady,
            Action onAllReady)
        {
            foreach (var media in medias)
            {
                // Entries with a null or empty CloudId count as ready. An empty list calls
                // onAllReady at once. The first unready entry returns false without calling back.
                if (!string.IsNullOrEmpty(media.CloudId) && !isMediaReady(media.CloudId, media.MediaType))
                    return false;
            }

            onAllReady();
            return true;
        }
    }

    public record MediaCheckItem(string CloudId, MediaType MediaType);
}
