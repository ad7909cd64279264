/*
 * Maps cloud ids that arrive from a pull onto local records. A media lookup returns a local id,
 * whether a local file path is set, and an aspect ratio. Sessions whose regular or GIF template is
 * known only by cloud id get its local id filled in. Resolution first tries an immediate import;
 * if that template is missing or not ready, a self-removing handler waits on template repository
 * updates. Pull completion and current-event changes both use this path, and the final write never
 * replaces a local id that is already set.
 */
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalriVio.Client.SessionManagementLibrary.Services;

public partial class SessionManagerService : IReferenceOwner, INotifyPropertyChanged, ISessionSyncHost, ISessionJobBoard, ITemplateSelectionSession, IPaymentSession
{
    public SessionMediaRef ResolveMedia(string cloudId, MediaType mediaType)
    {
        // NotFound is returned for an empty id, an unknown entity, and any media type other than
        // Image or Video.
        if (string.IsNullOrEmpty(cloudId)) return SessionMediaRef.NotFound;
        if (mediaType == MediaType.Image)
        {
            var entity = _imageService.Repository.GetByCloudId(cloudId)?.ResponseObject;
            if (entity == null) return SessionMediaRef.NotFound;
            // The image ratio is taken from AspectRatio only when both dimensions are positive;
            // otherwise it stays null.
            double? aspect = entity.Width > 0 && entity.Height > 0 ? entity.AspectRatio : null;
            return new SessionMediaRef(entity.LocalId, !string.IsNullOrEmpty(entity.LocalPath), aspect);
        }
        if (mediaType == MediaType.Video)
        {
            var entity = _videoService.Repository.GetByCloudId(cloudId)?.ResponseObject;
            if (entity == null) return SessionMediaRef.NotFound;
            double? aspect = null;
            // The cover image's dimensions take priority, as height over width; a 1080-wide,
            // 1920-tall cover gives about 1.78. The video's own dimensions are used next, and the
            // ratio stays null if neither has both dimensions positive.
            var coverImage = entity.CoverImageLocalId > 0
                ? _imageService.Repository.GetById(entity.CoverImageLocalId)
                : null;
            if (coverImage != null && coverImage.Width > 0 && coverImage.Height > 0)
                aspect = (double)coverImage.Height / coverImage.Width;
            else if (entity.Width > 0 && entity.Height > 0)
                aspect = (double)entity.Height / entity.Width;
            return new SessionMediaRef(entity.LocalId, !string.IsNullOrEmpty(entity.LocalPath), aspect);
        }
        return SessionMediaRef.NotFound;
    }

    public void OnPullCompleted(int entityLocalId)
    {
        // The regular and GIF slots resolve independently, so one can succeed while the other
        // keeps waiting.
        ResolveSessionTemplate(entityLocalId, gif: false);
        ResolveSessionTemplate(entityLocalId, gif: true);
    }

    private void ResolveSessionTemplate(int entityLocalId, bool gif)
    {
        var entity = Repository.GetById(entityLocalId);
        if (entity == null) return;

        var cloudId = gif ? entity.SelectedGifTemplateCloudId : entity.SelectedTemplateCloudId;
        var currentLocalId = gif ? entity.SelectedGifTemplateLocalId : entity.SelectedTemplateLocalId;
        // Slots with no cloud id, or with a local id already set, are skipped, so repeated pulls
        // do no extra work.
        if (string.IsNullOrWhiteSpace(cloudId) || currentLocalId.HasValue) return;

        var template = _templateService.EnsureTemplateImportedByCloudId(cloudId);
        if (template != null && !template.NotReadyToUse)
        {
            ApplyResolvedTemplate(entityLocalId, gif, template.LocalId);
            return;
        }

        // A key such as "42|1|abc" marks session 42's GIF slot for cloud id abc. A repeat call
        // finds the key already present and returns, so at most one waiting handler exists per
        // key.
        var key = $"{entityLocalId}|{(gif ? 1 : 0)}|{cloudId}";
        lock (_templateResolveLock)
        {
            if (!_templateResolveTracking.Add(key)) return;
        }

        // The variable is declared before the lambda is assigned, so the lambda can unsubscribe
        // itself.
        EventHandler<TemplateLocalEntity> handler = null;
        handler = (_, tplEntity) =>
        {
            // Updates for other templates, or for this template while it is still not ready, are
            // ignored and the handler stays subscribed.
            if (tplEntity == null || tplEntity.CloudId != cloudId || tplEntity.NotReadyToUse) return;

            // The handler unsubscribes and frees the key before applying the id, so a later call
            // for the same slot can register again.
            _templateService.TemplateRepository.EntityUpdated -= handler;
            lock (_templateResolveLock)
            {
                _templateResolveTracking.Remove(key);
            }
            ApplyResolvedTemplate(entityLocalId, gif, tplEntity.LocalId);
        };

        _templateService.TemplateRepository.EntityUpdated += handler;
    }

    private void ApplyResolvedTemplate(int entityLocalId, bool gif, int templateLocalId)
    {
        // The session is re-read because it may have changed while the handler waited. If the slot
        // was filled in the meantime, the existing value is kept.
        var current = Repository.GetById(entityLocalId);
        if (current == null) return;

        if (gif)
        {
            if (current.SelectedGifTemplateLocalId.HasValue) return;
            current.SelectedGifTemplateLocalId = templateLocalId;
        }
        else
        {
            if (current.SelectedTemplateLocalId.HasValue) return;
            current.SelectedTemplateLocalId = templateLocalId;
        }

        Repository.Update(current, true);
        RequestUpdateGalleryList(entityLocalId);
    }

    public record UpdateRequest(
        int ForceChangeId);

    public sealed record RejectedVideoDeleteResult(
        bool Success,
        int VideoLocalId,
        string? FileName,
        long FileBytesSize,
        string? Sha256,
        string? RejectionReason,
        List<int> ClearedCaptureLocalIds,
        List<int> ClearedSessionLocalIds,
        string? Error = null)
    {
        /// <summary>
        /// ClearedSettingKeys defaults to an empty list rather than null.
        /// </summary>
        public List<string> ClearedSettingKeys { get; init; } = new();
    }

    private void OnCurrentEventChanged(object? sender, EventLocalEntity? ev)
    {
        if (ev == null) return;
        // The id is copied out before the background task starts, so the task does not depend on
        // the event object.
        var eventLocalId = ev.LocalId;
        // This work is fire-and-forget. It does not block the event raiser, and any exception is
        // swallowed, so a failed resolution simply leaves the slots unresolved.
        _ = Task.Run(() =>
        {
            try
            {
                var sessions = Repository.GetListByEventLocalId(eventLocalId);
                if (sessions == null) return;
                foreach (var s in sessions)
                {
                    if (s == null) continue;
                    // These checks duplicate the early return in ResolveSessionTemplate. They
                    // avoid a repository re-read for sessions that need no work.
                    if (!s.SelectedTemplateLocalId.HasValue && !string.IsNullOrWhiteSpace(s.SelectedTemplateCloudId))
                        ResolveSessionTemplate(s.LocalId, gif: false);
                    if (!s.SelectedGifTemplateLocalId.HasValue && !string.IsNullOrWhiteSpace(s.SelectedGifTemplateCloudId))
                        ResolveSessionTemplate(s.LocalId, gif: true);
                }
            }
            catch (Exception)
            {
                // ignore - best-effort resolution
            }
        });
    }

    // Stuck-session resume configuration
    private static readonly TimeSpan ResumeWindow = TimeSpan.FromHours(24);
    private static readonly TimeSpan ResumeStartDelay = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan ResumeSettleTimeout = TimeSpan.FromMinutes(3);
}
