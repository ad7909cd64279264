/*
 * Decides on each call which render stage a capture session may begin and starts that stage on a
 * background task. It bases the choice on capture approval, transformer job states, cloud upload
 * and lead form readiness. Progress is kept in _session.RenderStarted and saved through
 * _sessionRepository before each background render, so later calls and restarts skip stages
 * already begun. The final render waits briefly for originals tasks, then marks the session as a
 * success or a render error and raises ResultRenderCompleted. Restart resume and a one-shot
 * watchdog both abandon transformer jobs that never started and then run the same check again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.PrintLibrary.Enums;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Models;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SessionManagementLibrary.Services;
public partial class SessionProcessor : INotifyPropertyChanged
{
	public void CheckSessionPreparationCompleted()
	{
		if (captureResultEntities == null)
			return;

		// An activation session with one requested capture is ready once any single capture is
		// completed and approved. Gif and every other format need every capture completed and
		// approved, so an empty capture list counts as ready for them but not for the activation
		// case.
		bool isPrintOnlyCollageFamilySession = (_session.SessionStartFormat == SessionStartModeFormat.ActivationCam
			|| _session.SessionStartFormat == SessionStartModeFormat.ActivationProCam)
			&& _session.RequestedCaptureCount == 1;

		bool capturesReady = _session.SessionStartFormat == SessionStartModeFormat.Gif
			? !captureResultEntities.Any(x => x.ProcessStatus < GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted || !x.CaptureApproved)
			: isPrintOnlyCollageFamilySession
				? captureResultEntities.Any(x => x.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted && x.CaptureApproved)
				: !captureResultEntities.Any(x => x.ProcessStatus < GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted || !x.CaptureApproved);

		if (capturesReady)
		{
			// Runs on every call where captures are ready; the watchdog arms itself only once
			// through its Interlocked flag.
			EnsureSessionVideoInputPrepared();
			ArmNeverStartedJobWatchdog();
		}

		// False while any transformer marked PreviewWaitsForSelection still has a job in
		// Initialized state.
		bool previewWaitCompleted = !_transformers.Any(tr =>
			tr.PreviewWaitsForSelection &&
			_transformerJobs.GetValueOrDefault(tr.Key) is { } jobs &&
			jobs.Any(x => x.ProcessStatus == ProcessLocalResultStatus.Initialized));

		// A transformer with no entry in _transformerJobs counts as complete; otherwise each of
		// its jobs must be Completed.
		bool StepCompleted(ISessionMediaTransformer tr) =>
			!(_transformerJobs.GetValueOrDefault(tr.Key) is { } jobs &&
			jobs.Any(x => x.ProcessStatus != ProcessLocalResultStatus.Completed));

		bool allTransformersCompleted = _transformers.All(StepCompleted);

		bool allIntermediateTransformersCompleted = _transformers
			.Where(tr => tr.IntermediateRenderWaitsForResult)
			.All(StepCompleted);

		// Packs one bit per transformer, with the first transformer in the highest bit. For three
		// transformers where the first and third are complete the value is binary 101 = 5. It is
		// compared with OldProcessCompletedStatus to detect progress between calls.
		int stepStatus = 0;
		foreach (var tr in _transformers)
		{
			stepStatus = (stepStatus << 1) | (StepCompleted(tr) ? 1 : 0);
		}

		// The template is looked up only when a local template id is selected; with no template,
		// the cloud and lead form flags keep their computed values.
		TemplateLocalEntity template = _session.SelectedTemplateLocalId is { } templateLocalId
			? _templateService.TemplateRepository.GetById(templateLocalId)
			: null;

		bool allTransferredToCloud = _session.IsCloudObjectExist;

		// A template without any QR layer does not need the cloud object, so upload no longer
		// gates the final render.
		if (template is not null &&
		    template.Layers.Where(x => x.LayerType == "QR").Count() is 0)
		{
			allTransferredToCloud = true;
		}

		bool leadFormReady = IsLeadFormReadyForRender();

		// Likewise, a template without any LeadAnswer layer does not wait for the lead form.
		if (template is not null &&
			template.Layers.Where(x => x.LayerType == "LeadAnswer").Count() is 0)
		{
			leadFormReady = true;
		}

		// For each completed transformer, the first job that Evaluate reports as HardFailure is
		// passed on for notification.
		foreach (var tr in _transformers)
		{
			if (!StepCompleted(tr))
				continue;
			var hoJobs = _transformerJobs.GetValueOrDefault(tr.Key);
			var hoOutcome = hoJobs is null ? null
				: hoJobs.Select(tr.Evaluate).FirstOrDefault(o => o.Kind == SessionJobOutcomeKind.HardFailure);
			if (hoOutcome is not null)
				NotifyTransformerHardFailure(tr, hoOutcome);
		}

		// True only when no transformer can still start loading-preview jobs.
		bool renderFirstPreview = !_transformers.Any(CanStartLoadingPreviewJobs);

		bool canRenderIntermediate = capturesReady && previewWaitCompleted;
		bool canRenderOriginal = capturesReady && allTransformersCompleted && allTransferredToCloud && leadFormReady && renderFirstPreview;

		if (capturesReady)
		{
			// The video print render is requested whenever captures are ready, whichever render
			// branch follows.
			StartVideoPrintRenderIfNeeded();
		}

		if (canRenderOriginal)
		{
			RenderTime("session: tum isler hazir -> final render basliyor");
			lock (_renderLock)
			{
				// The lock plus the stage check let only one caller start the final render. The
				// stage is persisted before the task runs, so a restart can see it. It follows the
				// originals and the preview, which an AI session renders while its jobs run.
				if (_session.RenderStarted < RenderStage.FinalRender)
				{
					_session.RenderStarted = RenderStage.FinalRender;
					// Credits are summed over all transformer jobs and saved together with the new
					// stage before the task starts.
					_session.ConsumedCredits = AllTransformerJobs().Sum(x => x.CreditsConsumed);
					_sessionRepository.Update(_session, false);

					Task.Run(() =>
					{
						try
						{
							RenderFinal();
						}
						catch (Exception ex)
						{
							// A failure escaping RenderFinal still closes the session as
							// RenderError, saves it and raises ResultRenderCompleted so listeners
							// are told.
							MarkAsCompleted(_session, SessionResultCode.RenderError, "Rendering failed: " + ex.Message);
							_sessionRepository.Update(_session, false);
							ResultRenderCompleted?.Invoke(this, _session);
						}
					});
				}
			}
		}
		else
		{
			// Intermediate transformers are done but the final render is not yet allowed:
			// originals start at the stage just below OriginalCaptureGeneration, which is the same
			// value ResumeAfterRestart resets to.
			if (capturesReady && allIntermediateTransformersCompleted && allTransferredToCloud)
			{
				if (MicroSiteUploadOriginals)
				{
					if (_session.RenderStarted < RenderStage.OriginalCaptureGeneration - 1)
					{
						_session.RenderStarted = RenderStage.OriginalCaptureGeneration - 1;
						_sessionRepository.Update(_session, false);
						var _t = Task.Run(() => { try { RenderTemplate(false, false); } catch {} });
						// The task is recorded under the lock so RenderFinal can wait for
						// unfinished originals.
						lock (_originalsRenderLock)
						{
							_originalsRenderTasks.Add(_t);
						}
					}
				}

				// When RenderFirstPreview starts nothing because the preview stage was already
				// reached, the loading preview is rendered again if the step bitmask changed. It
				// is also rendered once as a fallback when no preview image id exists;
				// _loadingPreviewFallbackTried limits that fallback to one attempt.
				if (!RenderFirstPreview())
				{
					if (OldProcessCompletedStatus != stepStatus ||
						(_session.LoadingPreviewImageLocalId <= 0 && !_loadingPreviewFallbackTried))
					{
						_loadingPreviewFallbackTried = true;
						Task.Run(() => { try { RenderLoadingPreviewImage(); } catch {} });
					}
				}
			}
			else if (canRenderIntermediate)
			{
				RenderOriginal(template);

				if (!RenderFirstPreview())
				{
					if (OldProcessCompletedStatus != stepStatus ||
						(_session.LoadingPreviewImageLocalId <= 0 && !_loadingPreviewFallbackTried))
					{
						_loadingPreviewFallbackTried = true;
						Task.Run(() => { try { RenderLoadingPreviewImage(); } catch {} });
					}
				}
			}
			else
			{
				// Captures are ready but a preview selection is still pending, so only the
				// originals may start.
				if (capturesReady)
				{
					RenderOriginal(template);
				}
			}
		}

		// Saved for the next call's change check.
		OldProcessCompletedStatus = stepStatus;
	}

    /// <summary>
    /// Does nothing for a missing or completed session. It silences user dialogs and marks video
    /// preparation and the video print render as already started so they are not repeated.
    /// </summary>
    internal void ResumeAfterRestart()
    {
        var session = _session;
        if (session is null || session.ProcessStatus == SessionProcessStatus.Completed)
            return;

        _userNotifier = SilentUserDialogNotifier.Instance;
        _sessionVideoPrepStarted = true;
        Interlocked.Exchange(ref _videoPrintRenderStarted, 1);

        // A session saved at or beyond OriginalCaptureGeneration, for example at FinalRender,
        // drops back one below it, so the stage checks in CheckSessionPreparationCompleted let the
        // originals and final render start again.
        bool renderRetry = session.RenderStarted >= RenderStage.OriginalCaptureGeneration;
        if (renderRetry)
        {
            session.RenderStarted = RenderStage.OriginalCaptureGeneration - 1;
            _sessionRepository.Update(session, false);
        }

        // Running jobs are what is left after subtracting completed and never-started ones; the
        // session age is clamped at zero minutes.
        var jobStatuses = AllTransformerJobs().Select(j => j.ProcessStatus).ToList();
        int doneJobs   = jobStatuses.Count(s => s == ProcessLocalResultStatus.Completed);
        int neverStartedJobs = jobStatuses.Count(IsNeverStarted);
        int runningJobs = jobStatuses.Count - doneJobs - neverStartedJobs;
        int sessionAgeMinutes = (int)Math.Max(0, (DateTime.UtcNow - session.GeneratedTime.ToUniversalTime()).TotalMinutes);
        Trace.WriteLine($"[SESSIONRESUME] localId={LocalId} status={session.ProcessStatus} render={session.RenderStarted} isler: bitmis={doneJobs} suren={runningJobs} hic_baslamamis={neverStartedJobs} yasDk={sessionAgeMinutes} renderTekrar={renderRetry}");
        _renderTelemetry.ReportSessionEvent("session_resumed", ("session_format", session.SessionStartFormat.ToString()), ("age_min", sessionAgeMinutes), ("jobs_done", doneJobs), ("jobs_running", runningJobs), ("jobs_never_started", neverStartedJobs), ("render_retry", renderRetry));

        // Jobs are abandoned first, so the check that follows sees their state after the
        // transformers have handled them.
        AbandonNeverStartedJobs("resume");
        CheckSessionPreparationCompleted();
    }

    /// <summary>
    /// Arms once per processor. After NeverStartedJobTimeout, if the session is still open and some
    /// job never started, it silences dialogs, abandons those jobs and runs the check again only if
    /// at least one was abandoned. Exceptions are traced, not rethrown.
    /// </summary>
    private void ArmNeverStartedJobWatchdog()
    {
        if (Interlocked.Exchange(ref _neverStartedWatchdogArmed, 1) == 1)
            return;

        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(NeverStartedJobTimeout);
                var session = _session;
                if (session is null || session.ProcessStatus == SessionProcessStatus.Completed)
                    return;
                if (!AllTransformerJobs().Any(j => IsNeverStarted(j.ProcessStatus)))
                    return;

                _userNotifier = SilentUserDialogNotifier.Instance;
                if (AbandonNeverStartedJobs("watchdog") > 0)
                    CheckSessionPreparationCompleted();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[SESSIONRESUME] gozcu localId={LocalId} hata: {ex.GetType().Name}: {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Returns the number of jobs handed to transformer.Abandon, or zero for a missing or completed
    /// session. Null jobs are skipped, and trace and telemetry are written only when the count is
    /// above zero.
    /// </summary>
    private int AbandonNeverStartedJobs(string trigger)
    {
        var session = _session;
        if (session is null || session.ProcessStatus == SessionProcessStatus.Completed)
            return 0;

        int count = 0;
        foreach (var transformer in _transformers)
        {
            foreach (var job in JobsOf(transformer.Key))
            {
                if (job is null || !IsNeverStarted(job.ProcessStatus))
                    continue;

                transformer.Abandon(job, "AI job never started: the app was closed or its input was never uploaded.");
                count++;
            }
        }

        if (count > 0)
        {
            Trace.WriteLine($"[SESSIONRESUME] {trigger}: localId={LocalId} hic baslamamis {count} AI isi adima birakildi");
            _renderTelemetry.ReportSessionEvent("ai_job_never_started", ("trigger", trigger), ("count", count), ("session_format", session.SessionStartFormat.ToString()));
        }
        return count;
    }

    private static bool IsNeverStarted(ProcessLocalResultStatus status)
	    => status == ProcessLocalResultStatus.Initialized || status == ProcessLocalResultStatus.RequestSet;

    /// <summary>
    /// Returns true only on the call that advances the stage to PreviewGeneration and launches the
    /// preview. Any later call returns false, and exceptions inside the background render are
    /// swallowed.
    /// </summary>
    private bool RenderFirstPreview()
    {
        if (_session.RenderStarted < RenderStage.PreviewGeneration)
        {
            _session.RenderStarted = RenderStage.PreviewGeneration;
            _sessionRepository.Update(_session, false);

            Task.Run(() => { try { RenderLoadingPreviewImage(); } catch {} });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts the originals only when MicroSiteUploadOriginals is set and the stage is still below
    /// Originals; the task is tracked for RenderFinal.
    /// </summary>
    private bool RenderOriginal(TemplateLocalEntity template)
    {
        if (MicroSiteUploadOriginals && _session.RenderStarted < RenderStage.Originals)
        {
            _session.RenderStarted = RenderStage.Originals;
            _sessionRepository.Update(_session, false);

            var t = Task.Run(() => { try { RenderTemplate(false, false); } catch {} });
            lock (_originalsRenderLock)
            {
                _originalsRenderTasks.Add(t);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// A missing loading preview is rendered synchronously first. Gif sessions without
    /// GenerateNoGif then render the gif variant before the main render. Each failure is kept as a
    /// message, and a later failure overwrites an earlier one.
    /// </summary>
    private void RenderFinal()
	{
		Trace.WriteLine($"[FIRSTAI] {DateTime.UtcNow:HH:mm:ss.fff} render-final BASLADI");
		if (_session.LoadingPreviewImageLocalId <= 0)
		{
			try
			{
				RenderLoadingPreviewImage();
			}
			catch (Exception)
			{
			}
		}

		// Success is judged by growth of ResultMedias, not by the absence of exceptions. For
		// example, two medias before and three after means Success even if the gif render threw.
		int resultMediaCountBeforeRender = _session.ResultMedias?.Count ?? 0;
		string criticalRenderError = null;

		if (_session.SessionStartFormat == SessionStartModeFormat.Gif
			&& !_session.GenerateNoGif)
		{
			try
			{
				RenderTemplate(true, true);
			}
			catch (Exception ex)
			{
				criticalRenderError = ex.Message;
				_ = ex.InnerException;
			}
		}

		try
		{
			RenderTemplate(false, true);
			Trace.WriteLine($"[FIRSTAI] {DateTime.UtcNow:HH:mm:ss.fff} render-final BITTI");
		}
		catch (Exception ex)
		{
			criticalRenderError = ex.Message;
			_ = ex.InnerException;
		}

		try
		{
			// Waits at most 20 seconds in total for unfinished originals tasks; a timeout or error
			// here is ignored.
			Task[] pending;
			lock (_originalsRenderLock)
			{
				pending = _originalsRenderTasks.Where(t => !t.IsCompleted).ToArray();
			}
			if (pending.Length > 0)
				Task.WaitAll(pending, TimeSpan.FromSeconds(20));
		}
		catch
		{
		}

		bool anythingRendered = (_session.ResultMedias?.Count ?? 0) > resultMediaCountBeforeRender;
		if (!anythingRendered)
		{
			// The generic reason applies when nothing threw but no media was added.
			string failureReason = criticalRenderError ?? "Render produced no output media.";
			MarkAsCompleted(_session, SessionResultCode.RenderError, "Render failed: " + failureReason);
		}
		else
		{
			MarkAsCompleted(_session, SessionResultCode.Success, "");
		}
		_sessionRepository.Update(_session, false);
		ResultRenderCompleted?.Invoke(this, _session);
	}

}
