using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CommonLibrary;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Data.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionManagerService : IReferenceOwner, System.ComponentModel.INotifyPropertyChanged, ISessionSyncHost, MediaTransformersBaseLibrary.Interfaces.ISessionJobBoard, TemplateManagementLibrary.Interfaces.ITemplateSelectionSession, IPaymentSession
    {
        #region public methods
        /// <summary>
        /// Null when the template or its layers are missing, so such templates are treated as
        /// allowed. Otherwise it returns the first layer feature the current license lacks.
        /// </summary>
        public string MissingPlanFeature(TemplateManagementLibrary.Models.Entities.TemplateLocalEntity template) =>
            template?.Layers == null ? null
            : MediaTransformersBaseLibrary.Services.LayerFeatureGate.FirstMissingFeature(
                template.Layers.Select(l => l.LayerType), LicenseManager);

        // Uygun sablonlarin tumu planin disindayken oturum baslamaz: foto akisinda
        // foto sablonlari, foto+GIF akisinda herhangi bir grup, diger akislarda
        // video sablonlari. Olculemezse kilitli sayilmaz.
        private bool IsEveryTemplatePlanLocked(SessionStartModeFormat format)
        {
            // An empty list never counts as locked, so an event without templates of that kind is
            // not blocked by this check.
            bool AllLocked(IReadOnlyCollection<TemplateManagementLibrary.Models.ViewModels.TemplateCurrentEventViewModel> list)
                => list.Count > 0 && list.All(x => MissingPlanFeature(x.Template) != null);

            try
            {
                return format switch
                {
                    SessionStartModeFormat.Photo =>
                        AllLocked(_templateService.PhotoCaptureTemplatesOfCurrentEvent),
                    SessionStartModeFormat.Gif =>
                        AllLocked(_templateService.PhotoCaptureTemplatesOfCurrentEvent)
                        || AllLocked(_templateService.VideoCaptureGifTemplatesOfCurrentEvent),
                    _ =>
                        AllLocked(_templateService.VideoCaptureGifTemplatesOfCurrentEvent)
                };
            }
            catch (Exception e)
            {
                // If the check throws, the session is allowed to start. A measurement failure
                // never blocks a customer.
                System.Diagnostics.Trace.WriteLine($"[FEATUREGATE] sablon kilidi olculemedi ({e.GetType().Name}) - oturum engellenmedi");
                return false;
            }
        }

        /// <summary>
        /// Dialog is fire-and-forget, using the same texts as the plan-lock message in
        /// SetTemplateByJuncId.
        /// </summary>
        private void ShowTemplatePlanLocked()
        {
            _ = _userNotifier.ShowDialogMessageAsync(
                UserDialogNotifierType.Warning,
                _localization.GetTranslation("BoothFeatureLockedSub", "Settings"),
                _localization.GetTranslation("BoothFeatureLockedTitle", "Settings"));
        }
        #region manage capture result
        /// <summary>
        /// localId is a template-event junction id, not a template id. Checks run in order: credit
        /// limit, plan feature, offline mode. A missing junction or template returns silently.
        /// </summary>
        public void SetTemplateByJuncId(int localId)
        {
            var junc = _templateService.TemplateEventJunctionRepository.GetById(localId);

            if (junc == null) return;

            var template = _templateService.TemplateRepository.GetById(junc.TemplateLocalId);
            if (template == null) return;

            // Old Legacy credit usage system
            if (EventCreditsLimitEnabled && GetTotalConsumedCreditForCurrentEvent() >= EventCreditsLimit)
            {
                // Credit templates are switched off as soon as the limit is reached, even when the
                // chosen template needs no credit and selection goes on.
                _templateService.SetCreditRequiredTemplates(false);
                if (template.IsRequiredCredits)
                {
                    _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Warning, $"Event Credit Limit Exceeded! Please contanct with the event owner.", "Event Credit Limit");
                    return;
                }
            }

            // Plan-tier ozellik kapisi: planin disindaki ozellikleri kullanan sablonlar secilemez.
            var missing = MissingPlanFeature(template);
            if (missing != null)
            {
                System.Diagnostics.Trace.WriteLine(
                    $"[FEATUREGATE] sablon secilmedi: templateId={template.LocalId} '{missing}' planda yok");
                _ = _userNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Warning,
                    _localization.GetTranslation("BoothFeatureLockedSub", "Settings"),
                    _localization.GetTranslation("BoothFeatureLockedTitle", "Settings"));
                return;
            }

            if (!_templateService.InternetRequiredTemplatesAllowed && template.IsRequiredInternet)
            {
                _ = _userNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Warning, $"Internet required operations are not allowed! Please contanct with the event owner.", "Offline Event Mode");
                return;
            }

            // Only one slot is filled, in this priority. If none is needed, the template is
            // ignored without notice.
            if (IsTemplateNeeded)
            {
                _currentSessionProcessor.SetTemplate(template);
            }
            else if (IsGifTemplateNeeded)
            {
                _currentSessionProcessor.SetGifTemplate(template);
            }
            else if (IsVideoPrintTemplateNeeded)
            {
                _currentSessionProcessor.SetVideoPrintTemplate(template);
            }
        }

        /// <summary>
        /// Assumes an active session. Without one, the property access throws.
        /// </summary>
        public void SetDisclaimerAccepted()
        {
            _currentSession.DisclamerAcceptedTime = DateTime.UtcNow;
            _sessionRepository.Update(_currentSession);
            SessionChanged?.Invoke(this, _currentSession);
        }

        public void SetPaymentFinishClicked()
        {
            _currentSession.PaymentResults.FinishButtonClicked = true;
            _sessionRepository.Update(_currentSession);
            SessionChanged?.Invoke(this, _currentSession);
        }

        public void SetLeadForm(LeadCaptureDataEntry LeadFormElements)
        {
            // The form's StandaloneLeadRows carry the first-class Name/Email/Phone (what
            // the operator table shows); the customer-filled answers would otherwise
            // replace LeadCaptureDataRows and drop them. Merge: filled answers + badge rows.
            var replaced = _currentSession.SubmitLeadFormKeepingBadge(LeadFormElements);
            // For example, 5 rows with 2 replaced logs survey=3 badge=2.
            if (replaced > 0)
                System.Diagnostics.Trace.WriteLine(
                    $"[LEADBADGE] anket cevaplari badge satirlariyla birlestirildi survey={LeadFormElements.Rows.Count - replaced} badge={replaced}");

            _sessionRepository.Update(_currentSession);
            _currentSessionProcessor.CheckSessionPreparationCompleted();
            SessionChanged?.Invoke(this, _currentSession);
        }

        /// <summary>
        /// Fuar akisi: secilen katilimcinin badge alan satirlarini oturuma yazar.
        /// participantRawJson ham olarak saklanir. Anket aciksa oturum anketi bekler;
        /// anket kapaliysa hazirlik hemen tamam sayilir.
        /// </summary>
        public void SetBadgeParticipant(LeadCaptureDataEntry badgeRows, string participantRawJson = null)
        {
            // With no session or no rows this is a no-op: nothing is saved and no event is raised.
            if (_currentSession == null || badgeRows?.Rows == null) return;

            // Only an explicit true means a survey is pending. A null or false setting treats the
            // survey as off.
            var surveyWaiting = _settingsService.GetValue<bool?>("CaptureLeads") == true;
            _currentSession.ApplyBadgeParticipant(badgeRows, participantRawJson, surveyWaiting);

            _sessionRepository.Update(_currentSession);
            System.Diagnostics.Trace.WriteLine(
                $"[LEADBADGE] oturuma yazildi session={_currentSession.LocalId} rows={badgeRows.Rows.Count} survey={(surveyWaiting ? "bekleniyor" : "kapali")}");
            // While a survey is pending, the preparation check is left to SetLeadForm once the
            // answers arrive.
            if (!surveyWaiting)
                _currentSessionProcessor?.CheckSessionPreparationCompleted();
            SessionChanged?.Invoke(this, _currentSession);
        }

        /// <summary>
        /// Always ends with updateUi true, whatever updateUi the caller passed to ClearSession,
        /// because this runs later from the close dialog's callback.
        /// </summary>
        private Func<Task> EndSessionFunc => async () => { EndSession(true); };

        /// <summary>Diagnostic only: tells whether ClearSession vs CompleteSession ran early vs user-driven.</summary>
        private static void LogSessionLifecycle(string phase, SessionResultEntity session, string note = null)
        {
            if (session == null)
                return;

            var msg = session.Message;
            // For example, a 200-character message becomes 157 characters plus "...", 160 in
            // total.
            if (!string.IsNullOrEmpty(msg) && msg.Length > 160)
                msg = msg.Substring(0, 157) + "...";
        }

        public async Task ClearSession(bool updateUi = true, bool timedOut = false)
        {
            // Even with no session, SessionCompleted is raised with null so listeners can leave
            // the session view.
            if (_currentSession == null)
            {
                LogSessionLifecycle("ClearSession", null, "no current session; raising SessionCompleted(null)");
                SessionCompleted?.Invoke(this, _currentSession);
                return;
            }

            LogSessionLifecycle("ClearSession.Start", _currentSession, $"updateUi={updateUi} timedOut={timedOut}");
            // False means a dialog is showing. Ending then happens only from its callback, so
            // nothing more is done here.
            if (await PromptConfirmPaymentRefundsAsync(timedOut, EndSessionFunc) == false)
            {
                LogSessionLifecycle("ClearSession.WaitingPaymentDialog", _currentSession, "end session runs from dialog callback if user confirms");
                return;
            }
            EndSession(updateUi);
        }

        public async Task<bool> CompleteSession(bool updateUi = true, bool timedOut = false)
        {
            if (_currentSession != null)
            {
                LogSessionLifecycle("CompleteSession.Start", _currentSession, $"updateUi={updateUi} timedOut={timedOut}");
                // The user-dialog path (manual "complete session" at checkout) calls us with a
                // callback that returns false if the user cancels — distinguish that from the
                // timeout path where the dialog never shows and we must run completion inline.
                bool callbackExecuted = false;
                // callbackExecuted turns true only after CompleteSessionInternal has finished
                // inside the callback. The dialog path returns whatever it holds once
                // CheckCloseDialogNecessary returns.
                Func<Task> CompleteFunc = async () =>
                {
                    await CompleteSessionInternal(updateUi);
                    callbackExecuted = true;
                };

                // True means no dialog was needed, so completion runs inline and reports success.
                if (await PromptConfirmPaymentRefundsAsync(timedOut, CompleteFunc))
                {
                    await CompleteSessionInternal(updateUi);
                    return true;
                }
                else
                {
                    LogSessionLifecycle("CompleteSession.DialogPath", _currentSession, $"callbackExecuted={callbackExecuted}");
                    return callbackExecuted;
                }
            }
            else
            {
                LogSessionLifecycle("CompleteSession", null, "no current session; return true");
                return true;
            }
        }

        private async Task CompleteSessionInternal(bool updateUi)
        {
            LogSessionLifecycle("CompleteSessionInternal.Begin", _currentSession, $"updateUi={updateUi}");
            // Stop camera live view if running. The session-completion async callback is the
            // last moment any session flow has a chance to issue native commands safely; if
            // live view kept running across the next session, EOS would still be holding the
            // previous session's MediaCaptureFolder open and the next download would land in
            // the old folder (visible to the operator as native images piling up in the wrong
            // per-session folder).
            if (_captureService?.SelectedCamera != null)
            {
                // Live view is stopped before any session references are dropped.
                await _captureService.SelectedCamera.StopLiveViewAsync();
            }
            //reset previous captures
            reusedCaptureResults = null;
            _reusedLeadFormResults = null;

            // Snapshot the current session before we clear the id
            var session = _currentSession;

            // Detach processor events and clear current processor/session references
            if (_currentSessionProcessor != null)
            {
                ClearProcessorEvents(_currentSessionProcessor);
            }
            // Cleared only after the snapshot above, so SessionCompleted still receives the
            // finished session.
            _sessionLocalId = null;
            _currentSessionProcessor = null;

            // This path neither marks nor saves the session. With updateUi false, listeners are
            // not told either.
            if (updateUi)
            {
                LogSessionLifecycle("CompleteSessionInternal.RaiseSessionCompleted", session, "user flow exit / Done / processing-branch clear");
                SessionCompleted?.Invoke(this, session);
            }
            else
            {
                LogSessionLifecycle("CompleteSessionInternal.SkipSessionCompleted", session, "updateUi=false");
            }
        }

        private void EndSession(bool updateUi)
        {
            if (_currentSession.ProcessStatus >= SessionProcessStatus.ProcessingStarted)
            {
                LogSessionLifecycle("EndSession.RouteToCompleteSession", _currentSession, $"processStatus={_currentSession.ProcessStatus} (processing started — CompleteSession path)");
            }
            else
            {
                LogSessionLifecycle("EndSession.CancelBackground", _currentSession, $"processStatus={_currentSession.ProcessStatus} updateUi={updateUi}");
            }
            // Once processing has started, the session is completed rather than cancelled, so its
            // result code is never overwritten with Canceled.
            if (_currentSession.ProcessStatus >= SessionProcessStatus.ProcessingStarted)
            {
                CompleteSession(updateUi);
                return;
            }

            // Cancel an in-flight QR payment's internet session too — otherwise the next
            // session's payment starts must wait for the old one to time out. No-op when
            // nothing is pending.
            PaymentProvider?.CancelPendingPayment();

            // Session and processor are captured before the fields are cleared. Later steps work
            // only on these locals, since _currentSession and _currentSessionProcessor are already
            // null by then.
            Task.Run(() =>
            {
                SessionResultEntity session = null;
                SessionProcessor processor = null;

                // If the session is already gone by the time this runs, nothing is persisted and
                // listeners receive SessionCompleted with null.
                if (_currentSession != null)
                {
                    session = _currentSession;
                    processor = _currentSessionProcessor;
                    //reused captures
                    reusedCaptureResults = null;
                    _reusedLeadFormResults = null;
                    //session
                    _sessionLocalId = null;
                    _currentSessionProcessor = null;
                }

                // Notify UI immediately so it transitions right away
                if (updateUi)
                {
                    // A listener's exception is swallowed so that the cancel result below is still
                    // persisted.
                    try
                    {
                        LogSessionLifecycle("EndSession.RaiseSessionCompleted.BeforeMarkAsCompleted", session, "cancel path (UI)");
                        SessionCompleted?.Invoke(this, session);
                    }
                    catch { }
                }

                // Persist completion (sync)
                if (session != null)
                {
                    // A camera failure keeps its CameraError code. Every other cancel is recorded
                    // as Canceled.
                    if (session.ResultCode == SessionResultCode.CameraError)
                        session.MarkAsCompleted(SessionResultCode.CameraError, $"Camera Error");
                    else
                        session.MarkAsCompleted(SessionResultCode.UserCanceled, $"User Canceled Session");
                    _sessionRepository.Update(session);
                    LogSessionLifecycle("EndSession.Persisted", session, "cancel path after MarkAsCompleted");
                }

                // Clean up processor subscriptions
                if (processor != null)
                {
                    // Events are detached from the captured processor. _currentSessionProcessor is
                    // already null at this point.
                    ClearProcessorEvents(processor);
                }

            });
        }
        #endregion

        /// <summary>
        /// Must mirror every handler attached to a processor. A handler left attached keeps a
        /// dropped processor calling into this service.
        /// </summary>
        private void ClearProcessorEvents(SessionProcessor SessionProcessor)
        {
            SessionProcessor.ResultRenderCompleted -= _currentSessionProcessor_ResultRenderCompleted;
            SessionProcessor.PreviewRenderCompleted -= _currentSessionProcessor_PreviewRenderCompleted;
            SessionProcessor.SessionCompleted -= _currentSessionProcessor_SessionCompleted;
            SessionProcessor.SessionChanged -= _currentSessionProcessor_SessionChanged;
            SessionProcessor.SessionSyncedToCloud -= _currentSessionProcessor_SessionSyncedToCloud;
            SessionProcessor.SessionTemplateSelected -= _currentSessionProcessor_SessionTemplateSelected;
            SessionProcessor.SessionEffectSelected -= _currentSessionProcessor_EffectSelected;
            SessionProcessor.CaptureFailed -= _currentSessionProcessor_CaptureFailed;
            SessionProcessor.CaptureRetryRequested -= _currentSessionProcessor_CaptureRetryRequested;
        }
        #region Capture Failed
        private async void _currentSessionProcessor_CaptureFailed(object sender, SessionResultEntity e)
        {
            // Waits one second, then closes on the UI thread. timedOut is false, so the
            // close-dialog check can still stop the close.
            await Task.Delay(1000);
            // Close session on the UI thread
            await _uiDispatcher.InvokeAsync(() =>
            {
                _ = ClearSession(true, false);
            });
        }

        private async void _currentSessionProcessor_CaptureRetryRequested(object sender, SessionResultEntity e)
        {
            // The camera and the last capture are reset before the UI is told about the retry.
            await ReCaptureLast();
            // Forward to UI
            await _uiDispatcher.InvokeAsync(() =>
            {
                CaptureRetryRequested?.Invoke(this, e);
            });
        }
        #endregion
        public void ReUseCaptures()
        {
            // Retake path: preserve previously captured results so they can be reused
            // by the next StartNewSession.
            // Guard against being invoked when no session is active.
            if (_currentSession != null)
            {
                ClearProcessorEvents(_currentSessionProcessor);

                // Only replace the captured-images snapshot when it's empty (first retake),
                // or when the new capture set has MORE entries than what we already hold.
                // Doing a bare Clone-assignment on every ReUseCaptures call is destructive
                // for multi-frame sessions: each successive retake would re-clone whatever
                // the new FIS produced and could overwrite the older retakes with
                // entries that lack their own captured frames.
                if (reusedCaptureResults == null)
                {
                    // Copies the list, not the entries, so later changes to captureResultEntities
                    // do not resize the snapshot. If 3 are held, a new set of 2 is ignored and a
                    // set of 4 replaces them.
                    reusedCaptureResults = captureResultEntities != null
                        ? new List<CaptureResultEntity>(captureResultEntities)
                        : new List<CaptureResultEntity>();
                }
                else if (captureResultEntities != null && captureResultEntities.Count > reusedCaptureResults.Count)
                {
                    reusedCaptureResults = new List<CaptureResultEntity>(captureResultEntities);
                }

                var CurrentSessionFormat = _currentSession.SessionStartFormat;

                // Lead answers carry over to the retake only if the form was actually submitted.
                _reusedLeadFormResults =
                    _currentSession.LeadFormResults?.LeadFormSubmitted == true
                        ? _currentSession.LeadFormResults
                        : null;
                // Capture handlers are detached before the processor reference is dropped, so the
                // reused entities no longer report to it.
                _currentSessionProcessor?.DetachCaptureEntityHandlers(reusedCaptureResults);
                _sessionLocalId = null;
                _currentSessionProcessor = null;

                // Uses the format read before the session fields were cleared.
                StartNewSession(CurrentSessionFormat, startCaptures: reusedCaptureResults);
            }
        }

        private void ForceTemplateSelectionAfterReuse()
        {
            if (_currentSession == null) return;

            // Clear the stored template id so the new processor hits IsTemplateNeeded=true
            // and prompts the shopper to pick a template again.
            if (_currentSession.SelectedTemplateLocalId.HasValue)
            {
                // Saved only when an id was actually set, so repeated calls do not write again.
                _currentSession.SelectedTemplateLocalId = null;
                _sessionRepository.Update(_currentSession);
            }

            // Drop any cached preview/result renders that may rely on the previous template.
            if (_currentSessionProcessor != null)
            {
                _currentSessionProcessor.ClearCachedCaptures();
            }

            SessionChanged?.Invoke(this, _currentSession);
        }

        public async Task CaptureAsync()
        {
            // Recorded before the capture starts, so ReCaptureLast and AcceptCapture still point
            // at this entry even if the capture fails.
            lastCapturedEntity = CaptureResultToComplete;
            await _captureService.CaptureAsync(CaptureResultToComplete);
        }

        /// <summary>
        /// Completes the current pending capture from a library-selected media
        /// (a prepared IMAGE capture). Returns false when there is no pending
        /// capture — the normal forward capture flow ended.
        /// Used by the upload debug preset: the debug media lands into the
        /// library, then media-select assigns it here.
        /// </summary>
        public bool CompleteCurrentCaptureFromMedia(GalriVio.Client.FileManagementLibrary.Models.Entities.MediaLocalEntity media)
        {
            // Read once into a local because CaptureResultToComplete is recomputed on each access.
            var nextCapture = CaptureResultToComplete;
            if (nextCapture == null) return false;

            lastCapturedEntity = nextCapture;
            return _captureService.CompleteCaptureFromMedia(nextCapture, media);
        }

        /// <summary>
        /// Index of the capture that is being completed right now (-1 when no
        /// capture is pending).
        /// </summary>
        public int CurrentCaptureIndex
        {
            get
            {
                var current = CaptureResultToComplete;
                // Also -1 when the pending capture is not in the list, since IndexOf reports a
                // miss the same way.
                return current != null && captureResultEntities != null
                    ? captureResultEntities.IndexOf(current)
                    : -1;
            }
        }

        /// <summary>
        /// 0 when no capture list exists.
        /// </summary>
        public int RequestedCaptureCount => captureResultEntities?.Count ?? 0;

        public async Task ReCaptureLast()
        {
            // Ensure the camera comes back to live view BEFORE we kick off the next capture.
            var camera = _captureService?.SelectedCamera;
            if (camera != null)
            {
                try { await camera.StartLiveViewAsync(); }
                catch { /* best-effort; some cameras (DSLR) ignore this */ }
            }

            // The preview-preparation flag is reset so the preview is prepared again. This relies
            // on lastCapturedEntity having been set by CaptureAsync or
            // CompleteCurrentCaptureFromMedia.
            _currentSession.LoadingPreviewImagePrepareStarted = false;
            _sessionRepository.Update(_currentSession);
            lastCapturedEntity.ClearCapture();
            _captureResultRepository.Update(lastCapturedEntity);
            SessionChanged?.Invoke(this, _currentSession);
        }

        public void AcceptCapture()
        {
            try
            {
                if (lastCapturedEntity == null)
                    return;

                // Prefer all Finalized captures that haven't been accepted yet — multi-frame
                // sessions hold N silent captures and the session is only complete when all of
                // them are accepted, so flag them all (not just the most recent).
                var finalizedCaptures = _currentSessionProcessor?.captureResultEntities?
                    .Where(x => x.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted && !x.CaptureApproved)
                    .ToList();

                // Finalized or later and not yet approved. Multi-frame sessions approve them all
                // in one pass.
                if (finalizedCaptures != null && finalizedCaptures.Count > 0)
                {
                    foreach (var capture in finalizedCaptures)
                    {
                        capture.ApproveCaptureImage();
                        _captureResultRepository.Update(capture);
                    }
                }
                else
                {
                    // Fallback: nothing already finalized — approve the single last capture.
                    lastCapturedEntity.ApproveCaptureImage();
                    _captureResultRepository.Update(lastCapturedEntity);
                }
                // The session moves to ProcessingStarted even on the fallback path. From then on,
                // EndSession routes to CompleteSession instead of cancelling.
                _currentSession.ProcessStatus = SessionProcessStatus.ProcessingStarted;
                _sessionRepository.Update(_currentSession);
                _currentSessionProcessor?.CheckSessionPreparationCompleted();
                SessionChanged?.Invoke(this, _currentSession);
            }
            catch { }
        }

        /// <summary>Persist payment-related session fields; raises SessionChanged only when requested and only for the current session. Called from CheckoutService instead of writing to the repository directly so the invariant lives in one place.</summary>
        public void SavePaymentState(Data.Models.Entities.SessionResultEntity session, bool raiseSessionChanged)
        {
            // Any session is always saved. Only the event is limited to the current one.
            _sessionRepository.Update(session);
            // Scope SessionChanged to the current session only. CheckoutService can
            // still hold references to prior sessions (paid + still pendingFinalize),
            // and firing SessionChanged from one of those updates would push the
            // result view into showing a STALE session's completed-result data.
            if (raiseSessionChanged && _currentSession != null && _currentSession.LocalId == session.LocalId)
            {
                SessionChanged?.Invoke(this, session);
            }
        }

        public void ApplyPaymentResult(Data.Models.Entities.SessionResultEntity session, bool paid)
        {
            // CheckoutService has already mutated session.PaymentResults (and the legacy
            // PaymentStatus shim). This method just persists, notifies, and re-runs the
            // downstream UI hooks.
            if (paid)
            {
                // Only a paid result is forwarded to the processor. An unpaid one is still saved,
                // and auto-print is still evaluated.
                _currentSessionProcessor?.PaymentStatusUpdated(session.PaymentResults);
            }

            _sessionRepository.Update(session);
            // Runs for whichever session was passed in, not only the current one.
            ManageAutoPrint();
            if (_currentSession != null && _currentSession.LocalId == session.LocalId)
            {
                SessionChanged?.Invoke(this, session);
            }
        }
        // Template.OutputSize (kalıcı json alanı) oturumun seçili şablonundan çözülür.
        // null → beyan yok (session/bilgi yolları template çözemiyorsa) — legacy davranışı.
        public GalriVio.PrintLibrary.Core.Models.DeclaredPrintSize GetDeclaredPrintSize(int? selectedTemplateLocalId)
        {
            // Sablon henuz secilmemisse (session basi, bilgi butonu) null doner.
            if (selectedTemplateLocalId == null || selectedTemplateLocalId.Value <= 0)
                return null;

            var tpl = _templateService?.TemplateRepository?.GetById(selectedTemplateLocalId.Value);
            var size = tpl?.OutputSize;
            // Zero or negative dimensions count as undeclared. A 1200x1800 output gives SizeName
            // "1200x1800".
            if (size == null || size.Width <= 0 || size.Height <= 0)
                return null;

            return new GalriVio.PrintLibrary.Core.Models.DeclaredPrintSize
            {
                WidthPx = size.Width,
                HeightPx = size.Height,
                SizeName = $"{size.Width}x{size.Height}"
            };
        }

        public GalriVio.PrintLibrary.Core.Models.DeclaredPrintSize GetCurrentDeclaredPrintSize()
            => GetDeclaredPrintSize(_currentSession?.SelectedTemplateLocalId);

        /// <summary>
        /// 2 inc kesim: secili sablonun ayarindan cozulur.
        /// </summary>
        public bool GetUse2InchCut(int? selectedTemplateLocalId)
        {
            // No template selected means no 2-inch cut.
            if (selectedTemplateLocalId == null || selectedTemplateLocalId.Value <= 0)
                return false;

            var tpl = _templateService?.TemplateRepository?.GetById(selectedTemplateLocalId.Value);
            return tpl?.Use2InchCut == true;
        }

        public bool GetCurrentUse2InchCut() => GetUse2InchCut(_currentSession?.SelectedTemplateLocalId);

        // Yalnız en az 2.5:1 oranlı (strip) şablonlar dikkate alınır.
        private static bool IsStripTemplate(TemplateManagementLibrary.Models.Entities.TemplateLocalEntity template)
        {
            var size = template?.OutputSize;
            if (size == null || size.Width <= 0 || size.Height <= 0)
                return false;
            // Orientation does not matter. 600x1800 gives 1800 >= 1500, a strip, while 1200x1800
            // gives 1800 < 3000, not a strip.
            var w = Math.Max(size.Width, size.Height);
            var h = Math.Min(size.Width, size.Height);
            return (double)w >= (double)h * 2.5d;
        }

        public bool GetCombineTwoUp(int? selectedTemplateLocalId)
        {
            if (selectedTemplateLocalId == null || selectedTemplateLocalId.Value <= 0) return false;
            var tpl = _templateService?.TemplateRepository?.GetById(selectedTemplateLocalId.Value);
            // Both the template flag and a strip shape are required. A flagged template of any
            // other shape returns false.
            return tpl?.CombineTwoUpToFourBySix == true && IsStripTemplate(tpl);
        }

        public bool GetCurrentCombineTwoUp() => GetCombineTwoUp(_currentSession?.SelectedTemplateLocalId);

        public bool GetPrintTwoAtOnce(int? selectedTemplateLocalId)
        {
            if (selectedTemplateLocalId == null || selectedTemplateLocalId.Value <= 0) return false;
            var tpl = _templateService?.TemplateRepository?.GetById(selectedTemplateLocalId.Value);
            // Same rule as two-up combining: the flag counts only on strip templates.
            return tpl?.PrintTwoAtOnce == true && IsStripTemplate(tpl);
        }

        public bool GetCurrentPrintTwoAtOnce() => GetPrintTwoAtOnce(_currentSession?.SelectedTemplateLocalId);
        #endregion
    }
}
