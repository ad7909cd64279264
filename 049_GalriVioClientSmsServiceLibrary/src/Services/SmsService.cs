/*
 * Turns SMS settings into send requests and creates the local SMS result records that
 * SmsResultCloudSyncService later sends. BuildSmsRequest reads the provider and credentials from
 * settings and lets a connected Twilio service supply the account values. GenerateSmsResult
 * validates the request and stores an already Completed record with an error code on the first
 * failure. Otherwise it inserts an Initialized record and links it to a session result and an
 * event. Because the session result, its media and the event may not have cloud ids yet, the code
 * subscribes to their sync events. It moves the record to ReadyToStart only when the session
 * result and its last media have cloud ids, or at once when there is no session result.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SmsServiceLibrary.Interfaces;
using GalriVio.Client.SmsServiceLibrary.Models.Entities;
using GalriVio.Client.SmsServiceLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.SmsServiceLibrary.Core.Helpers;
using GalriVio.SmsServiceLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.SmsServiceLibrary.Services;

public class SmsService
{
    #region private fields

        private IUiDispatcher _uiDispatcher;
        private readonly SmsResultRepository _smsResultRepository;
        private readonly EventManagementService _eventManagementService;
        private readonly ImageProcessorLocalService _imageService;
        private readonly IVideoProcessorService _videoService;
        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Optional; when null, BuildSmsRequest keeps the settings values and
        /// EnsureConnectedProviderLoadedAsync does nothing.
        /// </summary>
        private readonly ITwilioSmsService? _twilioSmsService;
    #endregion

    #region construction and destruction

    public SmsService(SmsResultRepository smsResultRepository,
                      EventManagementService eventManagementService,
                      ImageProcessorLocalService imageService,
                      IVideoProcessorService videoService,
                      IUserDialogNotifier userDialogNotifier,
                      ISettingsService settingsService,
                      IUiDispatcher uiDispatcher,
                      ITwilioSmsService? twilioSmsService = null)
    {
        _uiDispatcher = uiDispatcher;
        _smsResultRepository = smsResultRepository;
        _eventManagementService = eventManagementService;
        _imageService = imageService;
        _videoService = videoService;
        _userDialogNotifier = userDialogNotifier;
        _settingsService = settingsService;
        _twilioSmsService = twilioSmsService;
    }
    #endregion

    #region public properties

        public SmsResultRepository Repository => _smsResultRepository;
    #endregion

    #region public methods

        /// <summary>
        /// Loads stored credentials only when the Twilio service exists and is not yet connected;
        /// in every other case it returns an already completed task.
        /// </summary>
        public Task EnsureConnectedProviderLoadedAsync()
        {
            if (_twilioSmsService != null && !_twilioSmsService.IsConnected)
            {
                return _twilioSmsService.TryLoadStoredCredentialsAsync();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against the enum member names, so "Twilio" gives
        /// SmsProvider.Twilio but "twilio", an empty string or null all fall through to Custom.
        /// </summary>
        public static SmsProvider ParseProvider(string? providerName)
        {
            return providerName switch
            {
                nameof(SmsProvider.Twilio) => SmsProvider.Twilio,
                nameof(SmsProvider.Vonage) => SmsProvider.Vonage,
                nameof(SmsProvider.MessageBird) => SmsProvider.MessageBird,
                _ => SmsProvider.Custom
            };
        }

        public SmsSendRequest BuildSmsRequest(string toPhoneNumber, string message)
        {
            var selectedProviderName = _settingsService.GetValue<string>("SmsProvider");
            // A missing provider setting means Twilio, the provider the SMS tab shows when none is
            // saved. Without this default, ParseProvider(null) would select Custom.
            var provider = ParseProvider(selectedProviderName ?? nameof(SmsProvider.Twilio));
            var request = new SmsSendRequest
            {
                Provider = provider,
                SenderName = _settingsService.GetValue<string>("SmsSenderName"),
                SenderPhoneNumber = _settingsService.GetValue<string>("SmsSenderPhone"),
                ToPhoneNumber = toPhoneNumber,
                Message = message
            };

            // Twilio and Vonage both read the account id and auth key settings. MessageBird reads
            // only the access token, and Custom, the default branch, reads both the API base URL
            // and the access token.
            switch (provider)
            {
                case SmsProvider.Twilio:
                case SmsProvider.Vonage:
                    request.AccountSid = _settingsService.GetValue<string>("SmsAccountId");
                    request.AuthToken = _settingsService.GetValue<string>("SmsAuthKey");
                    break;
                case SmsProvider.MessageBird:
                    request.AccessToken = _settingsService.GetValue<string>("SmsAccessToken");
                    break;
                default:
                    request.ApiBaseUrl = _settingsService.GetValue<string>("SmsApiBaseUrl");
                    request.AccessToken = _settingsService.GetValue<string>("SmsAccessToken");
                    break;
            }

            // A blank or whitespace setting also counts as preferring Twilio. For example, a
            // stored value of "" is not caught by the null default above, so ParseProvider gives
            // Custom; if the Twilio service is connected, the block below still switches the
            // request to Twilio.
            bool preferConnectedTwilio = string.IsNullOrWhiteSpace(selectedProviderName) || provider == SmsProvider.Twilio;
            if (preferConnectedTwilio && _twilioSmsService?.IsConnected == true)
            {
                // The connected account replaces the provider, the account id, the auth token and
                // the sender number; SenderName and any Custom fields already set are left as they
                // are.
                request.Provider = SmsProvider.Twilio;
                request.AccountSid = _twilioSmsService.ConnectedAccountSid;
                request.AuthToken = _twilioSmsService.ConnectedAuthToken;
                request.SenderPhoneNumber = _twilioSmsService.ConnectedPhoneNumber;
            }

            return request;
        }

        /// <summary>
        /// The checks run in a fixed order: provider credentials, sender number, recipient number,
        /// then message. Only the first failure is reported. For example, a Twilio request with no
        /// auth token and an invalid recipient is stored with MissingProviderCredentials. Each
        /// failure is saved through SetAsCompleted and returned at once, so no session or event
        /// linking happens for it.
        /// </summary>
        public SmsResultLocalEntity GenerateSmsResult(SmsSendRequest request, SessionResultEntity? sessionResult = null)
        {
            var entity = new SmsResultLocalEntity();

            if (request.Provider == SmsProvider.Twilio || request.Provider == SmsProvider.Vonage)
            {
                if (string.IsNullOrWhiteSpace(request.AccountSid) || string.IsNullOrWhiteSpace(request.AuthToken))
                {
                    entity = Repository.SetAsCompleted(new SmsResultLocalEntity
                    { 
                        Request = request,
                        Status = SmsResultLocalStatus.Completed,
                        ResultCode = SmsResultCode.MissingProviderCredentials,
                        Message = "SMS provider credentials are missing."
                    });
                    return entity;
                }
            }
            else if (request.Provider == SmsProvider.MessageBird)
            {
                if (string.IsNullOrWhiteSpace(request.AccessToken))
                {
                    entity = Repository.SetAsCompleted(new SmsResultLocalEntity
                    { 
                        Request = request,
                        Status = SmsResultLocalStatus.Completed,
                        ResultCode = SmsResultCode.MissingAccessToken,
                        Message = "SMS access token is missing."
                    });
                    return entity;
                }
            }
            else if (request.Provider == SmsProvider.Custom && string.IsNullOrWhiteSpace(request.ApiBaseUrl))
            {
                entity = Repository.SetAsCompleted(new SmsResultLocalEntity
                { 
                    Request = request,
                    Status = SmsResultLocalStatus.Completed,
                    ResultCode = SmsResultCode.InvalidProviderConfiguration,
                    Message = "Custom SMS provider configuration is incomplete."
                });
                return entity;
            }

            if (string.IsNullOrWhiteSpace(request.SenderPhoneNumber) ||
                !SmsHelper.IsValidPhoneNumber(request.SenderPhoneNumber))
            {
                entity = Repository.SetAsCompleted(new SmsResultLocalEntity
                { 
                    Request = request,
                    Status = SmsResultLocalStatus.Completed,
                    ResultCode = SmsResultCode.InvalidSenderPhoneNumber,
                    Message = "Invalid sender phone number."
                });
                return entity;
            }

            if (string.IsNullOrWhiteSpace(request.ToPhoneNumber) ||
                !SmsHelper.IsValidPhoneNumber(request.ToPhoneNumber))
            {
                entity = Repository.SetAsCompleted(new SmsResultLocalEntity
                { 
                    Request = request,
                    Status = SmsResultLocalStatus.Completed,
                    ResultCode = SmsResultCode.InvalidToPhoneNumber,
                    Message = "Invalid recipient phone number."
                });
                return entity;
            }

            if (string.IsNullOrWhiteSpace(request.Message))
            {
                entity = Repository.SetAsCompleted(new SmsResultLocalEntity
                { 
                    Request = request,
                    Status = SmsResultLocalStatus.Completed,
                    ResultCode = SmsResultCode.InvalidMessage,
                    Message = "SMS message is empty."
                });
                return entity;
            }

            // The session result's event ids take priority. The current event is used only when
            // there is no session result or it has no local event id, and then both ids come from
            // the current event.
            int? smsEventLocalId = sessionResult?.EventLocalId;
            string? smsEventCloudId = sessionResult?.EventCloudId;
            if (!smsEventLocalId.HasValue)
            {
                var currentEvent = _eventManagementService.CurrentEvent;
                if (currentEvent != null)
                {
                    smsEventLocalId = currentEvent.LocalId;
                    smsEventCloudId = currentEvent.CloudId;
                }
            }

            entity = new SmsResultLocalEntity
            {
                SessionResultLocalId = sessionResult?.LocalId,
                SessionResultCloudId = sessionResult?.CloudId,
                EventLocalId = smsEventLocalId,
                EventCloudId = smsEventCloudId,
                Status = SmsResultLocalStatus.Initialized,
                Request = request
            };

            // The record is stored as Initialized, so the sync service's status check leaves it
            // alone until a later update moves it to ReadyToStart. From here on the instance
            // returned by the repository is used.
            RepositoryResponse<SmsResultLocalEntity> repo = _smsResultRepository.Insert(entity);
            entity = repo.ResponseObject;
            if (sessionResult != null)
            {
                AttachSessionToSmsResult(sessionResult, entity);
                // The event is looked up again only when the record still lacks an event cloud id;
                // linking the event never changes the status.
                if (!entity.IsEventCloudObjectExist && entity.EventLocalId.HasValue)
                {
                    var eventEntity = _eventManagementService.Repository.GetById(entity.EventLocalId.Value);
                    if (eventEntity != null)
                    {
                        AttachEventToSmsResult(eventEntity, entity);
                    }
                }
            }
            else
            {
                if (entity.EventLocalId.HasValue && !entity.IsEventCloudObjectExist)
                {
                    var eventEntity = _eventManagementService.Repository.GetById(entity.EventLocalId.Value);
                    if (eventEntity != null)
                    {
                        AttachEventToSmsResult(eventEntity, entity);
                    }
                }

                // Without a session result there is no media to wait for, so the record becomes
                // ReadyToStart straight away. The Update below saves that status.
                entity.Status = SmsResultLocalStatus.ReadyToStart;
                // Shows the result dialog once, then removes itself from the entity it was
                // attached to. Only results without a session result get this dialog.
                async void smsResult_SmsCompleted(object? sender, EventArgs e)
                {
                    if (sender is SmsResultLocalEntity sms)
                    {
                        await SmsCompleted(sms);
                        entity.SmsCompleted -= smsResult_SmsCompleted;
                    }
                }
                entity.SmsCompleted += smsResult_SmsCompleted;
                Repository.Update(entity);
            }

            return entity;
        }

        /// <summary>
        /// Runs on the UI dispatcher. Any result code other than Success shows an error dialog
        /// titled with that code, for example "SMS - InvalidMessage".
        /// </summary>
        private async Task SmsCompleted(SmsResultLocalEntity sms)
        {
            await _uiDispatcher.InvokeAsync(async () =>
                {
                    if (sms.ResultCode != SmsResultCode.Success)
                        await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, sms.Message, $"SMS - {sms.ResultCode}", "OK");
                    else
                        await _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Success, sms.Message, "SMS Sent!", "OK");
                });
        }

        /// <summary>
        /// Sets the session result's cloud id and the SessionResultSet status, then waits for
        /// media. If the session result has no cloud object yet, this is put off until its
        /// SyncCompleted event fires.
        /// </summary>
        private void AttachSessionToSmsResult(SessionResultEntity sessionResult, SmsResultLocalEntity smsResult)
        {
            if (sessionResult.IsCloudObjectExist)
            {
                smsResult.SessionResultCloudId = sessionResult.CloudId;
                smsResult.Status = SmsResultLocalStatus.SessionResultSet;
                Repository.Update(smsResult);
                AttachSessionResultMediaSync(sessionResult, smsResult);
            }
            else
            {
                void SessionResultEntity_SyncCompleted(object? sender, EventArgs e)
                {
                    // If the sender is not a SessionResultEntity the cloud id becomes an empty
                    // string, and the handler stays subscribed because the detach happens only
                    // inside the type check.
                    smsResult.SessionResultCloudId = (sender as SessionResultEntity)?.CloudId ?? "";
                    smsResult.Status = SmsResultLocalStatus.SessionResultSet;
                    Repository.Update(smsResult);
                    if (sender is SessionResultEntity sessionResult)
                    {
                        AttachSessionResultMediaSync(sessionResult, smsResult);
                        sessionResult.SyncCompleted -= SessionResultEntity_SyncCompleted; // detach
                    }
                }

                sessionResult.SyncCompleted += SessionResultEntity_SyncCompleted;
            }
        }

        private void AttachSessionResultMediaSync(SessionResultEntity sessionResult, SmsResultLocalEntity smsResult)
        {
            // When no media cloud id exists yet, readiness waits for the next media sync
            // notification. That handler removes itself once UpdateMediaUrl returns true.
            bool completed = UpdateMediaUrl(sessionResult, smsResult);
            if (!completed)
            {
                void ResultMediaSyncCompleted(object? sender, MediaType e)
                {
                    if (sender is SessionResultEntity sessionResult)
                    {
                        if (UpdateMediaUrl(sessionResult, smsResult))
                            sessionResult.ResultMediaSyncCompleted -= ResultMediaSyncCompleted; // detach
                    }
                }

                sessionResult.ResultMediaSyncCompleted += ResultMediaSyncCompleted;
            }
        }

        /// <summary>
        /// Readiness depends only on the last entry in ResultMedias. For example, with medias A
        /// (cloud id set) and B (no cloud id), the result is false until B has synced. On success
        /// it sets ReadyToStart and saves; it writes no URL to the SMS record.
        /// </summary>
        private bool UpdateMediaUrl(SessionResultEntity sessionResult, SmsResultLocalEntity smsResult)
        {
            if (sessionResult.ResultMedias != null && sessionResult.ResultMedias.Count > 0)
            {
                var lastMedia = sessionResult.ResultMedias.LastOrDefault();
                if (lastMedia != null && !string.IsNullOrEmpty(lastMedia.CloudId))
                {
                    smsResult.Status = SmsResultLocalStatus.ReadyToStart;
                    Repository.Update(smsResult);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only fills in the event cloud id, at once or after the event's first SyncCompleted. The
        /// handler ignores senders that are not an EventLocalEntity and then stays attached.
        /// </summary>
        private void AttachEventToSmsResult(EventLocalEntity? eventEntity, SmsResultLocalEntity smsResult)
        {
            if (eventEntity == null) return;

            if (eventEntity.IsCloudObjectExist)
            {
                smsResult.EventCloudId = eventEntity.CloudId;
                Repository.Update(smsResult);
            }
            else
            {
                void EventEntity_SyncCompleted(object? sender, EventArgs e)
                {
                    if (sender is not EventLocalEntity syncedEvent)
                        return;
                    smsResult.EventCloudId = syncedEvent.CloudId;
                    Repository.Update(smsResult);
                    syncedEvent.SyncCompleted -= EventEntity_SyncCompleted;
                }

                eventEntity.SyncCompleted += EventEntity_SyncCompleted;
            }
        }

        /// <summary>
        /// Deletes each SMS result whose local event id matches the given local id, one repository
        /// call per record.
        /// </summary>
        public void DeleteEventData(EntityDbInfo entityDbInfo)
        {
            foreach (var item in Repository.GetListByEventLocalId(entityDbInfo.LocalId))
            {
                Repository.Delete(item);
            }
        }
    #endregion
}
