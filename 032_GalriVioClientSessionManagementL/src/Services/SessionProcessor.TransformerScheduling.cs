/*
 * Builds, chains and starts the session's media transformer jobs and watches for jobs that stay
 * queued too long. InitializeTransformerJobs clears the per-session caches, creates jobs per
 * template layer, and hooks each job either to its capture's events or to an upstream job.
 * TryRunTransformerJob is the single gate that binds input or starts a job, and it does so only
 * once. The shared state is _jobLayers (job to layer), _jobInputs (job to resolved input),
 * _transformerJobs (jobs per transformer key) and _startedJobs. _startedJobs and the
 * queued-tracking sets are read and written under _jobRunLock, because the stuck-watch timer
 * callback reads them from another thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Models;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionProcessor : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolves the template layer a job belongs to and caches it in _jobLayers. Session-video
        /// jobs search the selected template's layers, then the GIF template's, for the first layer
        /// type the transformer handles. Capture jobs only consider layers whose CaptureIndex
        /// points at the job's capture. Returns null when there is no transformer, no capture list,
        /// no selected template, or no matching layer.
        /// </summary>
        internal ISessionLayer LayerOfJob(IMediaTransformerJob job)
        {
            // A cached layer skips the repository lookup, but each call still wraps it in a new
            // SessionTemplateLayer.
            if (_jobLayers.TryGetValue(job, out var knownLayer))
            {
                return new SessionTemplateLayer(knownLayer);
            }

            var transformer = TransformerOf(job);
            if (transformer == null || captureResultEntities == null || !_session.SelectedTemplateLocalId.HasValue) return null;

            var template = _templateService.TemplateRepository.GetById(_session.SelectedTemplateLocalId.Value);
            if (template == null) return null;

            if (transformer.InputSource == SessionInputSource.SessionVideo)
            {
                var gifTemplate = _session.SelectedGifTemplateLocalId.HasValue
                    ? _templateService.TemplateRepository.GetById(_session.SelectedGifTemplateLocalId.Value)
                    : null;

                // The main template's layers come first in the concatenation, so a match there
                // wins over the GIF template.
                var videoLayer = template.Layers
                    .Concat(gifTemplate?.Layers ?? Enumerable.Empty<BlazorTemplateLayer>())
                    .FirstOrDefault(l => transformer.LayerTypes.Contains(l.LayerType));
                if (videoLayer == null) return null;

                _jobLayers[job] = videoLayer;
                return new SessionTemplateLayer(videoLayer);
            }

            // The bounds check keeps the captureResultEntities index valid. For example, with 3
            // captures, index 2 passes and index 3 is filtered out.
            var captureLayers = template.Layers
                .Where(l => l.CaptureIndex >= 0 && l.CaptureIndex < captureResultEntities.Count && captureResultEntities[l.CaptureIndex].LocalId == job.CaptureResultLocalId)
                .ToList();

            // The fallback finds an upstream job's layer: a layer handled by another transformer
            // whose upstream key is this transformer. Upstream jobs are created on the downstream
            // step's layer in InitializeStepJobs.
            var layer = captureLayers.FirstOrDefault(l => transformer.LayerTypes.Contains(l.LayerType))
                ?? captureLayers.FirstOrDefault(l => _transformers.Any(d => d.LayerTypes.Contains(l.LayerType) && d.UpstreamKeyFor(new SessionTemplateLayer(l)) == transformer.Key));
            if (layer == null) return null;

            _jobLayers[job] = layer;
            return new SessionTemplateLayer(layer);
        }

        /// <summary>
        /// Returns null when no template is selected or the selected template is not found;
        /// otherwise it reads the named setting from SessionTemplateSettings.
        /// </summary>
        internal string TemplateSetting(string name)
        {
            if (!_session.SelectedTemplateLocalId.HasValue) return null;

            var template = _templateService.TemplateRepository.GetById(_session.SelectedTemplateLocalId.Value);
            if (template != null)
            {
                return SessionTemplateSettings.Get(template, name);
            }

            return null;
        }

        /// <summary>
        /// Retries every given job that has a known transformer, then raises SessionChanged,
        /// optionally SessionEffectSelected, and finally checks whether session preparation is
        /// complete.
        /// </summary>
        internal void TransformerRequestsChanged(IEnumerable<IMediaTransformerJob> jobs, bool announceSelection)
        {
            // Iterating a materialized copy enumerates the caller's sequence only once, even if it
            // is lazy.
            foreach (var job in jobs.ToList())
            {
                var transformer = TransformerOf(job);
                if (transformer != null)
                {
                    TryRunTransformerJob(transformer, job);
                }
            }

            SessionChanged?.Invoke(this, _session);
            if (announceSelection)
            {
                SessionEffectSelected?.Invoke(this, _session);
            }

            CheckSessionPreparationCompleted();
        }

        /// <summary>
        /// Persists the session without change tracking before notifying, so listeners see the
        /// stored state.
        /// </summary>
        internal void TransformerSessionStateChanged()
        {
            _sessionRepository.Update(_session, skipChangeTracking: true);
            SessionChanged?.Invoke(this, _session);
        }

        /// <summary>
        /// Rebuilds _transformerJobs from the result ids stored on the session. A stored id whose
        /// job cannot be loaded is logged and dropped from the in-memory list.
        /// </summary>
        private void LoadTransformerJobs()
        {
            foreach (var transformer in _transformers)
            {
                var jobs = new List<IMediaTransformerJob>();

                foreach (var localId in SessionTransformerResultIds.LocalIds(_session, transformer.Key))
                {
                    var job = transformer.Load(localId);
                    if (job == null)
                    {
                        Trace.WriteLine($"[SESSIONSTEP] {transformer.Key}: kayitli is bulunamadi (resultLocalId={localId}), atlandi.");
                        continue;
                    }

                    jobs.Add(job);
                    // Finalized jobs need no completion or cloud sync handler. The transformer is
                    // copied to a local so the handlers keep their own step.
                    if (job.ProcessStatus != ProcessLocalResultStatus.Completed)
                    {
                        var owner = transformer;
                        job.ProcessCompleted += (sender, e) => TransformerJobCompleted(owner, job);
                        job.CloudSyncCompleted += (sender, e) => TransformerJobCloudSyncCompleted(owner, job);
                    }
                }

                // Assigning a fresh list replaces any jobs left from a previous load for this key.
                _transformerJobs[transformer.Key] = jobs;
            }
        }

        /// <summary>
        /// Resets all job state for a new run and recreates jobs for the given layers. Caches, the
        /// started set and the session-video input are cleared before any job is created, so no job
        /// from a previous run is reused or counted as started.
        /// </summary>
        private void InitializeTransformerJobs(List<BlazorTemplateLayer> layers)
        {
            _jobLayers.Clear();
            _jobInputs.Clear();

            // _startedJobs is shared with TryRunTransformerJob and the stuck-watch timer, so it is
            // only touched under _jobRunLock.
            lock (_jobRunLock)
            {
                _startedJobs.Clear();
            }

            _sessionVideoPrepStarted = false;
            _sessionVideoInput = null;

            foreach (var transformer in _transformers)
            {
                SessionTransformerResultIds.Reset(_session, transformer.Key);
                // Every key gets an empty list before any step is processed. CreateTransformerJob
                // and the upstream lookup index _transformerJobs[key] directly, and a step may add
                // jobs to another transformer's list.
                _transformerJobs[transformer.Key] = new List<IMediaTransformerJob>();
            }

            foreach (var transformer in TransformersInDependencyOrder())
            {
                InitializeStepJobs(transformer, layers);
            }

            // One persist after all steps records every result id added during creation.
            _sessionRepository.Update(_session, skipChangeTracking: true);
            // Restarts the stuck watch so it covers the newly created jobs.
            StartQueuedStuckWatch();
        }

        /// <summary>
        /// Creates one step's jobs for each layer type the transformer handles. When results are
        /// shared by linked layers, only the owners returned by TemplateLayerLinks.ResultOwners get
        /// jobs. A capture job with an upstream step is chained to that step's job; otherwise it is
        /// attached directly to its capture.
        /// </summary>
        private void InitializeStepJobs(ISessionMediaTransformer transformer, List<BlazorTemplateLayer> layers)
        {
            foreach (var layerType in transformer.LayerTypes)
            {
                var stepLayers = transformer.ResultSharedByLinkedLayers
                    ? TemplateLayerLinks.ResultOwners(layers, ta => ta.LayerType == layerType)
                    : layers.Where(ta => ta.LayerType == layerType).ToList();

                foreach (var layer in stepLayers)
                {
                    if (transformer.InputSource == SessionInputSource.SessionVideo)
                    {
                        // Session-video jobs get the session video capture's id, or -1 when there
                        // is none. They are not wired to capture events here, because
                        // TryRunTransformerJob reads their input from _sessionVideoInput.
                        CreateTransformerJob(transformer, layer, SessionVideoCapture(layer)?.LocalId ?? -1);
                        continue;
                    }

                    var relatedCapture = CaptureForLayer(layer, "is-ac");
                    // Layers with no related capture get no job.
                    if (relatedCapture == null) continue;

                    var job = CreateTransformerJob(transformer, layer, relatedCapture.LocalId);
                    // A null job means the layer was gated or the transformer declined the
                    // request, so no wiring is done.
                    if (job == null) continue;

                    var upstreamKey = transformer.UpstreamKeyFor(new SessionTemplateLayer(layer));
                    if (upstreamKey != null)
                    {
                        // An upstream key that no registered transformer matches is logged, and
                        // the job falls through to run on the capture directly.
                        var upstreamTransformer = TransformerByKey(upstreamKey);
                        if (upstreamTransformer == null)
                        {
                            Trace.WriteLine($"[SESSIONSTEP] {transformer.Key}: girdi adimi '{upstreamKey}' bu urunde kayitli degil, " +
                                $"is cekimle calisacak (resultLocalId={job.LocalId}).");
                        }
                        else
                        {
                            // Reusing the upstream job for the same capture means two downstream
                            // steps on one capture share one upstream job.
                            var upstreamJob = _transformerJobs[upstreamTransformer.Key].FirstOrDefault(x => x.CaptureResultLocalId == relatedCapture.LocalId);
                            if (upstreamJob == null)
                            {
                                upstreamJob = CreateTransformerJob(upstreamTransformer, layer, relatedCapture.LocalId, transformer.Key);
                                // Only a newly created upstream job is attached to the capture
                                // here; an existing one was wired when it was created.
                                if (upstreamJob != null) AttachCaptureToTransformerJob(upstreamTransformer, relatedCapture, upstreamJob);
                            }

                            if (upstreamJob != null)
                            {
                                ChainTransformerJob(upstreamTransformer, upstreamJob, transformer, job, relatedCapture);
                                // The downstream job is wired through the chain, so the direct
                                // capture attachment below is skipped.
                                continue;
                            }
                        }
                    }

                    // Reached when there is no upstream key, the upstream step is unknown, or the
                    // upstream job could not be created.
                    AttachCaptureToTransformerJob(transformer, relatedCapture, job);
                }
            }
        }

        /// <summary>
        /// Creates and registers a job, or returns null when the license plan disallows the layer
        /// type or the transformer returns no job. On success, the job is added to its
        /// transformer's list, its layer is cached, and its result id is recorded with the capture
        /// id and persisted. Completion is not subscribed here; it arrives through the callback
        /// passed to transformer.Run.
        /// </summary>
        private IMediaTransformerJob CreateTransformerJob(ISessionMediaTransformer transformer, BlazorTemplateLayer layer, int captureLocalId, string requestedByStep = null)
        {
            if (!MediaTransformersBaseLibrary.Services.LayerFeatureGate.IsLayerAllowed(layer.LayerType, _licenseRepository))
            {
                Trace.WriteLine($"[SESSIONSTEP] {transformer.Key}: '{layer.LayerType}' katmani planda kapali " +
                    $"({MediaTransformersBaseLibrary.Services.LayerFeatureGate.RequiredFeature(layer.LayerType)}) - is acilmadi");
                return null;
            }

            var job = transformer.CreateJob(new SessionJobRequest(
                new SessionTemplateLayer(layer),
                captureLocalId,
                _session.SessionStartFormat.ToString(),
                requestedByStep));
            if (job == null) return null;

            job.CloudSyncCompleted += (sender, e) => TransformerJobCloudSyncCompleted(transformer, job);
            _transformerJobs[transformer.Key].Add(job);
            _jobLayers[job] = layer;

            SessionTransformerResultIds.Add(_session, transformer.Key, job.LocalId, captureLocalId);
            _sessionRepository.Update(_session, skipChangeTracking: true);
            // The comparison relies on the status enum's ordering: any status at or after
            // RequestSet counts as an auto-selected request.
            if (transformer.AnnouncesAutoSelection && job.ProcessStatus >= ProcessLocalResultStatus.RequestSet)
            {
                SessionEffectSelected?.Invoke(this, _session);
            }

            return job;
        }

        /// <summary>
        /// Makes the downstream job wait for its upstream job. If the upstream job has already
        /// completed it proceeds at once; otherwise it proceeds on the upstream job's first
        /// ProcessCompleted. Proceeding sets UpstreamJob and then attaches the capture, so the
        /// downstream job still waits for its own capture input.
        /// </summary>
        private void ChainTransformerJob(ISessionMediaTransformer upstream, IMediaTransformerJob upstreamJob, ISessionMediaTransformer transformer, IMediaTransformerJob job, CaptureResultEntity relatedCapture)
        {
            void Run()
            {
                // Completion is re-checked because the handler runs on any ProcessCompleted raise.
                if (upstreamJob.ProcessStatus != ProcessLocalResultStatus.Completed) return;
                job.UpstreamJob = upstreamJob;
                AttachCaptureToTransformerJob(transformer, relatedCapture, job);
            }

            if (upstreamJob.ProcessStatus == ProcessLocalResultStatus.Completed)
            {
                Run();
                return;
            }

            EventHandler handler = null;
            // The handler unsubscribes itself before running, so Run happens at most once per
            // chain.
            handler = (_, _) =>
            {
                upstreamJob.ProcessCompleted -= handler;
                Run();
            };
            upstreamJob.ProcessCompleted += handler;
        }

        /// <summary>
        /// Writes the job's cloud id into the session's result list. If no matching entry exists,
        /// it logs and skips persisting.
        /// </summary>
        private void TransformerJobCloudSyncCompleted(ISessionMediaTransformer transformer, IMediaTransformerJob job)
        {
            if (!SessionTransformerResultIds.SetCloudId(_session, transformer.Key, job.LocalId, job.CloudId))
            {
                Trace.WriteLine($"[SESSIONSTEP] {transformer.Key}: CloudId yazilamadi, oturum listesinde kayit yok (resultLocalId={job.LocalId}).");
                return;
            }

            _sessionRepository.Update(_session, skipChangeTracking: true);
        }

        /// <summary>
        /// Calls TryRunTransformerJob when the capture is ready, retrying on capture events until
        /// then. A capture already at LocalCaptureCompleted is tried immediately. Otherwise the
        /// local-capture and upload-progress handlers try as soon as local capture is done; a
        /// transformer that RequiresFinishedMedia waits for ImageSyncCompleted instead.
        /// ImageSyncCompleted always tries. Early tries are harmless because TryRunTransformerJob
        /// returns until the capture's media has a cloud id.
        /// </summary>
        private void AttachCaptureToTransformerJob(ISessionMediaTransformer transformer, CaptureResultEntity relatedCapture, IMediaTransformerJob job)
        {
            var tag = transformer.Key.ToUpperInvariant();

            void TryRun()
            {
                TryRunTransformerJob(transformer, job);
            }

            if (relatedCapture.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted)
            {
                TryRun();
                return;
            }

            void TryRunCapturedFallback()
            {
                if (transformer.RequiresFinishedMedia ? relatedCapture.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.ImageSyncCompleted
                                                      : relatedCapture.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted)
                {
                    TryRun();
                }
            }

            // Both handlers are declared as null first so each lambda can unsubscribe itself and
            // the other.
            EventHandler uploadProgressHandler = null;
            EventHandler localCapturedHandler = null;
            // Upload progress can fire many times; it acts only once local capture is reached. It
            // then removes both local handlers and leaves the ImageSyncCompleted handler in place.
            uploadProgressHandler = (_, _) =>
            {
                if (relatedCapture.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted)
                {
                    relatedCapture.LocalCaptureCompleted -= localCapturedHandler;
                    relatedCapture.MediaUploadProgressChanged -= uploadProgressHandler;
                    TryRunCapturedFallback();
                }
            };

            localCapturedHandler = (_, _) =>
            {
                relatedCapture.LocalCaptureCompleted -= localCapturedHandler;
                relatedCapture.MediaUploadProgressChanged -= uploadProgressHandler;
                TryRunCapturedFallback();
            };

            // The sync handler removes all three subscriptions and tries without a status check,
            // since sync completion implies uploaded media.
            EventHandler handler = null;
            handler = (_, _) =>
            {
                relatedCapture.ImageSyncCompleted -= handler;
                relatedCapture.MediaUploadProgressChanged -= uploadProgressHandler;
                relatedCapture.LocalCaptureCompleted -= localCapturedHandler;

                TryRun();
            };

            if (relatedCapture.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted)
            {
                TryRunCapturedFallback();
            }
            else
            {
                relatedCapture.LocalCaptureCompleted += localCapturedHandler;
            }

            // Upload progress is subscribed in both branches, so it covers the case where the
            // local-capture event was already missed.
            relatedCapture.MediaUploadProgressChanged += uploadProgressHandler;
            relatedCapture.ImageSyncCompleted += handler;
        }

        /// <summary>
        /// Resolves the job's input once and caches it in _jobInputs. A session-video job needs
        /// _sessionVideoInput to be set; a capture job needs the capture's result media cloud id.
        /// Under the lock, the job's status decides the action: Initialized only binds input; any
        /// status other than RequestSet does nothing; RequestSet binds without starting while a
        /// required prompt is pending, otherwise it marks the job started. If two calls race on one
        /// job, only the first adds it to _startedJobs and reaches Run.
        /// </summary>
        private void TryRunTransformerJob(ISessionMediaTransformer transformer, IMediaTransformerJob job)
        {
            var tag = transformer.Key.ToUpperInvariant();

            if (!_jobInputs.TryGetValue(job, out var input))
            {
                if (transformer.InputSource == SessionInputSource.SessionVideo)
                {
                    if (_sessionVideoInput == null) return;
                    input = _sessionVideoInput;
                    _jobInputs[job] = input;
                }
                else
                {
                    var capture = captureResultEntities?.FirstOrDefault(c => c.LocalId == job.CaptureResultLocalId);

                    // The capture becomes the job's input once its media is uploaded: the request
                    // names it by its cloud id.
                    if (string.IsNullOrEmpty(capture?.ResultMediaCloudId)) return;

                    input = new SessionJobInput(capture.ResultMediaLocalId, capture.ResultMediaCloudId, false);
                    _jobInputs[job] = input;
                }
            }

            lock (_jobRunLock)
            {
                if (_startedJobs.Contains(job)) return;

                if (job.ProcessStatus == ProcessLocalResultStatus.Initialized)
                {
                    transformer.BindInput(job, input);
                    return;
                }

                if (job.ProcessStatus != ProcessLocalResultStatus.RequestSet)
                {
                    return;
                }

                if (transformer.GetPromptNeeds(job) != null && IsInteractivePromptPending())
                {
                    transformer.BindInput(job, input);
                    return;
                }

                _startedJobs.Add(job);
            }

            // Run is called outside the lock so transformer work never holds _jobRunLock, which
            // the timer callback also takes. A missing session passes an empty cloud id.
            transformer.Run(job, input, _session?.CloudId ?? string.Empty, completed => TransformerJobCompleted(transformer, completed));
        }

        /// <summary>
        /// Replaces any previous timer, clears the queued tracking, and checks every 20 seconds,
        /// starting 20 seconds after the call.
        /// </summary>
        private void StartQueuedStuckWatch()
        {
            _stuckQueuedTimer?.Dispose();

            lock (_jobRunLock)
            {
                _queuedSinceUtc.Clear();
                _queuedStuckReported.Clear();
            }

            _stuckQueuedWatchStartUtc = DateTime.UtcNow;
            _stuckQueuedTimer = new Timer(_ => CheckStuckQueuedJobs(), null, TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Runs on the timer thread and reports jobs that sit in RequestSet without being blocked
        /// by payment or a prompt. The first tick records when such a job started waiting. A later
        /// tick reports it once that wait reaches QueuedStuckThreshold, and
        /// _queuedStuckReported.Add lets each job be reported only once. Any exception is logged,
        /// so a failed check does not stop the session.
        /// </summary>
        private void CheckStuckQueuedJobs()
        {
            try
            {
                var session = _session;
                var anyUnfinished = false;
                var now = DateTime.UtcNow;
                var stuck = new List<string>();

                // Payment blocks when it is active, the price is unpaid, the feature is charged,
                // and payment is not taken at the sharing screen.
                var paymentStepBlocking = session?.PaymentOptions?.PaymentActive == true &&
                    session.PaymentResults?.SessionPricePaid != true &&
                    session.PaymentOptions.FeaturePricingOption != FeaturePricingOption.NoCharge &&
                    session.PaymentOptions.PaymentTimingOption != PageTimingOption.AtSharingScreen;

                var promptPending = IsInteractivePromptPending();

                lock (_jobRunLock)
                {
                    foreach (var transformer in _transformers)
                    {
                        // Each job list is copied and a missing key yields an empty list, so the
                        // loop is not affected by list changes or absent steps.
                        var jobs = _transformerJobs.GetValueOrDefault(transformer.Key)?.ToList() ?? new List<IMediaTransformerJob>();

                        foreach (var job in jobs)
                        {
                            if (job.ProcessStatus != ProcessLocalResultStatus.Completed) anyUnfinished = true;

                            var started = _startedJobs.Contains(job);

                            // A started job in RequestSet always counts as waiting. A job not yet
                            // started counts only with input and with neither payment nor a prompt
                            // blocking it.
                            var waitingToRun = job.ProcessStatus == ProcessLocalResultStatus.RequestSet && (started || job.HasInput) && (started || (!paymentStepBlocking && !promptPending));

                            if (!waitingToRun)
                            {
                                // Leaving the waiting state resets the job's timer, so a later
                                // wait is measured from scratch.
                                _queuedSinceUtc.Remove(job);
                                continue;
                            }

                            if (!_queuedSinceUtc.TryGetValue(job, out var since))
                            {
                                _queuedSinceUtc[job] = now;
                            }
                            else if (now - since >= QueuedStuckThreshold && _queuedStuckReported.Add(job))
                            {
                                stuck.Add($"{transformer.Key} localId={job.LocalId} started={started} hasInput={job.HasInput} queuedFor={(int)(now - since).TotalSeconds}s");
                            }
                        }
                    }
                }

                if (stuck.Count > 0)
                {
                    var detail = $"[QUEUED-STUCK] {stuck.Count} is 60 sn'den uzun suredir RequestSet (Sirada): odeme/prompt/secim beklemiyor. " +
                        $"sessionLocalId={session?.LocalId} templateLocalId={session?.SelectedTemplateLocalId}. {string.Join(" | ", stuck)}";
                    
                    Trace.WriteLine(detail);
                    // The report goes to the crash handler as an exception object; nothing is
                    // thrown.
                    _crashHandler?.HandleGlobalException(new InvalidOperationException(detail), "QueuedStuckDetector");
                }

                // The watch stops once every job has completed or the total watch time exceeds
                // QueuedStuckWatchMax.
                if (!anyUnfinished || now - _stuckQueuedWatchStartUtc > QueuedStuckWatchMax)
                {
                    _stuckQueuedTimer?.Dispose();
                    _stuckQueuedTimer = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[QUEUED-STUCK] kontrol hatasi (akis etkilenmez): {ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// True only when the session exists, its prompt parameters are explicitly unset, and some
        /// prompt input is needed. A null session gives false, because null == false is false.
        /// </summary>
        private bool IsInteractivePromptPending()
        {
            return _session?.IsInteractivePromptParametersSet == false && GetInteractivePromptNeeds().NeedsAny;
        }
    }
}
