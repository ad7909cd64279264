/*
 * Exposes email-sharing settings to a Blazor settings page, connects and disconnects Gmail and
 * Outlook through optional OAuth services, and sends a test email. Each bindable setter writes to
 * the settings service and logs telemetry only when the value actually changes. LoadSettings fills
 * the backing fields directly, bypassing those setters so nothing is re-saved or logged, then
 * raises one change notification for every property. A test send either finishes at once or waits
 * for the result's completion event, and a busy flag blocks overlapping sends until that result
 * arrives.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.EmailServiceLibrary.Interfaces;
using GalriVio.Client.EmailServiceLibrary.Models.Entities;
using GalriVio.Client.EmailServiceLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;

namespace GalriVio.Client.EmailServiceLibrary.UI.MAUI.Blazor.ViewModels
{
    /// <summary>
    /// ViewModel for managing email sharing settings and testing.
    /// </summary>
    public class SharingEmailViewModel : ObservableObject
    {
        /// <summary>
        /// Both the source read by LoadSettings and the destination of every setter;
        /// TestEmailAddress also reads from it on each access.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly EmailService _emailService;
        /// <summary>
        /// Null means Gmail OAuth is not offered, which makes IsGmailOAuthSupported false and lets
        /// ShowSmtpPasswordFields show the SMTP credential fields for Gmail.
        /// </summary>
        private readonly IGmailOAuthService? _gmailOAuthService;
        private readonly IOutlookOAuthService? _outlookOAuthService;
        /// <summary>
        /// Resolved through ServiceHelper in the constructor rather than injected, and may be null,
        /// so every log call goes through the null-conditional operator.
        /// </summary>
        private readonly IAppTelemetry? _telemetry;

        /// <summary>
        /// Busy flags; the connect and test-send methods return early while their flag is set.
        /// </summary>
        private bool _isConnectingOutlook;
        private bool _isConnectingGmail;
        private bool _isSendingTest;
        private bool _testSuccess;
        private bool _sendAsAttachment;

        /// <summary>
        /// Default HTML email body using {{media}} and {{cloud_link}} placeholders.
        /// </summary>
        private const string DefaultEmailBody =
            "<p>Hi there,</p>" +
            "<p>Thanks for visiting our photo booth!</p>" +
            "<p>Your photo is ready — see it below 👇</p>" +
            "<p>{{media}}</p>" +
            "<p>" + "&nbsp;" + "</p>" +
            "<p>Want to view or share it later? We’ve saved it for you on the cloud:</p>" +
            "<p>{{cloud_link}}</p>" +
            "<p>" + "&nbsp;" + "</p>" +
            "<p>Enjoy your moment,</p>" +
            "<p>The Snapshot Studio Team 👑</p>";

        /// <summary>
        /// Starts as true, but LoadSettings sets it to false and saves false when no stored value
        /// exists.
        /// </summary>
        private bool _emailEnabled = true;
        /// <summary>
        /// Email sharing enable/disable.
        /// </summary>
        public bool EmailEnabled
        {
            get => _emailEnabled;
            set
            {
                // SetProperty returns true only when the new value differs, so assigning the
                // current value neither saves nor logs.
                if (SetProperty(ref _emailEnabled, value))
                {
                    _telemetry?.Log("setting_changed", ("setting_key", "EmailSharingEnabled"));
                    _settingsService.SaveSettingAsync("EmailSharingEnabled", value);
                }
            }
        }

        /// <summary>
        /// Choices offered to the UI; the EmailProvider setter does not check a value against this
        /// list.
        /// </summary>
        public string[] Providers { get; } = new[]
        {
            "Gmail",
            "Outlook",
            "Custom SMTP"
        };

        private string _emailProvider = "Gmail";
        /// <summary>
        /// Email provider (Gmail, Outlook, Custom SMTP).
        /// </summary>
        public string EmailProvider
        {
            get => _emailProvider;
            set
            {
                if (SetProperty(ref _emailProvider, value))
                {
                    _telemetry?.Log("setting_changed", ("setting_key", "EmailProvider"));
                    _settingsService.SaveSettingAsync("EmailProvider", value);
                    // Runs after the provider itself is saved.
                    AutoFillSmtpSettings(value);
                }
            }
        }

        /// <summary>
        /// Only the "Yahoo" case writes a host and port; "Custom SMTP" and any other value, for
        /// example "Gmail", match no write and leave the stored SMTP settings untouched.
        /// </summary>
        private void AutoFillSmtpSettings(string provider)
        {
            switch (provider)
            {
                case "Yahoo":
                    _settingsService.SaveSettingAsync("SenderEmailHost", "smtp.mail.yahoo.com");
                    _settingsService.SaveSettingAsync("SenderEmailPort", 465);
                    break;
                case "Custom SMTP":
                    break;
            }
        }

        /// <summary>
        /// Result text for the last test send, set by SendTestEmailAsync and HandleTestResult.
        /// </summary>
        private string _testMessage = "";
        private string _emailSubject = "";
        /// <summary>
        /// Email subject template.
        /// </summary>
        public string EmailSubject
        {
            get => _emailSubject;
            set
            {
                if (SetProperty(ref _emailSubject, value))
                {
                    _telemetry?.Log("setting_changed", ("setting_key", "EmailSubject"));
                    _settingsService.SaveSettingAsync("EmailSubject", value);
                }
            }
        }

        /// <summary>
        /// Shown until LoadSettings replaces it with a stored template.
        /// </summary>
        private string _emailBody = DefaultEmailBody;
        /// <summary>
        /// Email body HTML template. Uses {{media}} and {{cloud_link}} placeholders.
        /// </summary>
        public string EmailBody
        {
            get => _emailBody;
            set
            {
                if (SetProperty(ref _emailBody, value))
                {
                    _telemetry?.Log("setting_changed", ("setting_key", "EmailTemplate"));
                    _settingsService.SaveSettingAsync("EmailTemplate", value);
                }
            }
        }

        public SharingEmailViewModel(
            ISettingsService settingsService,
            EmailService emailService,
            IGmailOAuthService? gmailOAuthService = null,
            IOutlookOAuthService? outlookOAuthService = null)
        {
            _settingsService = settingsService;
            _emailService = emailService;
            _gmailOAuthService = gmailOAuthService;
            _outlookOAuthService = outlookOAuthService;
            _telemetry = ServiceHelper.GetService<IAppTelemetry>();

            // Subscribing lets an authorization change inside either service refresh every binding
            // through a full property notification.
            if (_gmailOAuthService != null)
            {
                _gmailOAuthService.AuthorizationChanged += OnGmailAuthorizationChanged;
            }
            if (_outlookOAuthService != null)
            {
                _outlookOAuthService.AuthorizationChanged += OnOutlookAuthorizationChanged;
            }
        }

        /// <summary>
        /// Loads current email settings from persistent storage.
        /// </summary>
        public void LoadSettings()
        {
            // Any exception is swallowed, which can leave some fields loaded and others unchanged,
            // with no change notification raised.
            try
            {
                // Without a selected event nothing is read, and the fields keep whatever values
                // they already hold.
                if (!_settingsService.IsEventSelected())
                {
                    return;
                }

                // Reading as a nullable bool separates a missing setting from a stored false; a
                // missing one is written as false so the next load finds it.
                var emailEnabled = _settingsService.GetValue<bool?>("EmailSharingEnabled");
                if (emailEnabled == null)
                {
                    _emailEnabled = false;
                    _settingsService.SaveSettingAsync("EmailSharingEnabled", false);
                }
                else
                {
                    _emailEnabled = emailEnabled.Value;
                }

                _emailProvider = _settingsService.GetValue<string>("EmailProvider") ?? "Gmail";

                _emailSubject = _settingsService.GetValue<string>("EmailSubject") ?? "";

                var savedBody = _settingsService.GetValue<string>("EmailTemplate");
                // Both a null and an empty stored template fall back to the default, which is then
                // saved.
                if (string.IsNullOrEmpty(savedBody))
                {
                    _emailBody = DefaultEmailBody;
                    _settingsService.SaveSettingAsync("EmailTemplate", DefaultEmailBody);
                }
                else
                {
                    _emailBody = savedBody;
                }

                _sendAsAttachment = _settingsService.GetValue<bool?>("EmailSendAsAttachment") ?? false;

                if (_gmailOAuthService != null)
                {
                    // The task is discarded, so token loading may finish after LoadSettings
                    // returns; its result reaches the UI only through a later notification such as
                    // the AuthorizationChanged handler.
                    _ = _gmailOAuthService.TryLoadStoredTokenAsync();
                }
                if (_outlookOAuthService != null)
                {
                    _ = _outlookOAuthService.TryLoadStoredTokenAsync();
                }

                // An empty property name tells bindings that all properties changed, which they
                // need because the fields above were set without their setters.
                OnPropertyChanged(string.Empty);
            }
            catch { }
        }

        // --- Gmail OAuth (MVP) ---
        public bool IsGmailOAuthSupported => _gmailOAuthService != null;

        /// <summary>
        /// Computed on each read, so a change appears in the UI only after some property
        /// notification is raised.
        /// </summary>
        public bool IsGmailOAuthConnected => _gmailOAuthService?.IsAuthorized ?? false;

        public string? ConnectedGmailAddress => _gmailOAuthService?.ConnectedEmail;

        public bool IsOutlookOAuthSupported => _outlookOAuthService != null;

        public bool IsOutlookOAuthConnected => _outlookOAuthService?.IsAuthorized ?? false;

        public string? ConnectedOutlookAddress => _outlookOAuthService?.ConnectedEmail;

        public bool IsConnectingOutlook
        {
            get => _isConnectingOutlook;
            set => SetProperty(ref _isConnectingOutlook, value);
        }

        public async Task ConnectOutlookAsync()
        {
            // Ignores repeated taps while a sign-in is still running.
            if (_outlookOAuthService == null || IsConnectingOutlook) return;

            IsConnectingOutlook = true;
            try
            {
                await _outlookOAuthService.AuthorizeAsync();
            }
            catch (System.Exception)
            {
                // User may have cancelled sign-in or network error — connection stays as-is.
            }
            finally
            {
                // Runs after success, cancellation or error, so the busy flag is always cleared
                // and the connected state is logged as it stands.
                IsConnectingOutlook = false;
                _telemetry?.Log("sharing_provider_connect_result", ("provider", "outlook"), ("connected", IsOutlookOAuthConnected));
                OnPropertyChanged(string.Empty);
            }
        }

        public async Task DisconnectOutlookAsync()
        {
            if (_outlookOAuthService == null) return;
            // An exception from RevokeAsync propagates to the caller and skips the telemetry and
            // the notification.
            await _outlookOAuthService.RevokeAsync();
            _telemetry?.Log("sharing_provider_disconnected", ("provider", "outlook"));
            OnPropertyChanged(string.Empty);
        }

        private void OnOutlookAuthorizationChanged(object? sender, System.EventArgs e)
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// True when SMTP username / password fields should be shown (Custom SMTP provider, or no OAuth).
        /// </summary>
        public bool ShowSmtpPasswordFields =>
            (EmailProvider != "Gmail" || !IsGmailOAuthSupported) &&
            (EmailProvider != "Outlook" || !IsOutlookOAuthSupported);

        public bool IsConnectingGmail
        {
            get => _isConnectingGmail;
            set => SetProperty(ref _isConnectingGmail, value);
        }

        /// <summary>
        /// Same flow as ConnectOutlookAsync: guard against re-entry, authorize, swallow errors,
        /// then clear the flag and refresh all bindings.
        /// </summary>
        public async Task ConnectGmailAsync()
        {
            if (_gmailOAuthService == null || IsConnectingGmail) return;

            IsConnectingGmail = true;
            try
            {
                await _gmailOAuthService.AuthorizeAsync();
            }
            catch (System.Exception)
            {
                // User may have cancelled sign-in or a network error occurred —
                // connection state stays as-is.
            }
            finally
            {
                IsConnectingGmail = false;
                _telemetry?.Log("sharing_provider_connect_result", ("provider", "gmail"), ("connected", IsGmailOAuthConnected));
                OnPropertyChanged(string.Empty);
            }
        }

        public async Task DisconnectGmailAsync()
        {
            if (_gmailOAuthService == null) return;
            await _gmailOAuthService.RevokeAsync();
            _telemetry?.Log("sharing_provider_disconnected", ("provider", "gmail"));
            OnPropertyChanged(string.Empty);
        }

        private void OnGmailAuthorizationChanged(object? sender, System.EventArgs e)
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Read from settings on every access; this view model never writes it.
        /// </summary>
        public string TestEmailAddress => _settingsService.GetValue<string>("EmailTestAddress") ?? "";

        public bool IsSendingTest
        {
            get => _isSendingTest;
            set => SetProperty(ref _isSendingTest, value);
        }

        public bool TestSuccess
        {
            get => _testSuccess;
            set => SetProperty(ref _testSuccess, value);
        }

        public string TestMessage
        {
            get => _testMessage;
            set => SetProperty(ref _testMessage, value);
        }

        public async Task SendTestEmailAsync()
        {
            // A blank address or a send already in progress returns without changing any test
            // message.
            if (string.IsNullOrWhiteSpace(TestEmailAddress) || IsSendingTest)
            {
                return;
            }

            IsSendingTest = true;
            TestSuccess = false;
            TestMessage = "";

            try
            {
                // The request targets the stored test address; the result entity then reports
                // either an immediate outcome or a later completion.
                var emailRequest = await _emailService.BuildEmailRequestAsync(TestEmailAddress);
                var emailResult = _emailService.GenerateEmailResult(emailRequest, null, null);

                // A result that is already Completed is handled at once; otherwise the outcome
                // arrives through EmailCompleted, and IsSendingTest stays true until then.
                if (emailResult.Status == EmailResultLocalStatus.Completed)
                {
                    HandleTestResult(emailResult);
                }
                else
                {
                    // We need to wait for the event to get the actual result code if it's not already completed
                    System.EventHandler? handler = null;
                    // The handler is declared first as null so the lambda can refer to itself and
                    // unsubscribe after the first completion it receives.
                    handler = (s, e) =>
                    {
                        // Only a sender of type EmailResultLocalEntity is handled; for any other
                        // sender the busy flag stays set.
                        if (s is EmailResultLocalEntity res)
                        {
                            HandleTestResult(res);
                            res.EmailCompleted -= handler;
                        }
                    };
                    emailResult.EmailCompleted += handler;
                }
            }
            catch (System.Exception ex)
            {
                // HandleTestResult is never reached on an exception, so the busy flag is cleared
                // here instead.
                TestSuccess = false;
                TestMessage = "Failed: " + ex.Message;
                IsSendingTest = false;
            }
        }

        private void HandleTestResult(EmailResultLocalEntity result)
        {
            // Only MediaProcessingSuccess counts as success; any other code leaves TestSuccess
            // false and puts the code's enum name into TestMessage.
            TestSuccess = result.ResultCode == GalriVio.EmailServiceLibrary.Core.Models.Api.EmailResultCode.MediaProcessingSuccess;
            TestMessage = result.ResultCode == GalriVio.EmailServiceLibrary.Core.Models.Api.EmailResultCode.MediaProcessingSuccess 
                ? "TestEmailSent" 
                : result.ResultCode.ToString();
                
            // Clearing the flag here, and not in SendTestEmailAsync, covers the deferred path,
            // where that method returns before the result arrives.
            IsSendingTest = false;
            _telemetry?.Log("sharing_test_send_result", ("provider", "email"), ("success", TestSuccess), ("result_code", result.ResultCode.ToString()));
        }

        /// <summary>
        /// When true, the session image is attached as an actual file instead of an inline {{media}} embed.
        /// </summary>
        public bool SendAsAttachment
        {
            get => _sendAsAttachment;
            set
            {
                // Saved and logged only on a real change, like the other persisted settings.
                if (SetProperty(ref _sendAsAttachment, value))
                {
                    _telemetry?.Log("setting_changed", ("setting_key", "EmailSendAsAttachment"));
                    _settingsService.SaveSettingAsync("EmailSendAsAttachment", value);
                }
            }
        }
    }
}
