/*
 * Resumes and closes unfinished sessions, keeps the event gallery in step, and starts new capture
 * sessions. After a start delay, ResumeUnfinishedSessionsAsync finds incomplete sessions inside
 * the resume window and restarts them one at a time on new SessionProcessor instances.
 * CloseAbandonedSessions marks older incomplete ones as interrupted. Gallery refreshes go through
 * RequestUpdateGalleryList, which adds ids to a set guarded by _lockObject and posts to a
 * coalescer; ProcessUpdateGalleryAsync drains that set and applies the result on the UI
 * dispatcher. StartNewSession builds and inserts a session, wires its processor's events to this
 * service, and forwards them only when they belong to the current session.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.Extensions.DependencyInjection;

#endregion

namespace GalriVio.Client.SessionManagementLibrary.Services;

public partial class SessionManagerService : IReferenceOwner, INotifyPropertyChanged, ISessionSyncHost,
    ISessionJobBoard, ITemplateSelectionSession, IPaymentSession
{
    /// <summary>
    /// Restarts sessions left incomplete by a previous run, oldest first, waiting for each to
    /// finish or time out before starting the next. Every failure is caught and traced, so it never
    /// throws to the caller.
    /// </summary>
    private async Task ResumeUnfinishedSessionsAsync()
    {
        try
        {
            // Until this delay has passed, nothing is read from the repository; if the user is not
            // logged in afterwards, nothing is resumed.
            await Task.Delay(ResumeStartDelay);
            if (!_auth.IsLoggedIn) return;

            var tenant = _sessionRepository.CurrentTenant;
            // Sessions generated before this cutoff are left to CloseAbandonedSessions. With a
            // one-hour window, a session generated two hours ago is not resumed here.
            var cutoff = DateTime.UtcNow - ResumeWindow;
            var candidates = _sessionRepository.GetAll()
                .Where(s => s != null && !s.Deleted && !s.NotReadyToUse
                            && s.ProcessStatus != SessionProcessStatus.Completed
                            && s.LocalId != _sessionLocalId
                            && s.GeneratedTime.ToUniversalTime() >= cutoff)
                .OrderBy(s => s.GeneratedTime)
                .ToList();
            Trace.WriteLine($"[SESSIONRESUME] devam ettirilecek aday oturum: {candidates.Count}");

            foreach (var session in candidates)
            {
                // The loop stops at once if the user logs out or the repository tenant differs
                // from the one captured before the loop, so sessions are not resumed into another
                // tenant.
                if (!_auth.IsLoggedIn ||
                    !string.Equals(_sessionRepository.CurrentTenant, tenant, StringComparison.Ordinal))
                    return;

                // The current session id is checked again on each pass because StartNewSession can
                // change it while earlier candidates are being awaited.
                if (session.LocalId == _sessionLocalId) continue;

                var alreadyTracked = false;
                // sessionProcessors is read inside the UI dispatcher, so the check runs where
                // other dispatched code adds to the list; a session that already has a processor
                // is skipped.
                await _uiDispatcher.InvokeAsync(() =>
                {
                    alreadyTracked = sessionProcessors.Any(p => p.LocalId == session.LocalId);
                });
                if (alreadyTracked) continue;

                try
                {
                    var processor = new SessionProcessor(_serviceProvider, session);
                    // Both events lead to a gallery refresh for the resumed session once it
                    // renders or completes.
                    processor.ResultRenderCompleted += ResumedProcessor_Finished;
                    processor.SessionCompleted += ResumedProcessor_Finished;
                    await _uiDispatcher.InvokeAsync(() => sessionProcessors.Add(processor));
                    processor.ResumeAfterRestart();
                    // Waiting here limits resumed sessions to one at a time. A session that hangs
                    // costs at most ResumeSettleTimeout before the next candidate starts.
                    await WaitUntilSessionSettledAsync(session.LocalId, ResumeSettleTimeout);
                }
                catch (Exception ex)
                {
                    // A failure for one session is traced, and the loop moves on to the remaining
                    // candidates.
                    Trace.WriteLine($"[SESSIONRESUME] localId={session.LocalId} devam ettirilemedi: {ex.GetType().Name}: {ex.Message}");
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[SESSIONRESUME] hata: " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Marks incomplete sessions older than the resume window as completed with an Interrupted
    /// result, so they are not picked up again. A session qualifies only if it has capture results
    /// or has no cloud id; a session with a cloud id and no captures is left unchanged.
    /// </summary>
    private void CloseAbandonedSessions()
    {
        try
        {
            if (!_auth.IsLoggedIn) return;

            var tenant = _sessionRepository.CurrentTenant;
            var cutoff = DateTime.UtcNow - ResumeWindow;
            var abandoned = _sessionRepository.GetAll()
                .Where(s => s != null && !s.Deleted && !s.NotReadyToUse
                            && s.ProcessStatus != SessionProcessStatus.Completed
                            && s.LocalId != _sessionLocalId
                            && s.GeneratedTime.ToUniversalTime() < cutoff
                            && ((s.CaptureResultLocalIds?.Count ?? 0) > 0 || string.IsNullOrEmpty(s.CloudId)))
                .ToList();

            var closed = 0;
            foreach (var session in abandoned)
            {
                // Like the resume loop, this stops on logout or a tenant change partway through.
                // In that case the summary trace is not written.
                if (!_auth.IsLoggedIn ||
                    !string.Equals(_sessionRepository.CurrentTenant, tenant, StringComparison.Ordinal))
                    return;

                // The status is read before MarkAsCompleted so the result message records the
                // stage the session was interrupted in.
                var status = session.ProcessStatus;
                session.MarkAsCompleted(SessionResultCode.Interrupted,
                    $"Interrupted: app closed during session (status {status})");
                _sessionRepository.Update(session, false);
                closed++;
            }

            Trace.WriteLine($"[SESSIONCLOSE] 24 saatten eski yarim oturum: {abandoned.Count}, kapatildi: {closed}");
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[SESSIONCLOSE] hata: " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Polls the repository once a second until the session is Completed or gone, or until the
    /// timeout passes. Returning at the deadline is silent, so the caller cannot tell a timeout
    /// from completion.
    /// </summary>
    private async Task WaitUntilSessionSettledAsync(int localId, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            var session = _sessionRepository.GetById(localId);
            if (session == null || session.ProcessStatus == SessionProcessStatus.Completed) return;

            await Task.Delay(1000);
        }
    }

    private void ResumedProcessor_Finished(object sender, SessionResultEntity e)
    {
        if (e != null) RequestUpdateGalleryList(e.LocalId);
    }

    /// <summary>
    /// Looks up the session that owns this capture and records the capture's cloud id there; if the
    /// lookup fails, nothing changes.
    /// </summary>
    private void CaptureResultSyncedCloud(object sender, CaptureResultEntity e)
    {
        var response = Repository.GetByCaptureLocalId(e.LocalId);
        if (response.Success) CaptureSyncCompleted(e, response.ResponseObject);
    }

    /// <summary>
    /// Stores the capture's cloud id in CaptureResultCloudIds at the same index as its local id in
    /// CaptureResultLocalIds, so the two lists stay parallel.
    /// </summary>
    private void CaptureSyncCompleted(CaptureResultEntity captureResult, SessionResultEntity session)
    {
        var index = session.CaptureResultLocalIds.IndexOf(captureResult.LocalId);

        if (session.CaptureResultCloudIds == null)
            session.CaptureResultCloudIds = new List<string>();

        // Pads the cloud id list with empty strings up to the local id count. For example, with
        // three local ids and a null list, this gives three empty entries, and then the capture's
        // slot is filled.
        while (session.CaptureResultCloudIds.Count < session.CaptureResultLocalIds.Count)
            session.CaptureResultCloudIds.Add(string.Empty);

        session.CaptureResultCloudIds[index] = captureResult.CloudId;
        _sessionRepository.Update(session, false);
    }

    /// <summary>
    /// Rebuilds the share base URL from the white-label domain. A fixed default is used whenever
    /// the builder returns null.
    /// </summary>
    private void _whiteLabel_WhiteLabelChanged(object sender, WhiteLabelingDtoModel e)
    {
        SessionShareUrl.Current = WhiteLabelService.BuildCustomShareBaseUrlOrNull(e.DomainAddress)
                                  ?? "https://v3.share-service.example/";
    }

    /// <summary>
    /// Adds up the credits each transformer reports for the result ids that its key has in the
    /// current event's sessions. It returns 0 when there is no current event or when anything
    /// throws.
    /// </summary>
    public float GetTotalConsumedCreditForCurrentEvent()
    {
        if (currentEventInfo == null) return 0f;

        try
        {
            var sessions = Repository.GetListByEventLocalId(currentEventInfo.LocalId);
            var total = 0f;
            foreach (var transformer in _transformers)
            {
                var resultIds = sessions
                    .Where(x => x != null)
                    .SelectMany(x => SessionTransformerResultIds.LocalIds(x, transformer.Key))
                    .ToList();
                // Transformers with no result ids in this event are not asked, so they add nothing
                // to the total.
                if (resultIds.Count > 0)
                    total += transformer.ConsumedCredits(resultIds);
            }

            return total;
        }
        catch
        {
            return 0f;
        }
    }

    /// <summary>
    /// Records localId as a forced id, -1 by default, and then queues an update request.
    /// </summary>
    public void RequestUpdateGalleryList(int localId = -1)
    {
        lock (_lockObject)
        {
            // The id is added under the lock before the post, so whichever
            // ProcessUpdateGalleryAsync run drains the set next will include it.
            updateGalleryForceIds.Add(localId);
        }

        _updateGalleryCoalescer.Post(new UpdateRequest(localId));
    }

    public SessionResultEntity GetNewestSuccessfullResult()
    {
        return _sessionRepository.GetNewestSuccessfullResult();
    }

    /// <summary>
    /// Returns the result page URL of the newest successful session only when its cloud object
    /// exists. Otherwise, or on any exception, it returns null.
    /// </summary>
    public string GetLatestMicrositeUrlOrNull()
    {
        try
        {
            var newest = _sessionRepository.GetNewestSuccessfullResult();
            if (newest == null || !newest.IsCloudObjectExist) return null;

            return newest.GetResultPageUrl();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Loads the pending import count and the event gallery away from the UI thread, then hands
    /// them, the drained forced ids and the request to TryUpdateSessionResultGallery on the
    /// dispatcher. It does nothing when no event is current.
    /// </summary>
    private async Task ProcessUpdateGalleryAsync(UpdateRequest request, CancellationToken token)
    {
        if (currentEventInfo == null) return;

        var pendingImportingCount = _sessionRepository.GetPendingImportingCountByEventLocalId(currentEventInfo.LocalId);
        var newSessionList = _sessionRepository.GetEventGallery(currentEventInfo.LocalId);
        // Reads each of the first 20 entries, at most, before the dispatch; the values read are
        // discarded.
        for (var i = 0; i < newSessionList.Count && i < 20; i++)
            _ = newSessionList[i];

        List<int> forceIds;
        lock (_lockObject)
        {
            // Takes a snapshot of the forced ids and clears the set in one locked step. Ids added
            // after this point wait for the next run, and none are lost between the copy and the
            // clear.
            forceIds = updateGalleryForceIds.ToList();
            updateGalleryForceIds.Clear();
        }

        await _uiDispatcher.InvokeAsync(() =>
            TryUpdateSessionResultGallery(newSessionList, forceIds, request, pendingImportingCount));
    }

    /// <summary>
    /// Son StartNewSession çağrısı plan kapısına takılıp
    /// oturum başlatmadan mı döndü — çağıran üst görünüme geri dönmeli.
    /// </summary>
    public bool LastStartRefused { get; private set; }

    /// <summary>
    /// Refuses to start when every template for the format is plan-locked. Otherwise it builds the
    /// session from settings, inserts it, makes it current with a new processor whose events are
    /// wired to this service, chooses templates and a capture mode, and prepares the camera in the
    /// background.
    /// </summary>
    public void StartNewSession(SessionStartModeFormat sessionOutputFormat,
        System.Collections.Generic.List<CaptureResultEntity> startCaptures = null)
    {
        // Reset on every call so LastStartRefused reflects only this call.
        LastStartRefused = false;
        if (IsEveryTemplatePlanLocked(sessionOutputFormat))
        {
            LastStartRefused = true;
            Trace.WriteLine($"[FEATUREGATE] oturum baslatilmadi: {sessionOutputFormat} kipindeki butun sablonlar planda kapali katman iceriyor");
            ShowTemplatePlanLocked();
            return;
        }

        string savePath = null;
        if (OperatingSystem.IsWindows())
        {
            savePath = _settingsService.GetValue<string>("SaveDirectory");
            // The save directory is only defaulted on Windows, and only when an event can be
            // found. For event id 7, the folder name starts with 007 and a dash before the event
            // name.
            if (string.IsNullOrWhiteSpace(savePath))
            {
                var ev = _eventManagement.CurrentEvent
                         ?? (currentEventInfo != null ? _eventManagement.Repository?.GetById(currentEventInfo.LocalId) : null);
                if (ev is not null)
                    savePath = $@"C:\MyPhotoBooth\Photos\{ev.LocalId:000}-{ev.EventName}";
            }
        }

        // The video duration setting defaults to 5 seconds when it is unset.
        var captureTime = _settingsService.GetValue<int?>("VideoDuration") ?? 5;
        var captureDuration = TimeSpan.FromSeconds(captureTime);

        // Video hareket zamanlaması bağlıysa ve ölçülmüş süre varsa, oturum kaydının
        // süresi elle ayarlanan süre yerine ondan alınır.
        if (_serviceProvider.GetService(typeof(IVideoMotionTimingSource)) is IVideoMotionTimingSource motionTiming)
        {
            var measured = motionTiming.GetRecordDurationSeconds();
            // A measured duration that is null, zero or negative leaves the setting-based duration
            // in place.
            if (measured is > 0)
            {
                captureDuration = TimeSpan.FromSeconds(measured.Value);
                Trace.WriteLine($"[MOTIONTIME] oturum kayit suresi hareketten: {measured.Value:0.0} sn (elle ayar {captureTime} sn yok sayildi)");
            }
        }

        var leadFormOptions = _settingsService.GetValue<LeadCaptureDataEntry>("LeadFormData");
        var outPutFormat = sessionOutputFormat;

        // Ödeme sağlayıcısı seçenek vermezse ödemesiz varsayılanlar kullanılır
        var paymentOptions = PaymentProvider?.CreateOptions() ?? new SessionPaymentOptions
        {
            PaymentActive = false,
            Currency = "USD",
            CurrencySymbol = "$"
        };

        var newSession = new SessionResultEntity(
            outPutFormat, paymentOptions,
            new SessionDisclaimerOptions()
            {
                DisclamerExist = _settingsService.GetValue<bool>("Disclaimer")
            },
            new SessionLeadFormOptions()
            {
                LeadFormExist = _settingsService.GetValue<bool>("CaptureLeads"),
                TimingOption = _settingsService.GetValue<PageTimingOption>("CaptureLeadTiming"),
                LeadFormElements = leadFormOptions
            }, _eventManagement.CurrentEvent, captureDuration);
        newSession.SaveDirectory = savePath;
        // carried is true only when a payment provider exists and ApplyCarryOver returns true.
        var carried = PaymentProvider?.ApplyCarryOver(newSession) == true;

        // Reuse: when Start re-opens captured results, skip the disclaimer and lead form
        // and carry over an already submitted lead form.
        if (startCaptures is { Count: > 0 })
        {
            newSession.DisclaimerOptions.DisclamerExist = false;
            newSession.LeadFormOptions.LeadFormExist = false;
            if (_reusedLeadFormResults?.LeadFormSubmitted == true)
                newSession.SetLeadForm(new GalriVio.SessionManagementLibrary.Core.Models.Dto.SessionLeadFormResults
                {
                    LeadFormSubmitted = true,
                    LeadFormElements = _reusedLeadFormResults.LeadFormElements
                });
        }

        _sessionRepository.Insert(newSession);
        // The carry-over callback runs only after the session has been inserted.
        if (carried) PaymentProvider?.OnCarryOverSessionInserted(newSession);

        // Setting _sessionLocalId here means the resume and close passes exclude this session from
        // then on.
        _sessionLocalId = newSession.LocalId;

        SessionCreated?.Invoke(this, newSession);

        _currentSessionProcessor = new SessionProcessor(_serviceProvider, newSession);
        _currentSessionProcessor.ReuseCaptureResults = startCaptures;
        // Adding the processor to sessionProcessors lets the resume pass treat this session as
        // already tracked.
        sessionProcessors.Add(_currentSessionProcessor);

        _currentSessionProcessor.ResultRenderCompleted += _currentSessionProcessor_ResultRenderCompleted;
        _currentSessionProcessor.PreviewRenderCompleted += _currentSessionProcessor_PreviewRenderCompleted;
        _currentSessionProcessor.SessionEffectSelected += _currentSessionProcessor_EffectSelected;
        _currentSessionProcessor.SessionCompleted += _currentSessionProcessor_SessionCompleted;
        _currentSessionProcessor.SessionChanged += _currentSessionProcessor_SessionChanged;
        _currentSessionProcessor.SessionSyncedToCloud += _currentSessionProcessor_SessionSyncedToCloud;
        _currentSessionProcessor.SessionTemplateSelected += _currentSessionProcessor_SessionTemplateSelected;
        _currentSessionProcessor.CaptureFailed += _currentSessionProcessor_CaptureFailed;
        _currentSessionProcessor.CaptureRetryRequested += _currentSessionProcessor_CaptureRetryRequested;

        // If current event credit amount error than we need disable paid templates
        if (EventCreditsLimitEnabled)
        {
            if (GetTotalConsumedCreditForCurrentEvent() >= EventCreditsLimit)
                _templateService.SetCreditRequiredTemplates(false);
            else
                _templateService.SetCreditRequiredTemplates(true);
        }
        else
        {
            _templateService.SetCreditRequiredTemplates(true);
        }

        // The Photo and Video formats capture in Photo mode. Every other format falls to the
        // default branch and captures in Video mode.
        CaptureMode mode = CaptureMode.Photo;
        switch (sessionOutputFormat)
        {
            case SessionStartModeFormat.Photo:
                // A template is only chosen automatically when exactly one exists. With none or
                // several, the choice is left to later template selection.
                if (_templateService.PhotoCaptureTemplatesOfCurrentEvent.Count != 0)
                    if (_templateService.PhotoCaptureTemplatesOfCurrentEvent.Count == 1)
                        _currentSessionProcessor.SetTemplate(
                            _templateService.PhotoCaptureTemplatesOfCurrentEvent[0].Template);
                break;
            case SessionStartModeFormat.Video:
                if (_templateService.PhotoCaptureTemplatesOfCurrentEvent.Count != 0)
                    if (_templateService.PhotoCaptureTemplatesOfCurrentEvent.Count == 1)
                        _currentSessionProcessor.SetTemplate(
                            _templateService.PhotoCaptureTemplatesOfCurrentEvent[0].Template);

                // The Video format takes its photo template from the photo list. With no GIF
                // templates it sets GenerateNoGif, and with exactly one it uses that as the GIF
                // template.
                if (_templateService.VideoCaptureGifTemplatesOfCurrentEvent.Count == 0)
                {
                    _currentSession.GenerateNoGif = true;
                }
                else if (_templateService.VideoCaptureGifTemplatesOfCurrentEvent.Count == 1)
                {
                    var template = _templateService.VideoCaptureGifTemplatesOfCurrentEvent[0].Template;
                    _currentSessionProcessor.SetGifTemplate(template);
                }

                break;
            default:
                mode = CaptureMode.Video;

                if (_templateService.VideoCaptureGifTemplatesOfCurrentEvent.Count != 0)
                    if (_templateService.VideoCaptureGifTemplatesOfCurrentEvent.Count == 1)
                    {
                        var template = _templateService.VideoCaptureGifTemplatesOfCurrentEvent[0].Template;
                        _currentSessionProcessor.SetTemplate(template);
                        // The GIF render of a Gif session takes the same template, set as Video mode sets its GIF template.
                        if (sessionOutputFormat == SessionStartModeFormat.Gif)
                            _currentSessionProcessor.SetGifTemplate(template);
                    }

                // A video print template is set only when exactly one exists, and this is checked
                // independently of the GIF template count.
                if (_templateService.VideoPrintTemplatesOfCurrentEvent.Count == 1)
                {
                    var template = _templateService.VideoPrintTemplatesOfCurrentEvent[0].Template;
                    _currentSessionProcessor.SetVideoPrintTemplate(template);
                }

                break;
        }

        // Start new captures if capture system set well
        _ = Task.Run(
            async () =>
            {
                if (_captureService.HasSelectedCamera && _captureService.SelectedCamera != null)
                {
                    await _captureService.SelectedCamera!.SetModeAsync(mode);
                    await _captureService.SelectedCamera!.GetReadyForCaptureAsync();
                }
            });

        SessionChanged?.Invoke(this, _currentSession);
    }

    private void _currentSessionProcessor_EffectSelected(object sender, GalriVio.Client.SessionManagementLibrary.Data.Models.Entities.SessionResultEntity e)
    {
        SessionEffectSelected?.Invoke(sender, e);
    }

    private void _currentSessionProcessor_SessionTemplateSelected(object sender, TemplateLocalEntity e)
    {
        SessionTemplateSelected?.Invoke(sender, e);
    }

    private void _currentSessionProcessor_SessionSyncedToCloud(object sender, SessionResultEntity e)
    {
        // Events from processors that are not for the current session are dropped here, as in the
        // other forwarding handlers below.
        if (!IsEventForCurrentSession(e, nameof(SessionSyncedToCloud))) return;

        SessionSyncedToCloud?.Invoke(sender, e);
    }

    private void _currentSessionProcessor_SessionChanged(object sender, SessionResultEntity e)
    {
        if (!IsEventForCurrentSession(e, nameof(SessionChanged))) return;

        SessionChanged?.Invoke(sender, e);
    }

    private void _currentSessionProcessor_SessionCompleted(object sender, SessionResultEntity e)
    {
        LogSessionLifecycle("Processor.SessionCompleted", e, "sender=" + (sender?.GetType().Name ?? "null"));
        Trace.WriteLine($"[RENDERTIME] {DateTime.Now:HH:mm:ss.fff} session: TAMAMLANDI (sonuc ekrana hazir)");
        // The gallery refresh is requested before the current-session check, so sessions that are
        // no longer current still appear in the gallery. Only the SessionCompleted event is
        // filtered.
        RequestUpdateGalleryList(e.LocalId);

        if (!IsEventForCurrentSession(e, nameof(SessionCompleted))) return;

        SessionCompleted?.Invoke(sender, e);
    }

    private void _currentSessionProcessor_PreviewRenderCompleted(object sender, SessionResultEntity e)
    {
        if (!IsEventForCurrentSession(e, nameof(PreviewRenderCompleted))) return;

        PreviewRenderCompleted?.Invoke(sender, e);
    }

}
