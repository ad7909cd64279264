/*
 * Turns each successful photo session whose result has been rendered into a sketch video, and
 * drives the shared SketchRevealStage while that happens. Start hooks two events: result render
 * completion, which runs the full pipeline, and the capture flow's "sharing" route, which opens
 * the stage early with the capture photo. The pipeline picks the last printable image, waits for
 * it to reach the cloud if needed, and asks SketchVideoService for the video. Stroke art is
 * forwarded to the stage as soon as it arrives. A lock-guarded set of session ids makes sure each
 * session is generated only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SketchVideoLibrary.Helpers;
using GalriVio.Client.SketchVideoLibrary.Models;
using GalriVio.Client.SketchVideoLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Sonucu renderlenen fotograf oturumlari icin eskiz videosu uretir ve paylasim ekranindaki eskiz sahnesini
    /// (<see cref="SketchRevealStage"/>) yonetir.
    /// </summary>
    public sealed class SketchVideoSessionCoordinator
    {
        /// <summary>
        /// Overall cap on waiting for the input image upload, counted from the first poll.
        /// </summary>
        private static readonly TimeSpan UploadWait = TimeSpan.FromSeconds(180);
        /// <summary>
        /// How long the connection must stay down without a break before the upload wait gives up
        /// early.
        /// </summary>
        private static readonly TimeSpan OfflineGiveUp = TimeSpan.FromSeconds(20);

        private readonly IServiceProvider _services;
        private readonly ILogger<SketchVideoSessionCoordinator>? _log;
        private readonly object _gate = new();
        /// <summary>
        /// Session LocalIds already claimed for generation. Only HandleResultAsync adds to it and
        /// nothing removes entries, so a session is processed at most once for the coordinator's
        /// lifetime.
        /// </summary>
        private readonly HashSet<int> _handledSessions = [];
        private bool _started;

        public SketchVideoSessionCoordinator(IServiceProvider services, ILogger<SketchVideoSessionCoordinator>? log = null)
        {
            _services = services;
            _log = log;
        }

        /// <summary>
        /// Resolved from the provider on every access and throws if the stage is not registered. It
        /// is not cached in a field.
        /// </summary>
        private SketchRevealStage Stage => _services.GetRequiredService<SketchRevealStage>();

        /// <summary>
        /// Koordinatoru baglar. Idempotent — birden fazla cagrilsa tek baglanti.
        /// </summary>
        public void Start()
        {
            // The flag is set before any wiring is attempted. If SessionManagerService is missing,
            // later Start calls return early and do not retry.
            lock (_gate)
            {
                if (_started)
                    return;

                _started = true;
            }

            var sessions = _services.GetService<SessionManagerService>();
            if (sessions is null)
            {
                _log?.LogError("[SketchVideo] SessionManagerService cozulemedi — eskiz videosu BAGLANMADI.");
                return;
            }

            // The task is discarded on purpose. HandleResultAsync catches its own exceptions, so
            // none escapes through the event.
            sessions.ResultRenderCompleted += (_, session) => _ = HandleResultAsync(session);

            // Paylasim rotasi acildiginda karartma acilir; ICaptureFlowNavigator cozulemezse sessizce atlanir.
            var captureFlow = _services.GetService<ICaptureFlowNavigator>();
            // The null-conditional subscription skips the route hook entirely when no capture flow
            // navigator is registered.
            captureFlow?.RouteChanged += (_, route) =>
            {
                if (route != "sharing")
                    return;

                OnSharingOpened(sessions);
            };

            _log?.LogInformation("[SketchVideo] Baglandi: ResultRenderCompleted + paylasim rotasi karartmasi (akis={Flow}).", captureFlow is not null);
        }
        /// <summary>
        /// Paylasim rotasi acildiginda: bu oturum henuz islenmediyse sahne son cekimin fotografiyla acilir.
        /// </summary>
        private void OnSharingOpened(SessionManagerService sessions)
        {
            try
            {
                var session = sessions.CurrentResult;
                // The start format is compared by its enum name, so only the value named "Photo"
                // passes.
                if (session is null || !string.Equals(session.SessionStartFormat.ToString(), "Photo", StringComparison.Ordinal))
                    return;

                lock (_gate)
                {
                    // This only checks and does not claim. If HandleResultAsync has already
                    // claimed the session, the stage is not opened again; otherwise it may open
                    // before the claim.
                    if (_handledSessions.Contains(session.LocalId))
                        return;
                }

                SketchRevealStage stage = Stage;
                // With no capture ids the id falls back to 0, which GetCapturePhotoPath treats as
                // absent, so Open gets a null path.
                stage.Open(session.LocalId, GetCapturePhotoPath(session.CaptureResultLocalIds?.FirstOrDefault() ?? 0));
            }
            catch (Exception ex)
            {
                _log?.LogWarning(ex, "[SketchStage] Paylasim acilisinda karartma acilamadi.");
            }
        }

        /// <summary>
        /// The checks run from cheapest to costliest: null session, share setting off, failed
        /// result, non-photo format, no usable image. Only then is the session claimed, so sessions
        /// rejected earlier are never recorded.
        /// </summary>
        private async Task HandleResultAsync(SessionResultEntity? session)
        {
            SketchRevealStage? stage = null;
            try
            {
                if (session is null)
                    return;

                stage = Stage;
                if (!stage.IsShareVideoEnabled)
                    return;

                // Yalniz basarili oturumlar.
                if (session.ResultCode != SessionResultCode.Success)
                    return;

                if (!string.Equals(session.SessionStartFormat.ToString(), "Photo", StringComparison.Ordinal))
                    return;

                // Yazdirilan son gorsel sonuc girdi olur.
                SessionResultMediaInfo? input = session.ResultMedias?.LastOrDefault(m =>
                    m.MediaType == GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Image && !m.ExcludeFromPrint);
                if (input is null)
                {
                    _log?.LogInformation("[SketchVideo] Oturumda gorsel sonuc yok — atlandi (session={Sn}).", session.LocalId);
                    stage.End(session.LocalId, "gorsel sonuc yok");
                    return;
                }

                // Oturum basina tek calisma.
                lock (_gate)
                {
                    // HashSet.Add returns false for a duplicate, which makes the check and the
                    // claim one atomic step under the lock.
                    if (!_handledSessions.Add(session.LocalId))
                        return;
                }

                // The stage starts with the local image path before any upload wait, so the user
                // sees something while the cloud id is pending.
                stage.Begin(session.LocalId, GetLocalImagePath(input.LocalId));

                string? imageCloudId = input.CloudId;
                if (string.IsNullOrWhiteSpace(imageCloudId))
                {
                    // Girdi gorseli henuz buluta yuklenmediyse yuklenmesi beklenir.
                    (imageCloudId, bool failed, bool offline) = await WaitForImageCloudIdAsync(input.LocalId).ConfigureAwait(false);
                    if (string.IsNullOrWhiteSpace(imageCloudId))
                    {
                        _log?.LogWarning("[SketchVideo] Girdi gorseli buluta yuklenmedi (localId={Id}, kalici={Failed}, internetYok={Offline}) — eskiz uretilmedi.", input.LocalId, failed, offline);
                        stage.End(session.LocalId, "girdi yuklenemedi");
                        return;
                    }
                }

                // The cloud id is non-null here: either it was present on the media, or the wait
                // returned a non-blank value.
                SketchVideoResult result = await _services.GetRequiredService<SketchVideoService>().CreateForSessionAsync(new SketchVideoRequest
                {
                    SessionResultLocalId = session.LocalId,
                    InputImageCloudId = imageCloudId!,
                    PhotoImageLocalId = input.LocalId,
                    LineArt = new LineArtAiOptions
                    {
                        EffectCloudId = "6a99fec65e28762bcc5eb1ea",
                        AspectWidth = 2,
                        AspectHeight = 3,
                    },
                    LineArtReady = lineArt =>
                    {
                        // Extraction failures are only logged, so a bad line-art payload does not
                        // abort video creation; the stage simply gets no strokes.
                        try
                        {
                            stage.ShowStrokes(session.LocalId, SketchStrokeExtractor.Extract(lineArt));
                        }
                        catch (Exception ex)
                        {
                            _log?.LogWarning(ex, "[SketchStage] Cizgiler cikarilamadi (session={Sn}).", session.LocalId);
                        }
                    },
                }).ConfigureAwait(false);

                _log?.LogInformation(
                    "[SketchVideo] Sonuc: session={Sn} basari={Ok} red={Rejected} oturumDegisti={Changed} kare={Frames} uretim={Ms} ms medya={Id} sebep={Reason}",
                    session.LocalId, result.Success, result.ContentRejected, result.SessionChanged, result.FrameCount, result.RenderMilliseconds,
                    result.VideoLocalId, result.FailureReason ?? "-");

                // On success the stage switches to playback of the stored video. On every other
                // path End receives a reason string that falls back to a generic one.
                if (result.Success)
                {
                    stage.PlayMedia(result.VideoLocalId, session.LocalId);
                    return;
                }

                stage.End(session.LocalId, result.FailureReason ?? "video uretilemedi");
            }
            catch (Exception ex)
            {
                _log?.LogWarning(ex, "[SketchVideo] Eskiz videosu uretilemedi (session={Sn}).", session?.LocalId);
                if (session != null)
                    Stage.End(session.LocalId, "istisna");
            }
        }

        /// <summary>
        /// Cekim kaydinin sonuc medyasi uzerinden yerel fotograf yolunu cozer.
        /// </summary>
        private string? GetCapturePhotoPath(int captureResultLocalId)
        {
            // Ids of zero or below mean "no record" and short-circuit to null without touching the
            // repository.
            if (captureResultLocalId <= 0)
                return null;

            CaptureResultRepository? captures = _services.GetService<CaptureResultRepository>();
            CaptureResultEntity? capture = captures?.GetById(captureResultLocalId);
            return capture is null ? null : GetLocalImagePath(capture.ResultMediaLocalId);
        }

        /// <summary>
        /// Yerel gorsel kaydinin dosya yolu.
        /// </summary>
        private string? GetLocalImagePath(int imageLocalId)
        {
            if (imageLocalId <= 0)
                return null;

            ImageProcessorLocalService? service = _services.GetService<ImageProcessorLocalService>();
            ImageLocalEntity? image = service?.Repository.GetById(imageLocalId);
            return image?.LocalPath;
        }

        /// <summary>
        /// Only SyncFailed counts as permanent; every other status without a cloud id is still
        /// treated as pending.
        /// </summary>
        internal static bool IsPermanentFailure(ImageLocalEntity e) => e.CurrentSyncStatus == SyncStatus.SyncFailed;

        /// <summary>
        /// Yerel gorselin buluta yuklenmesini bekler (SyncCompleted / EntityUpdated olaylari); sonuc
        /// (cloudId, kalici-basarisiz, internet-yok). Ust sinir <see cref="UploadWait"/>; internet
        /// <see cref="OfflineGiveUp"/> boyunca yoksa vazgecilir.
        /// </summary>
        private async Task<(string? CloudId, bool Failed, bool Offline)> WaitForImageCloudIdAsync(int imageLocalId)
        {
            ImageProcessorLocalService? service = _services.GetService<ImageProcessorLocalService>();
            if (service is null)
                return (null, false, false);

            var repo = service.Repository;
            ImageLocalEntity? entity = repo.GetById(imageLocalId);
            if (entity is null)
                return (null, false, false);

            // Fast paths: an already-uploaded image returns at once, and a permanently failed one
            // returns Failed without subscribing.
            if (!string.IsNullOrWhiteSpace(entity.CloudId))
                return (entity.CloudId, false, false);

            if (IsPermanentFailure(entity))
                return (null, true, false);

            // RunContinuationsAsynchronously keeps the awaiting loop from continuing on the thread
            // that raises the sync event. TrySetResult lets repeated or racing events be ignored
            // once the first result lands.
            var tcs = new TaskCompletionSource<(string? CloudId, bool Failed)>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler handler = (sender, _) =>
            {
                // Uses the event sender when it is an image entity, and otherwise re-checks the
                // captured instance.
                ImageLocalEntity current = (sender as ImageLocalEntity) ?? entity;
                if (!string.IsNullOrWhiteSpace(current.CloudId))
                    tcs.TrySetResult((current.CloudId, false));
            };
            EventHandler<ImageLocalEntity> repoHandler = (_, changed) =>
            {
                if (changed is null || changed.LocalId != imageLocalId)
                    return;

                if (!string.IsNullOrWhiteSpace(changed.CloudId))
                    tcs.TrySetResult((changed.CloudId, false));
                else if (IsPermanentFailure(changed))
                    tcs.TrySetResult((null, true));
            };

            entity.SyncCompleted += handler;
            repo.EntityUpdated += repoHandler;

            // Re-reading after subscribing catches an upload or failure that landed between the
            // first read and the subscriptions, which no event would report.
            ImageLocalEntity current2 = repo.GetById(imageLocalId) ?? entity;
            if (!string.IsNullOrWhiteSpace(current2.CloudId))
                tcs.TrySetResult((current2.CloudId, false));
            else if (IsPermanentFailure(current2))
                tcs.TrySetResult((null, true));

            IInternetConnectivityService? connectivity = _services.GetService<IInternetConnectivityService>();
            // The loop wakes every 5 s to check connectivity, and the last sleep is shortened to
            // what is left of the cap. For example, at 178 s elapsed it sleeps only 2 s before
            // timing out.
            var poll = TimeSpan.FromSeconds(5);
            DateTime started = DateTime.UtcNow;
            DateTime? offlineSince = null;
            try
            {
                while (true)
                {
                    TimeSpan remaining = UploadWait - (DateTime.UtcNow - started);
                    // Running out of time reports neither Failed nor Offline, only a null id.
                    if (remaining <= TimeSpan.Zero)
                        return (null, false, false);

                    Task completed = await Task.WhenAny(tcs.Task, Task.Delay(remaining < poll ? remaining : poll)).ConfigureAwait(false);
                    if (completed == tcs.Task)
                    {
                        (string? cloudId, bool failed) = await tcs.Task.ConfigureAwait(false);
                        return (cloudId, failed, false);
                    }

                    // A missing connectivity service counts as connected. Any connected poll
                    // resets the offline timer, so only an unbroken outage triggers the give-up.
                    if (connectivity is null || connectivity.IsConnected)
                        offlineSince = null;
                    else
                    {
                        // The timer starts at the first offline poll. With 5 s polling, the break
                        // comes on about the fourth or fifth consecutive offline poll after that.
                        offlineSince ??= DateTime.UtcNow;
                        if (DateTime.UtcNow - offlineSince.Value >= OfflineGiveUp)
                            break;
                    }
                }

                // Reached only through the offline break, so this is the one result with Offline
                // set.
                return (null, false, true);
            }
            finally
            {
                // Unsubscribing on every exit path stops the handlers from outliving the wait and
                // completing an abandoned task source.
                entity.SyncCompleted -= handler;
                repo.EntityUpdated -= repoHandler;
            }
        }
    }
}
