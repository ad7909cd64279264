/*
 * Handles the session manager's everyday work: it auto-prints a finished session, handles moves
 * back from the payment screens, reopens earlier sessions, times sessions out, hides sessions from
 * the gallery and pulls a session's cloud media onto the device. Most public methods change
 * `_currentSession`'s payment results, save them through `_sessionRepository`, pass them to
 * `_currentSessionProcessor` and then raise `SessionChanged` so listeners refresh. Media pulling
 * starts in `RunPullMediasAsync`, which imports each staging media and hooks its `PullCompleted`
 * event. The hooks are recorded in `mediaJunctionRecords` under `_mediaJunctionLock`. Each
 * finished download calls `CheckMediasPulled`, and a session with no staging media goes straight
 * to `AtomicSwap`; both hand off to `SessionPullCompletion` with `_lockObject`.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using MediaType = GalriVio.UserDataLibrary.Core.Models.Dto.MediaType;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace GalriVio.Client.SessionManagementLibrary.Services;

public partial class SessionManagerService : IReferenceOwner, INotifyPropertyChanged, ISessionSyncHost, ISessionJobBoard, ITemplateSelectionSession, IPaymentSession
{
	#region Internal properties and fields

	/// <summary>
	/// Prints the configured number of copies, capped by `RemainingSessionPrints`. For example, a
	/// setting of 3 with 2 prints remaining gives 2 jobs, a missing setting gives 1, and 0
	/// remaining gives none.
	/// </summary>
	private void ManageAutoPrint()
	{
		// Takes a local copy so the whole method works on one session reference.
		var sessionBind = _currentSession;
		if (sessionBind is null || sessionBind.ProcessStatus != SessionProcessStatus.Completed)
			return;

		// Comparing with `true` means both an unset value (null) and false turn auto-print off.
		if (_settingsService.GetValue<bool?>("PrinterAutoPrintEnabled") != true)
			return;

		int countToPrint = 1;
		// The first assignment of 1 is overwritten here. A null setting falls back to 1 before the
		// cap is applied.
		countToPrint = Math.Min(_settingsService.GetValue<int?>("PrinterAutoPrintCount") ?? 1, (int)RemainingSessionPrints);

	// A zero or negative cap, such as when no prints remain, ends the method before any job is
	// made.
	if (countToPrint <= 0)
			return;

		for (int i = 0; i < countToPrint; i++)
		{
			// Every pass picks the same last result media, so N passes queue N copies of one
			// image. An empty `ResultMedias` queues nothing.
			if (sessionBind.ResultMedias.Count > 0)
			{
				var media = sessionBind.ResultMedias.LastOrDefault();

				ImageLocalEntity? imageBind = null;

				// For a video, the printed picture is its cover image, found through
				// `CoverImageLocalId`. If the video record can't be found, this copy is skipped.
				// Media types other than Video and Image leave `imageBind` null and queue no job.
				if (media.MediaType == MediaType.Video)
				{
					var videoBind = (VideoLocalEntity?)_videoService.GetByLocalId(media.LocalId)?.ResponseObject;
					if (videoBind is null)
						continue;

					imageBind = (ImageLocalEntity?)_imageService.GetByLocalId(videoBind.CoverImageLocalId)?.ResponseObject;

				}
				else if (media.MediaType == MediaType.Image)
				{
					imageBind = (ImageLocalEntity?)_imageService.GetByLocalId(media.LocalId)?.ResponseObject;
				}

				if (imageBind is not null)
				{
					// The print size and cut/two-up options all come from the session's selected
					// template. `EntityDbInfo` links the job to the session's local id, cloud id
					// and generated time. When `_printerService` is null, no job is made.
					_printerService?.GeneratePrintJob(imageBind, new EntityDbInfo(sessionBind.LocalId, sessionBind.CloudId, sessionBind.GeneratedTime), declaredSize: GetDeclaredPrintSize(sessionBind.SelectedTemplateLocalId),
					use2InchCut: GetUse2InchCut(sessionBind.SelectedTemplateLocalId),
					combineTwoUp: GetCombineTwoUp(sessionBind.SelectedTemplateLocalId),
					printTwoAtOnce: GetPrintTwoAtOnce(sessionBind.SelectedTemplateLocalId));
				}
			}
		}
	}

	#endregion

	#region Events -------------------------------------------

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// `CallerMemberName` fills in the name of the calling property when no name is passed.
	/// </summary>
	public virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	#endregion

	#region Public methods

	/// <summary>
	/// The checks run in order. If payment is taken at the start screen or has already been paid,
	/// the session is only announced again. If the session's needs aren't met, it is cleared.
	/// Otherwise, unless the priced-feature case below applies, it is marked paid and finished
	/// without a payment.
	/// </summary>
	public void BackFromPayment()
	{
		// Only this first check tolerates a null `PaymentResults`; the later steps use it
		// directly.
		if ((_currentSession.PaymentOptions.PaymentTimingOption == PageTimingOption.AtStartScreen) || _currentSession.PaymentResults?.SessionPricePaid == true)
		{
			SessionChanged?.Invoke(this, _currentSession);
			return;
		}
		
		if (!SessionNeedsSatisfied)
		{
			ClearSession();
			return;
		}
		
		// For example, a pricing option other than PerSessionOnly with a `SessionPrice` of 5
		// clears the session. The same option with a price of 0 falls through and is marked paid.
		if (_currentSession.PaymentOptions.FeaturePricingOption != FeaturePricingOption.PerSessionOnly && _currentSession.PaymentOptions.SessionPrice > 0)
		{
			ClearSession();
			return;
		}

		// These three flags match those set by `ProceedWithoutPayment`. This path doesn't save to
		// the repository; it only tells the processor.
		_currentSession.PaymentResults.SessionPricePaid = true;
		_currentSession.PaymentResults.PaymentQrGenerated = false;
		_currentSession.PaymentResults.FinishButtonClicked = true;
		_currentSessionProcessor.PaymentStatusUpdated(_currentSession.PaymentResults);
		
		SessionChanged?.Invoke(this, _currentSession);		 
	}

	/// <summary>
	/// Resets the QR flag and saves the session before asking the provider to cancel the pending
	/// payment. Passing false lets the caller skip the UI update.
	/// </summary>
	public void BackFromPaymentQR(bool raiseSessionChanged = true)
	{
        _currentSession.PaymentResults.PaymentQrGenerated = false;

        _sessionRepository.Update(_currentSession);

        PaymentProvider?.CancelPendingPayment();

		if (raiseSessionChanged)
        {
            SessionChanged?.Invoke(this, _currentSession);
        }

	}

public void GoBack()
	{
		ClearSession();
	}

	public string? SessionFormat => _currentSession?.SessionStartFormat.ToString();

	/// <summary>
	/// Returns an empty list when no processor is active, so callers can enumerate without a null
	/// check.
	/// </summary>
	public IReadOnlyList<IMediaTransformerJob> Jobs(string transformerKey) => _currentSessionProcessor?.JobsOf(transformerKey) ?? new List<IMediaTransformerJob>();

	public ISessionLayer? LayerOf(IMediaTransformerJob job) => _currentSessionProcessor?.LayerOfJob(job);

	public string? GetTemplateSetting(string name) => _currentSessionProcessor?.TemplateSetting(name);

	/// <summary>
	/// With no active session processor, the selection is only traced and dropped.
	/// </summary>
	public void RequestChanged(IEnumerable<IMediaTransformerJob> jobs, bool announceSelection)
	{
		if (_currentSessionProcessor is null)
		{
			Trace.WriteLine("[SESSIONSTEP] RequestChanged: aktif oturum yok, secim uygulanmadi");
			return;
		}
		_currentSessionProcessor.TransformerRequestsChanged(jobs, announceSelection);
	}
	public void SessionStateChanged() => _currentSessionProcessor?.TransformerSessionStateChanged();


	/// <summary>
	/// Stores the new event, closes any open session with `ClearSession(false)` and empties the
	/// gallery through `_uiDispatcher`, since that collection is bound to the UI. It then asks for
	/// the gallery list to be reloaded.
	/// </summary>
	public void SetCurrentEvent(EntityDbInfo eventDBInfo)
	{
		currentEventInfo = eventDBInfo;
		
		if (_currentSession is not null)
			ClearSession(false);

		_uiDispatcher.InvokeAsync(() => {
			SessionResultsGalleryOfEvent.Clear();
		});
		
		RequestUpdateGalleryList();
	}
	
	/// <summary>
	/// Choosing the session that is already current only re-announces it. Otherwise the current
	/// session is completed first, and the switch stops if `CompleteSession` returns false. An
	/// existing processor for the target id is reused from `sessionProcessors`, or a new one is
	/// created.
	/// </summary>
	public async Task ChangeCurrentSessionToOldSessionByLocalId(int localId)
	{
		if (_currentSession is not null && localId == _currentSession.LocalId)
		{
			SessionChanged?.Invoke(this, _currentSession);
			return;
		}

		if (!await CompleteSession(false, false))
			return;

		var oldSession = Repository.GetById(localId);
		
		_sessionLocalId = oldSession.LocalId;

		// Set up processor for this session
		_currentSessionProcessor = sessionProcessors.Where(x => x.LocalId == oldSession.LocalId).FirstOrDefault();

		if (_currentSessionProcessor is null)
		{
			_currentSessionProcessor = new SessionProcessor(_serviceProvider, oldSession);
		}

		if (_currentSessionProcessor is not null)
		{
			// After the processor's events are wired to this manager, the already reached states
			// are raised again below, so listeners catch up with the reopened session.
			_currentSessionProcessor.ResultRenderCompleted += _currentSessionProcessor_ResultRenderCompleted;
			_currentSessionProcessor.PreviewRenderCompleted += _currentSessionProcessor_PreviewRenderCompleted;
			_currentSessionProcessor.SessionCompleted += _currentSessionProcessor_SessionCompleted;
			_currentSessionProcessor.SessionChanged += _currentSessionProcessor_SessionChanged;
			_currentSessionProcessor.SessionSyncedToCloud += _currentSessionProcessor_SessionSyncedToCloud;
			_currentSessionProcessor.SessionTemplateSelected += _currentSessionProcessor_SessionTemplateSelected;
			_currentSessionProcessor.SessionEffectSelected += _currentSessionProcessor_EffectSelected;
			_currentSessionProcessor.CaptureFailed += _currentSessionProcessor_CaptureFailed;
			_currentSessionProcessor.CaptureRetryRequested += _currentSessionProcessor_CaptureRetryRequested;


			if (_currentSession.IsCloudObjectExist)
				SessionSyncedToCloud?.Invoke(this, _currentSession);

			if (_currentSession.SelectedTemplateLocalId is not null)
			{
				var templateBind = _templateService.TemplateRepository.GetById((int)_currentSession.SelectedTemplateLocalId);

				if (templateBind is not null)
					SessionTemplateSelected?.Invoke(this, templateBind);
			}

			// Completed raises the result event and PreviewReady raises the preview event. Other
			// statuses raise neither.
			if (_currentSession.ProcessStatus == SessionProcessStatus.Completed)
			{
				ResultRenderCompleted?.Invoke(this, _currentSession);
			}
			else if (_currentSession.ProcessStatus == SessionProcessStatus.PreviewReady)
			{
				PreviewRenderCompleted?.Invoke(this, _currentSession);
			}

		}

		OldSessionSelected?.Invoke(this, _currentSession);

		SessionChanged?.Invoke(this, _currentSession);
	}

	/// <summary>
	/// Asks the processor to check whether preparation is done only after its estimated time has
	/// run out.
	/// </summary>
	public void CheckCurrentSessionStatus()
	{
		if (_currentSession is not null)
		{
			if (_currentSessionProcessor is not null)
			{
				if (_currentSessionProcessor.IsEstimatedTimeFinished)
					_currentSessionProcessor.CheckSessionPreparationCompleted();
			}

		}
	}


	public void SetTimeOut()
	{
		if (_currentSession is not null)
		{
			// This relies on the enum order: from ProcessingStarted onward the session is completed so
			// captured work is kept. Earlier states are simply cleared.
			if (_currentSession.ProcessStatus >= SessionProcessStatus.ProcessingStarted)
			{
				LogSessionLifecycle("SetTimeOut", _currentSession, "→ CompleteSession (processing started)");
				CompleteSession(true, true);
			}
			else
			{
				LogSessionLifecycle("SetTimeOut", _currentSession, "→ ClearSession (before processing)");
				ClearSession(true, true);
			}
				
		}
		else
		{
			// With no session, the lifecycle log gets null as the session, and `SessionChanged` is
			// raised with the null current session.
			LogSessionLifecycle("SetTimeOut", null!, "no session; SessionChanged only");
			SessionChanged?.Invoke(this, _currentSession);
		}
			
	}

	/// <summary>
	/// Does nothing without a session. Otherwise it sets the same paid/finished flags as the last
	/// branch of `BackFromPayment`, and also saves the session.
	/// </summary>
	public void ProceedWithoutPayment()
	{
		if (_currentSession is null)
		{ 
			return;
		}
		
		_currentSession.PaymentResults.SessionPricePaid = true;
		_currentSession.PaymentResults.PaymentQrGenerated = false;
		_currentSession.PaymentResults.FinishButtonClicked = true;
		_currentSessionProcessor.PaymentStatusUpdated(_currentSession.PaymentResults);

		_sessionRepository.Update(_currentSession);

		SessionChanged?.Invoke(this, _currentSession);
	}

	// IPaymentSession
	public InteractivePromptNeeds GetInteractivePromptNeeds()
	{
		// Without a session, an empty needs object is returned instead of asking a processor.
		if (_currentSession is null)
			return new InteractivePromptNeeds();
		
		return _currentSessionProcessor!.GetInteractivePromptNeeds();
	}

	public void SetInteractivePromptForm(InteractivePromptParameters interactivePromptParameters)
	{
		_currentSessionProcessor!.SetInteractivePromptForm(interactivePromptParameters);
	}

	/// <summary>
	/// Sessions are loaded by event id through `Repository` and each is deleted through
	/// `_sessionRepository`. An event with no sessions changes nothing.
	/// </summary>
	public void DeleteEventData(EntityDbInfo entityDbInfo)
	{
		List<SessionResultEntity> sessionResults = Repository.GetListByEventLocalId(entityDbInfo.LocalId);

		foreach (var sessionResult in sessionResults)
		{
			_sessionRepository.Delete(sessionResult);
		}
	}

	/// <summary>
	/// An unknown id does nothing. Otherwise the flag is saved and the gallery refresh targets just
	/// this session id.
	/// </summary>
	public void HideSessionOnDevice(int localId)
	{
		var sessionBind = _sessionRepository.GetById(localId);
		if (sessionBind is null) return;

		sessionBind.HiddenOnDevice = true;

		_sessionRepository.Update(sessionBind);

		RequestUpdateGalleryList(localId);
	}

	/// <summary>
	/// `Distinct` handles repeated ids once. Missing or already hidden sessions are skipped. One
	/// refresh with -1 follows only if something changed. For example, [4, 4, 7] with 7 already
	/// hidden gives one update and one refresh.
	/// </summary>
	public void HideSessionsOnDevice(IEnumerable<int> localIds)
	{
		if (localIds is null)
			return;

		int changed = 0;
		foreach (var localId in localIds.Distinct())
		{
			var session = _sessionRepository.GetById(localId);
			if (session is null) continue;
			if (session.HiddenOnDevice) continue;

			session.HiddenOnDevice = true;
			_sessionRepository.Update(session);
			changed++;
		}

		if (changed > 0)
			RequestUpdateGalleryList(-1);
	}

	#endregion

	/// <summary>
	/// True only when the event exists in the repository and is also the current event.
	/// </summary>
	internal bool IsEventExistAndActive(int localId)
	{
		if (_eventManagement.Repository.GetById(localId) is null)
			return false;

		if (_eventManagement.CurrentEvent?.LocalId != localId)
			return false;

		return true;
	}

    /// <summary>
    /// The first failed import marks the session `SyncFailed`, saves it and stops, so later media
    /// aren't imported. Handlers already attached for earlier media stay in place.
    /// </summary>
    public async Task RunPullMediasAsync(SessionResultEntity entity, bool highPriority = false)
    {
        var medias = GetEntityStagingMedias(entity);

        // With nothing to download, the session is swapped straight away instead of waiting for
        // pull events.
        if (medias.Count == 0)
        {
            AtomicSwap(entity.LocalId);
            return;
        }

        foreach (var media in medias)
        {
            if (media.MediaType == MediaType.Image)
            {
                var importResult = await _imageService.ImportFromCloudByCloudIdAsync(media.CloudId, highPriority);

                if (!importResult.Success)
                {
                    entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                    ((CloudSyncableRepository<SessionResultEntity>)Repository).Update(entity, true);
                    return;
                }

                AttachImageDownloadSyncHandler(importResult.Image, entity.LocalId);
            }
            else if (media.MediaType == MediaType.Video)
            {
                var importResult = await _videoService.ImportFromCloudByCloudIdAsync(media.CloudId, highPriority);

                if (!importResult.Success)
                {
                    entity.CurrentSyncStatus = SyncStatus.SyncFailed;
                    ((CloudSyncableRepository<SessionResultEntity>)Repository).Update(entity, true);
                    return;
                }

                AttachVideoDownloadSyncHandler(importResult.Video, entity.LocalId);
            }
        }
    }

    /// <summary>
    /// Pulls every pending session of the current event at high priority. An exception from one
    /// session is caught so the rest are still tried.
    /// </summary>
    public async Task PromotePendingSessionMediaAsync()
    {
        if (currentEventInfo == null)
            return;

        var pendingSessions = _sessionRepository.GetPendingImportingListByEventLocalId(currentEventInfo.LocalId);

        foreach (var session in pendingSessions)
        {
            try
            {
                await RunPullMediasAsync(session, highPriority: true);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Reads under the same lock that guards the adds in the attach methods. The id is matched
    /// against `EntityLocalId`, and the callers pass the session's local id.
    /// </summary>
    private bool IsAttached(int eventLocalId, FileType type, int mediaLocalId)
    {
        lock (_mediaJunctionLock)
        {
            return mediaJunctionRecords.Exists(x =>
                x.EntityLocalId == eventLocalId
                && x.MediaLocalId == mediaLocalId
                && x.Type == type);
        }
    }

    /// <summary>
    /// A session that no longer exists is ignored. An image that already has a `LocalPath` is
    /// treated as downloaded, and completion is checked at once. A session/image pair that is
    /// already recorded returns early, so the image never gets a second handler for the same
    /// session.
    /// </summary>
    private void AttachImageDownloadSyncHandler(ImageLocalEntity image, int entityLocalId)
    {
        var sessionEntityBind = Repository.GetById(entityLocalId);

        if (sessionEntityBind is null)
            return;

        if (!string.IsNullOrEmpty(image.LocalPath))
        {
            CheckMediasPulled(entityLocalId);
            return;
        }

        if (IsAttached(entityLocalId, FileType.Image, image.LocalId))
            return;

        // Declared as null first so the lambda can refer to itself and unsubscribe after the pull
        // finishes.
        EventHandler? handler = null;

        // Ignores `PullCompleted` while `LocalPath` is still empty, so it only reacts once the
        // file is really on disk.
        handler = (sender, e) =>
        {
            if (sender is ImageLocalEntity image)
            {
                if (!string.IsNullOrEmpty(image.LocalPath))
                {
                    image.PullCompleted -= handler;
                    CheckMediasPulled(entityLocalId);
                }
            }
        };

        // The record is added before subscribing, so a second call for the same pair returns at
        // `IsAttached`.
        lock (_mediaJunctionLock)
        {
            mediaJunctionRecords.Add(new FileBindRecord(entityLocalId, FileType.Image, image.LocalId));
        }

        image.PullCompleted += handler;
    }

    /// <summary>
    /// Works like the image version, using the video's `LocalPath`, `PullCompleted` event and the
    /// Video file type.
    /// </summary>
    private void AttachVideoDownloadSyncHandler(VideoLocalEntity video, int entityLocalId)
    {
        var sessionEntityBind = Repository.GetById(entityLocalId);

        if (sessionEntityBind is null)
            return;

        if (!string.IsNullOrEmpty(video.LocalPath))
        {
            CheckMediasPulled(entityLocalId);
            return;
        }

        if (IsAttached(entityLocalId, FileType.Video, video.LocalId))
            return;

        EventHandler? handler = null;

        // Unsubscribes only once a `LocalPath` exists, then checks whether all of this session's
        // media are pulled.
        handler = (sender, e) =>
        {
            if (sender is VideoLocalEntity video)
            {
                if (!string.IsNullOrEmpty(video.LocalPath))
                {
                    video.PullCompleted -= handler;
                    CheckMediasPulled(entityLocalId);
                }
            }
        };

        lock (_mediaJunctionLock)
        {
            mediaJunctionRecords.Add(new FileBindRecord(entityLocalId, FileType.Video, video.LocalId));
        }

        video.PullCompleted += handler;
    }

    /// <summary>
    /// All completion checks share `_lockObject`.
    /// </summary>
    private void CheckMediasPulled(int entityLocalId)
    {
        SessionPullCompletion.CheckMediasPulled(Repository, this, entityLocalId, _lockObject);
    }

    private void AtomicSwap(int entityLocalId)
    {
        SessionPullCompletion.AtomicSwap(Repository, this, entityLocalId, _lockObject);
    }

    /// <summary>
    /// The staging media list is what `RunPullMediasAsync` downloads. An empty list leads to an
    /// immediate swap.
    /// </summary>
    private List<MediaInfoDtoModel> GetEntityStagingMedias(SessionResultEntity entity)
    {
        return SessionPullCompletion.GetStagingMedias(entity);
    }
}
