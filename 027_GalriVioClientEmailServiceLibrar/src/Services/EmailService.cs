/*
 * Turns email settings into a send request, validates it, stores an email result row through the
 * repository and then links that row to the cloud ids of its session, event and chosen media as
 * each one syncs. The row's status moves from Initialized to SessionResultSet to ReadyToStart as
 * those links arrive. Some links are made later by self-removing event handlers that change the
 * same entity object. Media resolution is serialized by one lock, so the sync handlers and
 * TryRecoverStalledEmail cannot both resolve the same row at once. Rows that stall waiting for
 * media can be resolved later through TryRecoverStalledEmail.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.EmailServiceLibrary.Interfaces;
using GalriVio.Client.EmailServiceLibrary.Models.Entities;
using GalriVio.Client.EmailServiceLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.EmailServiceLibrary.Core.Helpers;
using GalriVio.EmailServiceLibrary.Core.Models.Api;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriVio.Client.EmailServiceLibrary.Services;

public class EmailService
{
    public EmailService(EmailResultRepository emailResultRepository, EventManagementService eventManagementService, ImageProcessorLocalService imageService, IVideoProcessorService videoService,
                        IUserDialogNotifier userDialogNotifier, ISettingsService settingsService, ILocalizationService localization, SessionRepository sessionRepository, IUiDispatcher uiDispatcher,
                        IGmailOAuthService? gmailOAuthService = null, IOutlookOAuthService? outlookOAuthService = null)
    {
        _uiDispatcher = uiDispatcher;
        _emailResultRepository = emailResultRepository;
        _eventManagementService = eventManagementService;
        _imageService = imageService;
        _videoService = videoService;
        _userDialogNotifier = userDialogNotifier;
        _settingsService = settingsService;
        _localization = localization;
        _sessionRepository = sessionRepository;
        _gmailOAuthService = gmailOAuthService;
        _outlookOAuthService = outlookOAuthService;
    }

    /// <summary>
    /// Returns the same repository instance that the service itself uses for every insert, update
    /// and delete below.
    /// </summary>
    public EmailResultRepository Repository => _emailResultRepository;

    /// <summary>
    /// Maps a settings-stored provider name to the provider enum.
    /// Anything other than "Gmail" or "Outlook" is treated as SMTP.
    /// </summary>
    public static EmailProvider ParseProvider(string? providerName)
    {
        // A string switch matches exactly and is case-sensitive, so "gmail", "Smtp" or null all
        // fall to the SMTP branch.
        return providerName switch
        {
            "Gmail" => EmailProvider.Gmail,
            "Outlook" => EmailProvider.Outlook,
            _ => EmailProvider.Smtp,
        };
    }

    /// <summary>
    /// Reads every value from settings each time it is called, so a settings change affects the
    /// next request. For OAuth providers it also awaits a fresh access token.
    /// </summary>
    public async Task<EmailSendRequest> BuildEmailRequestAsync(string toEmailAddress)
    {
        // A missing setting (null) defaults to Gmail. An empty string is not null, so it passes
        // through and becomes Smtp.
        EmailProvider provider = ParseProvider(_settingsService.GetValue<string>("EmailProvider") ?? "Gmail");

        EmailSendRequest request = new EmailSendRequest
        {
            Provider = provider,
            SenderName = _settingsService.GetValue<string>("SenderDisplayName"),
            EmailSubject = _settingsService.GetValue<string>("EmailSubject"),
            HtmlContent = _settingsService.GetValue<string>("EmailTemplate"),
            ToEmailAddress = toEmailAddress,
            SendMediaAsAttachment = _settingsService.GetValue<bool>("EmailSendAsAttachment")
        };

        switch (provider)
        {
            case EmailProvider.Gmail:
                request.SenderEmailAddress = _settingsService.GetValue<string>("GmailOAuth_Email");
                // With no Gmail OAuth service registered the token stays null, and
                // GenerateEmailResult later rejects the request with OAuthAccessTokenMissing.
                request.AccessToken = _gmailOAuthService is null ? null : await _gmailOAuthService.GetAccessTokenAsync();
                break;

            case EmailProvider.Outlook:
                request.SenderEmailAddress = _settingsService.GetValue<string>("OutlookOAuth_Email");
                request.AccessToken = _outlookOAuthService is null ? null : await _outlookOAuthService.GetAccessTokenAsync();
                break;

            case EmailProvider.Smtp:
            default:
                request.SenderEmailAddress = _settingsService.GetValue<string>("SenderEmailAddress");
                string? username = _settingsService.GetValue<string>("SmtpUsername");
                request.SmtpUsername = string.IsNullOrWhiteSpace(username) ? request.SenderEmailAddress : username;
                request.SmtpPassword = _settingsService.GetValue<string>("SmtpPassword");
                request.SmtpHost = _settingsService.GetValue<string>("SenderEmailHost");
                request.SmtpPort = _settingsService.GetValue<int>("SenderEmailPort");
                break;
        }

        return request;
    }

    /// <summary>
    /// Runs the checks in this order: provider credentials, then sender address, then recipient
    /// address. The first failure returns a completed error entity without calling Insert. If all
    /// checks pass, a row is inserted and linked to its session or event. Only the path without a
    /// session sets ReadyToStart here and attaches the completion dialog handler.
    /// </summary>
    public EmailResultLocalEntity GenerateEmailResult(EmailSendRequest request, SessionResultEntity? sessionResult = null, SessionResultMediaInfo? selectedMedia = null)
    {
        EmailResultLocalEntity entity = new EmailResultLocalEntity();

        // OAuth providers require a connected account; SMTP requires host + password.
        if (request.Provider == EmailProvider.Gmail || request.Provider == EmailProvider.Outlook)
        {
            if (string.IsNullOrWhiteSpace(request.AccessToken))
            {
                entity = Repository.SetAsCompleted(new EmailResultLocalEntity
                {
                    Request = request,
                    Status = EmailResultLocalStatus.Completed,
                    ResultCode = EmailResultCode.OAuthAccessTokenMissing,
                    Message = "OAuth access token is missing. Please reconnect your account."
                });
                return entity;
            }
        }
        else if (request.Provider == EmailProvider.Smtp)
        {
            // Only host and password are required here. An empty username already fell back to the
            // sender address when the request was built.
            if (string.IsNullOrWhiteSpace(request.SmtpHost) || string.IsNullOrWhiteSpace(request.SmtpPassword))
            {
                entity = Repository.SetAsCompleted(new EmailResultLocalEntity
                {
                    Request = request,
                    Status = EmailResultLocalStatus.Completed,
                    ResultCode = EmailResultCode.UnknownGeneralError,
                    Message = "SMTP configuration is incomplete."
                });
                return entity;
            }
        }

        // This check covers every provider, so a Gmail request with a valid token but an empty
        // GmailOAuth_Email setting still fails here.
        if (string.IsNullOrWhiteSpace(request.SenderEmailAddress) || !EmailHelper.IsValidEmail(request.SenderEmailAddress))
        {
            entity = Repository.SetAsCompleted(new EmailResultLocalEntity
            {
                Request = request,
                Status = EmailResultLocalStatus.Completed,
                ResultCode = EmailResultCode.InvalidSenderEmailAddress,
                Message = "Invalid sender email address."
            });
            return entity;
        }

        // Check if the to email address is valid
        if (string.IsNullOrWhiteSpace(request.ToEmailAddress) || !EmailHelper.IsValidEmail(request.ToEmailAddress))
        {
            entity = Repository.SetAsCompleted(new EmailResultLocalEntity
            {
                Request = request,
                Status = EmailResultLocalStatus.Completed,
                ResultCode = EmailResultCode.InvalidToEmailAddress,
                Message = "Invalid to email address."
            });
            return entity;
        }

        // The session's event ids come first. When the session has no local event id, or there is
        // no session, the current event is used instead. If there is no current event, both ids
        // stay as the session gave them.
        int? eventLocalId = sessionResult?.EventLocalId;
        string? eventCloudId = sessionResult?.EventCloudId;

        if (eventLocalId is null)
        {
            EventLocalEntity? currentEvent = _eventManagementService.CurrentEvent;
            if (currentEvent is not null)
            {
                eventLocalId = currentEvent.LocalId;
                eventCloudId = currentEvent.CloudId;
            }
        }

        entity = new EmailResultLocalEntity
        {
            SessionResultLocalId = sessionResult?.LocalId,
            SessionResultCloudId = sessionResult?.CloudId,
            SelectedMediaLocalId = IsSessionStillProcessing(sessionResult) ? 0 : selectedMedia?.LocalId ?? 0,
            EventLocalId = eventLocalId,
            EventCloudId = eventCloudId,
            Status = EmailResultLocalStatus.Initialized,
            Request = request,
        };

        // Later steps work on the object the repository returns, not on the one built above.
        RepositoryResponse<EmailResultLocalEntity> response = _emailResultRepository.Insert(entity);
        entity = response.ResponseObject;

        // On the session path the status is not set to ReadyToStart here. It advances only when
        // AttachSessionToEmailResult and UpdateMediaUrlCore link the session and its media.
        if (sessionResult is not null)
        {
            AttachSessionToEmailResult(sessionResult, entity);
            if (!entity.IsEventCloudObjectExist && entity.EventLocalId is not null)
            {
                EventLocalEntity? eventLocalEntity = _eventManagementService.Repository.GetById(entity.EventLocalId.Value);
                if (eventLocalEntity is not null)
                {
                    AttachEventToEmailResult(eventLocalEntity, entity);
                }
            }

            return entity;
        }

        // Without a session the row is ready as soon as it is inserted. The event cloud id may
        // still be filled in later by a sync handler.
        if (entity.EventLocalId is not null && !entity.IsEventCloudObjectExist)
        {
            EventLocalEntity? eventLocalEntity = _eventManagementService.Repository.GetById(entity.EventLocalId.Value);
            if (eventLocalEntity is not null)
            {
                AttachEventToEmailResult(eventLocalEntity, entity);
            }
        }

        entity.Status = EmailResultLocalStatus.ReadyToStart;
        // The handler variable is declared as null first so the lambda can refer to itself and
        // unsubscribe after the dialog has been awaited.
        EventHandler? onEmailCompleted = null;
        onEmailCompleted = async (sender, _) =>
        {
            if (sender is not EmailResultLocalEntity completedEmail)
            {
                return;
            }

            await EmailCompleted(completedEmail);
            entity.EmailCompleted -= onEmailCompleted;
        };
        entity.EmailCompleted += onEmailCompleted;

        Repository.Update(entity);
        return entity;
    }

    /// <summary>
    /// Shows the result dialog on the UI dispatcher. Only EmailSuccessfullyQueued counts as
    /// success; every other code, including Null, shows an error dialog.
    /// </summary>
    private async Task EmailCompleted(EmailResultLocalEntity email)
    {
        await _uiDispatcher.InvokeAsync(async () =>
        {
            if (email.ResultCode == EmailResultCode.EmailSuccessfullyQueued)
            {
                await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Success,
                    _localization.GetTranslation("EmailSentMessage", "Settings"),
                    _localization.GetTranslation("EmailSentTitle", "Settings"),
                    "OK");
            }
            else
            {
                string resultCodeString = email.ResultCode.ToString();
                string localizedCode = email.ResultCode == EmailResultCode.Null
                    ? resultCodeString
                    : _localization.GetTranslation(resultCodeString, "Settings");

                // A translation equal to its key is taken to mean no translation exists. For
                // example, InvalidToEmailAddress with no entry shows the stored message "Invalid
                // to email address.", or the code name if that message is blank.
                string errorContent = string.Equals(localizedCode, resultCodeString, StringComparison.Ordinal)
                    ? (string.IsNullOrWhiteSpace(email.Message) ? resultCodeString : email.Message)
                    : localizedCode;

                string errorTitle = _localization.GetTranslation("EmailSendFailedTitle", "Settings");
                // The same key-equals-result test gives the title a plain "Email" fallback when no
                // translation exists.
                if (string.Equals(errorTitle, "EmailSendFailedTitle", StringComparison.Ordinal))
                {
                    errorTitle = "Email";
                }

                await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, errorContent, errorTitle, "OK");
            }
        });
    }

    /// <summary>
    /// Sets SessionResultSet right away if the session already exists in the cloud. Otherwise it
    /// waits for the session's SyncCompleted event. Either way it then starts media resolution. The
    /// telemetry flag records which of the two paths ran.
    /// </summary>
    private void AttachSessionToEmailResult(SessionResultEntity sessionResult, EmailResultLocalEntity emailResult)
    {
        if (sessionResult.IsCloudObjectExist)
        {
            emailResult.SessionResultCloudId = sessionResult.CloudId;
            emailResult.Status = EmailResultLocalStatus.SessionResultSet;
            Repository.Update(emailResult);
            EmailTelemetry.Stage(emailResult, "session_ready", ("waited_for_session", false));

            AttachSessionResultMediaSync(sessionResult, emailResult);
        }
        else
        {
            EventHandler? onSyncCompleted = null;
            onSyncCompleted = (sender, _) =>
            {
                SessionResultEntity? sessionResultEntity = sender as SessionResultEntity;

                // A sender that is not a SessionResultEntity still advances the status, with an
                // empty cloud id. The handler unsubscribes only when the sender has that type.
                emailResult.SessionResultCloudId = sessionResultEntity?.CloudId ?? "";
                emailResult.Status = EmailResultLocalStatus.SessionResultSet;
                Repository.Update(emailResult);
                EmailTelemetry.Stage(emailResult, "session_ready", ("waited_for_session", true));

                if (sessionResultEntity is not null)
                {
                    AttachSessionResultMediaSync(sessionResultEntity, emailResult);
                    sessionResultEntity.SyncCompleted -= onSyncCompleted;
                }
            };
            sessionResult.SyncCompleted += onSyncCompleted;
        }
    }

    /// <summary>
    /// True only while the row is Initialized or SessionResultSet. Once a row is ReadyToStart,
    /// every media-resolution path leaves it alone.
    /// </summary>
    private static bool IsAwaitingMedia(EmailResultLocalEntity emailResult) =>
        emailResult.Status == EmailResultLocalStatus.Initialized || emailResult.Status == EmailResultLocalStatus.SessionResultSet;

    /// <summary>
    /// Tries once at once. If that fails, it retries on every ResultMediaSyncCompleted event from
    /// the session until a try succeeds or the row stops awaiting media, for example because
    /// recovery already resolved it.
    /// </summary>
    private void AttachSessionResultMediaSync(SessionResultEntity sessionResult, EmailResultLocalEntity emailResult)
    {
        // Refresh the session from the DB before resolving the chosen media.
        bool TryResolveMedia()
        {
            // Reloading by LocalId picks up media rows and cloud ids written since the in-memory
            // session was loaded. If the lookup returns null, the in-memory object is used.
            SessionResultEntity refreshed = _sessionRepository.GetById(sessionResult.LocalId) ?? sessionResult;
            return UpdateMediaUrl(refreshed, emailResult);
        }

        if (TryResolveMedia())
        {
            return;
        }

        // Otherwise wait for the session's media uploads and try again each time one completes.
        EventHandler<MediaType>? onMediaSyncCompleted = null;
        onMediaSyncCompleted = (sender, _) =>
        {
            SessionResultEntity? session = sender as SessionResultEntity;
            if (session is null)
            {
                return;
            }

            // Stop listening once the media is resolved or the email no longer awaits media.
            if (TryResolveMedia() || !IsAwaitingMedia(emailResult))
            {
                session.ResultMediaSyncCompleted -= onMediaSyncCompleted;
            }
        };
        sessionResult.ResultMediaSyncCompleted += onMediaSyncCompleted;
    }

    /// <summary>Resolves the chosen media for a specific session. Only one thread at a time,
    /// serialized by <see cref="_mediaResolveGate"/>.</summary>
    private bool UpdateMediaUrl(SessionResultEntity sessionResult, EmailResultLocalEntity emailResult, bool relaxToAnySyncedMedia = false, bool fromQueue = false)
    {
        // The IsAwaitingMedia check and the ReadyToStart write in the core happen under this one
        // lock. So a sync handler and the recovery path cannot both pass the check for the same
        // row within one service instance.
        lock (_mediaResolveGate)
        {
            return UpdateMediaUrlCore(sessionResult, emailResult, relaxToAnySyncedMedia, fromQueue);
        }
    }

    /// <summary>
    /// A null session counts as not processing.
    /// </summary>
    private static bool IsSessionStillProcessing(SessionResultEntity? session) =>
        session is not null
        && (session.ProcessStatus == SessionProcessStatus.ProcessingStarted
            || session.ProcessStatus == SessionProcessStatus.Pending);

    /// <summary>
    /// In strict mode the session must have finished processing and be Synced, and the chosen media
    /// must already have a cloud id. In relaxed mode these checks are skipped and any uploaded
    /// media may stand in. It returns true only when it has written SelectedMediaCloudId and set
    /// ReadyToStart.
    /// </summary>
    private bool UpdateMediaUrlCore(SessionResultEntity sessionResult, EmailResultLocalEntity emailResult, bool relaxToAnySyncedMedia, bool fromQueue)
    {
        // Never touch a row that is no longer awaiting media.
        if (!IsAwaitingMedia(emailResult))
        {
            return false;
        }

        if (!relaxToAnySyncedMedia && IsSessionStillProcessing(sessionResult))
        {
            return false;
        }

        if (!relaxToAnySyncedMedia && sessionResult.CurrentSyncStatus != SyncStatus.Synced)
        {
            return false;
        }

        List<SessionResultMediaInfo>? medias = sessionResult.ResultMedias;
        if (medias is null || medias.Count == 0)
        {
            return false;
        }

        // Prefer the file the user chose; if that LocalId is missing from the list, fall back to
        // the last media on the session.
        SessionResultMediaInfo? selectedMediaInfo = null;
        bool substitutedSelection = false;
        // A LocalId of 0 means no choice was made, so the search is skipped and the last media is
        // used. The scan runs from newest to oldest. It rechecks the index against Count on each
        // pass and skips null elements through ?..
        if (emailResult.SelectedMediaLocalId > 0)
        {
            for (int i = medias.Count - 1; i >= 0; i--)
            {
                if (i < medias.Count && medias[i]?.LocalId == emailResult.SelectedMediaLocalId)
                {
                    selectedMediaInfo = medias[i];
                    break;
                }
            }
        }

        if (selectedMediaInfo is null)
        {
            int last = medias.Count - 1;
            if (last >= 0 && last < medias.Count)
            {
                selectedMediaInfo = medias[last];
            }
        }

        // Example: medias [A(cloud "a"), B(cloud "b"), C(no cloud)] with C chosen. Strict mode
        // returns false and keeps waiting. Relaxed mode scans back, picks B and marks the
        // selection as substituted.
        if (selectedMediaInfo is null || string.IsNullOrEmpty(selectedMediaInfo.CloudId))
        {
            // Recovery mode: hand off to the newest item that is actually uploaded (by local order).
            if (!relaxToAnySyncedMedia)
            {
                return false;
            }

            substitutedSelection = true;
            selectedMediaInfo = null;
            for (int i = medias.Count - 1; i >= 0; i--)
            {
                if (i < medias.Count && medias[i] is { } m && !string.IsNullOrEmpty(m.CloudId))
                {
                    selectedMediaInfo = m;
                    break;
                }
            }

            if (selectedMediaInfo is null)
            {
                return false;
            }
        }

        // After this update IsAwaitingMedia is false, so any later call for this row returns false
        // at the first check. Media handlers still subscribed then unsubscribe themselves.
        emailResult.SelectedMediaCloudId = selectedMediaInfo.CloudId;
        emailResult.Status = EmailResultLocalStatus.ReadyToStart;
        Repository.Update(emailResult);
        int idx = medias.Count - 1;
        // Compared by reference with the last list element, so this reports whether the resolved
        // item is the newest entry.
        bool isLastMedia = idx >= 0 && idx < medias.Count
                           && ReferenceEquals(medias[idx], selectedMediaInfo);
        EmailTelemetry.Stage(emailResult, "media_ready",
            ("via", relaxToAnySyncedMedia ? "recovery" : fromQueue ? "queue" : "normal"),
            ("substituted_media", substitutedSelection),
            ("media_count", medias.Count),
            ("media_is_last", isLastMedia),
            ("media_local_id", selectedMediaInfo.LocalId),
            ("media_type", selectedMediaInfo.MediaType.ToString()));
        return true;
    }

    /// <summary>Resolves a stalled email by the current media list of its session. After the wait
    /// timeout, substitutes the most recently synced item (see <see cref="UpdateMediaUrl"/>).</summary>
    public bool TryRecoverStalledEmail(EmailResultLocalEntity entity)
    {
        if (entity is null || entity.Deleted)
        {
            return false;
        }

        if (entity.Status != EmailResultLocalStatus.SessionResultSet)
        {
            return false;
        }

        if (!entity.SessionResultLocalId.HasValue)
        {
            return false;
        }

        DateTime age = entity.UpdatedTime > entity.GeneratedTime ? entity.UpdatedTime : entity.GeneratedTime;
        // A row with neither timestamp set cannot be aged, so it is not recovered.
        if (age == default)
        {
            return false;
        }

        TimeSpan sinceLastUpdate = DateTime.UtcNow - age;
        if (sinceLastUpdate > StalledEmailRecoveryMaxAge)
        {
            return false;
        }

        SessionResultEntity? sessionResult = _sessionRepository.GetById(entity.SessionResultLocalId.Value);
        if (sessionResult is null)
        {
            return false;
        }

        if (UpdateMediaUrl(sessionResult, entity, false, fromQueue: true))
        {
            return true;
        }

        if (sinceLastUpdate < SelectedMediaWaitTimeout)
        {
            return false;
        }

        return UpdateMediaUrl(sessionResult, entity, true);
    }

    /// <summary>
    /// Copies the event cloud id at once if the event already exists in the cloud. Otherwise it
    /// waits for the event's SyncCompleted. The handler only acts on, and only unsubscribes for, a
    /// sender of type EventLocalEntity.
    /// </summary>
    private void AttachEventToEmailResult(EventLocalEntity eventEntity, EmailResultLocalEntity emailResult)
    {
        if (eventEntity == null)
            return;

        if (eventEntity.IsCloudObjectExist)
        {
            emailResult.EventCloudId = eventEntity.CloudId;
            Repository.Update(emailResult);
        }
        else
        {
            EventHandler? onSyncCompleted = null;
            onSyncCompleted = (sender, _) =>
            {
                if (sender is not EventLocalEntity eventEntityUpdated)
                    return;

                emailResult.EventCloudId = eventEntityUpdated.CloudId;
                Repository.Update(emailResult);
                eventEntityUpdated.SyncCompleted -= onSyncCompleted;
            };
            eventEntity.SyncCompleted += onSyncCompleted;
        }
    }

    /// <summary>
    /// Deletes each email result stored for the event's LocalId, one repository call per row.
    /// </summary>
    public void DeleteEventData(EntityDbInfo entityDbInfo)
    {
        foreach (EmailResultLocalEntity emailResult in Repository.GetListByEventLocalId(entityDbInfo.LocalId))
        {
            Repository.Delete(emailResult);
        }
    }

    private IUiDispatcher _uiDispatcher;
    private readonly EmailResultRepository _emailResultRepository;
    private readonly EventManagementService _eventManagementService;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    private readonly IUserDialogNotifier _userDialogNotifier;
    private readonly ISettingsService _settingsService;
    private readonly ILocalizationService _localization;
    private readonly SessionRepository _sessionRepository;
    private readonly IGmailOAuthService? _gmailOAuthService;
    private readonly IOutlookOAuthService? _outlookOAuthService;

    /// <summary>
    /// The wait before TryRecoverStalledEmail may substitute any uploaded media for the chosen one.
    /// </summary>
    private static readonly TimeSpan SelectedMediaWaitTimeout = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Rows older than this are not recovered at all.
    /// </summary>
    private static readonly TimeSpan StalledEmailRecoveryMaxAge = TimeSpan.FromHours(24);

    /// <summary>
    /// One gate per service instance, shared by every UpdateMediaUrl call.
    /// </summary>
    private readonly object _mediaResolveGate = new();
}
