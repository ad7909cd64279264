/*
 * A view model for the SMS sharing settings screen. LoadSettings copies saved SMS settings into
 * backing fields. Property setters then write each change back through the settings service and
 * log telemetry. It also drives the Twilio connect and disconnect flow and sends a test SMS.
 * Values such as IsTwilioConnected are read straight from the Twilio service, so the code raises a
 * change with an empty property name to refresh every binding. The Twilio service and the modal
 * manager are optional, and the members that need them do nothing when they are null.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Client.SmsServiceLibrary.Helpers;
using GalriVio.Client.SmsServiceLibrary.Interfaces;
using GalriVio.Client.SmsServiceLibrary.Services;
using GalriVio.Client.SmsServiceLibrary.UI.MAUI.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.SmsServiceLibrary.UI.MAUI.Blazor.ViewModels {
	public class SharingSmsViewModel : ObservableObject {
		private readonly ISettingsService _settingsService;
		private readonly SmsService _smsService;
		private readonly ITwilioSmsService? _twilioSmsService;
		private readonly IModalManager? _modalManager;
		private readonly IAppTelemetry? _telemetry;

		public string[] Providers { get; } = ["Twilio"];

		private bool _smsEnabled = true;
		private string _smsProvider = "Twilio";
		private string _authKey = "";
		private string _accountId = "";
		private string _senderPhone = "";
		/// <summary>
		/// This default stays in place until LoadSettings runs, and it is also the fallback when
		/// the OS region gives no country.
		/// </summary>
		private string _countryCode = "+1";
		private string _countryIso = "";

		private bool _isConnectingTwilio;
		private bool _twilioConnectFailed;
		/// <summary>
		/// The modal fields are kept apart from the saved credentials and are never saved; they are
		/// only passed to ConnectAsync.
		/// </summary>
		private string _modalAccountSid = "";
		private string _modalAuthToken = "";
		private string _modalFromPhone = "";

		public SharingSmsViewModel(
			ISettingsService settingsService,
			SmsService smsService,
			ITwilioSmsService? twilioSmsService = null,
			IModalManager? modalManager = null
		) {
			_settingsService = settingsService;
			_smsService = smsService;
			_twilioSmsService = twilioSmsService;
			_modalManager = modalManager;
			// Telemetry is resolved here rather than injected, and every use goes through a
			// null-conditional call, so a null result just skips logging.
			_telemetry = ServiceHelper.GetService<IAppTelemetry>();

			if (_twilioSmsService is not null) {
				// An empty property name tells bindings that every property changed, so the
				// derived Twilio values are read again after any connection change.
				_twilioSmsService.ConnectionChanged += (_, _) => OnPropertyChanged(string.Empty);
			}
		}

		public void LoadSettings() {
			try {
				// With no event selected, every field keeps its initializer value and no change
				// notification is raised.
				if (!_settingsService.IsEventSelected()) {
					return;
				}

				var enabled = _settingsService.GetValue<bool?>("SmsSharingEnabled");
				// A missing key counts as a first load: sharing is turned off and false is saved,
				// even though the field's initializer is true.
				if (enabled == null) {
					_smsEnabled = false;
					_settingsService.SaveSettingAsync("SmsSharingEnabled", false);
				} else {
					_smsEnabled = enabled.Value;
				}

				_smsProvider = _settingsService.GetValue<string>("SmsProvider") ?? "Twilio";
				_authKey = _settingsService.GetValue<string>("SmsAuthKey") ?? "";
				_accountId = _settingsService.GetValue<string>("SmsAccountId") ?? "";
				_senderPhone = _settingsService.GetValue<string>("SmsSenderPhone") ?? "";
				// The field is assigned directly, skipping the setter, so loading neither logs
				// telemetry nor saves anything again.
				_messageTemplate = _settingsService.GetValue<string>("SmsMessageTemplate") ?? "";

				var savedDial = _settingsService.GetValue<string>("SmsCountryCode");
				if (!string.IsNullOrWhiteSpace(savedDial)) {
					_countryCode = savedDial.Trim();
					var savedIso = _settingsService.GetValue<string>("SmsCountryIso");
					// The saved ISO code is used if CountryFromIso2 recognises it; otherwise it is
					// taken from the dial code. If neither works, the ISO code is empty.
					_countryIso = CountryDialCodes.CountryFromIso2(savedIso)?.Iso2
						?? CountryDialCodes.FromDialCode(_countryCode)?.Iso2 ?? "";
					// The ISO code is saved again only when the resolved value differs from the
					// stored one, comparing trimmed values and ignoring case.
					if (!string.IsNullOrEmpty(_countryIso)
						&& !string.Equals(savedIso?.Trim(), _countryIso, StringComparison.OrdinalIgnoreCase)) {
						_settingsService.SaveSettingAsync("SmsCountryIso", _countryIso);
					}
				} else {
					// With no saved dial code, the country is seeded from the OS region. The dial
					// code is always saved, but the ISO code only when one was found.
					var regionCountry = CountryDialCodes.FromOsRegionCountry();
					_countryCode = regionCountry?.DialCode ?? "+1";
					_countryIso = regionCountry?.Iso2 ?? "";
					_settingsService.SaveSettingAsync("SmsCountryCode", _countryCode);
					if (!string.IsNullOrEmpty(_countryIso)) {
						_settingsService.SaveSettingAsync("SmsCountryIso", _countryIso);
					}
				}

				var storedTestFull = _settingsService.GetValue<string>("SmsTestPhoneNumber") ?? "";
				// Only the national part is kept here; unlike the TestPhoneNumber setter, this
				// does not change CountryCode.
				_testPhoneNumber = CountryDialCodes.Split(storedTestFull).National;

				if (_twilioSmsService is not null) {
					// This call is not awaited, so LoadSettings returns before it finishes.
					_twilioSmsService.TryLoadStoredCredentialsAsync();
				}

				// One refresh covers all the fields assigned directly above.
				OnPropertyChanged(string.Empty);
			} catch {
			}
		}

		// ---- Sharing SMS Enabled ----

		public bool SmsEnabled {
			get => _smsEnabled;
			set {
				// SetProperty returns true only when the value actually changed, so assigning the
				// same value neither logs nor saves.
				if (SetProperty(ref _smsEnabled, value)) {
					_telemetry?.Log("setting_changed", ("setting_key", "SmsSharingEnabled"));
					_settingsService.SaveSettingAsync("SmsSharingEnabled", value);
				}
			}
		}

		// ---- SMS Provider ----

		public string SmsProvider {
			get => _smsProvider;
			set {
				if (SetProperty(ref _smsProvider, value)) {
					_telemetry?.Log("setting_changed", ("setting_key", "SmsProvider"));
					_settingsService.SaveSettingAsync("SmsProvider", value);
				}
			}
		}

		// ---- SMS Auth Key ----

		public string AuthKey {
			get => _authKey;
			set {
				if (SetProperty(ref _authKey, value)) {
					_telemetry?.Log("setting_changed", ("setting_key", "SmsAuthKey"));
					_settingsService.SaveSettingAsync("SmsAuthKey", value);
				}
			}
		}

		// ---- SMS Account ID ----

		public string AccountId {
			get => _accountId;
			set {
				if (SetProperty(ref _accountId, value)) {
					_telemetry?.Log("setting_changed", ("setting_key", "SmsAccountId"));
					_settingsService.SaveSettingAsync("SmsAccountId", value);
				}
			}
		}

		// ---- SMS Sender Phone ----

		public string SenderPhone {
			get => _senderPhone;
			set {
				if (SetProperty(ref _senderPhone, value)) {
					_telemetry?.Log("setting_changed", ("setting_key", "SmsSenderPhone"));
					_settingsService.SaveSettingAsync("SmsSenderPhone", value);
				}
			}
		}

		public IReadOnlyList<CountryDialCodes.Country> Countries => CountryDialCodes.All;

		public string CountryCode {
			get => _countryCode;
			set {
				if (SetProperty(ref _countryCode, value)) {
					_telemetry?.Log("setting_changed", ("setting_key", "SmsCountryCode"));
					_settingsService.SaveSettingAsync("SmsCountryCode", value);
				}
			}
		}

		public string CountryIso2 {
			get => _countryIso;
			set {
				if (SetProperty(ref _countryIso, value)) {
					// Unlike the other setters, this one saves without logging telemetry.
					_settingsService.SaveSettingAsync("SmsCountryIso", value);
				}
			}
		}

		public string SelectedCountryDisplay {
			get {
				// The ISO-based country is used only while its dial code matches the current code;
				// the ISO code tells apart countries that share a dial code, such as +1. Otherwise
				// the first match by dial code is shown, or the raw code.
				var fromIso = CountryDialCodes.CountryFromIso2(_countryIso);
				if (fromIso != null && fromIso.DialCode == _countryCode) {
					return fromIso.Display;
				}
				return CountryDialCodes.FromDialCode(_countryCode)?.Display ?? _countryCode;
			}
		}

		public bool IsTwilioConnectSupported => _twilioSmsService is not null;

		public bool IsTwilioConnected => _twilioSmsService?.IsConnected ?? false;

		public string? ConnectedAccountSid => _twilioSmsService?.ConnectedAccountSid;

		public string? ConnectedPhoneNumber => _twilioSmsService?.ConnectedPhoneNumber;

		/// <summary>
		/// Manual fields are shown for any provider other than Twilio, or when no Twilio service is
		/// available to connect.
		/// </summary>
		public bool ShowManualCredentialFields =>
			SmsProvider != "Twilio" || !IsTwilioConnectSupported;

		public bool IsConnectingTwilio {
			get => _isConnectingTwilio;
			set => SetProperty(ref _isConnectingTwilio, value);
		}

		public bool TwilioConnectFailed {
			get => _twilioConnectFailed;
			set => SetProperty(ref _twilioConnectFailed, value);
		}

		public string ModalAccountSid {
			get => _modalAccountSid;
			set => SetProperty(ref _modalAccountSid, value);
		}

		public string ModalAuthToken {
			get => _modalAuthToken;
			set => SetProperty(ref _modalAuthToken, value);
		}

		public string ModalFromPhone {
			get => _modalFromPhone;
			set => SetProperty(ref _modalFromPhone, value);
		}

		public void OpenConnectModal() {
			// The inputs and the failure flag are reset so that a reopened modal starts empty.
			ModalAccountSid = "";
			ModalAuthToken = "";
			ModalFromPhone = "";
			TwilioConnectFailed = false;
			_telemetry?.Log("sharing_connect_modal_opened", ("provider", "twilio"));
		}

		public async Task OpenWebLoginAsync() {
			if (_modalManager is null) {
				return;
			}

			_telemetry?.Log("sharing_provider_web_login_opened", ("provider", "twilio"));
			// Any exception from showing the modal is caught and dropped, so the task always
			// completes normally.
			try {
				await _modalManager.ShowModalAsync<TwilioWebLoginView>(
					new ModalOptions {
						CloseOnBackgroundTap = true,
						CloseButtonVisible = false,
						Padding = new Microsoft.Maui.Thickness(0)
					}
				);
			} catch (Exception) {
			}
		}

		public async Task<bool> ConnectTwilioAsync() {
			// This blocks a second connect while one is running; in that case, and when there is
			// no service, it returns false without touching the flags.
			if (_twilioSmsService is null || IsConnectingTwilio) {
				return false;
			}

			IsConnectingTwilio = true;
			TwilioConnectFailed = false;
			try {
				var ok = await _twilioSmsService.ConnectAsync(
					ModalAccountSid.Trim(), ModalAuthToken.Trim(), ModalFromPhone.Trim()
				);
				// If ConnectAsync throws, this line is skipped and the exception propagates after
				// the finally block, with TwilioConnectFailed left false.
				TwilioConnectFailed = !ok;
				return ok;
			} finally {
				IsConnectingTwilio = false;
				// The service's own IsConnected is logged rather than ok, so a value is still
				// reported when ConnectAsync threw.
				_telemetry?.Log("sharing_provider_connect_result", ("provider", "twilio"), ("connected", _twilioSmsService?.IsConnected ?? false));
				OnPropertyChanged(string.Empty);
			}
		}

		public async Task DisconnectTwilioAsync() {
			if (_twilioSmsService is null) {
				return;
			}

			// An exception here propagates before the telemetry and refresh below run.
			await _twilioSmsService.DisconnectAsync();
			_telemetry?.Log("sharing_provider_disconnected", ("provider", "twilio"));
			OnPropertyChanged(string.Empty);
		}

		// ---- Test SMS ----

		private string _testPhoneNumber = "";
		private bool _isSendingTest;
		private bool _testSuccess;
		private string _testMessage = "";

		public string TestPhoneNumber {
			get => _testPhoneNumber;
			set {
				// If the entered text carries a dial code, the country is switched through the
				// CountryCode and CountryIso2 setters, which save both. A bare national number
				// leaves the country unchanged.
				var split = CountryDialCodes.Split(value);
				if (split.DialCode != null) {
					CountryCode = split.DialCode;
					CountryIso2 = CountryDialCodes.FromDialCode(split.DialCode)?.Iso2 ?? "";
				}

				if (SetProperty(ref _testPhoneNumber, split.National)) {
					// Only the national part is stored, so the saved value always pairs with the
					// current country code.
					_settingsService.SaveSettingAsync("SmsTestPhoneNumber", split.National);
				}
			}
		}

		/// <summary>
		/// The send target is rebuilt from the current country code, so changing the country
		/// changes where the test goes.
		/// </summary>
		public string TestPhoneNumberFull => CountryDialCodes.Combine(CountryCode, TestPhoneNumber);

		public bool IsSendingTest {
			get => _isSendingTest;
			set => SetProperty(ref _isSendingTest, value);
		}

		public bool TestSuccess {
			get => _testSuccess;
			set => SetProperty(ref _testSuccess, value);
		}

		public string TestMessage {
			get => _testMessage;
			set => SetProperty(ref _testMessage, value);
		}

		public async Task SendTestSmsAsync() {
			// Sending is skipped when there is no number or while an earlier send is still
			// running.
			if (string.IsNullOrWhiteSpace(TestPhoneNumber) || IsSendingTest) {
				return;
			}

			IsSendingTest = true;
			TestSuccess = false;
			TestMessage = "";

			try {
				var text = string.IsNullOrWhiteSpace(MessageTemplate)
					? "Test SMS - GalriVio Photo Booth"
					: MessageTemplate;
				var request  = _smsService.BuildSmsRequest(TestPhoneNumberFull, text);
				// When the result is already Completed on return, the outcome is read at once and
				// no wait is set up.
				var tempEntity = _smsService.GenerateSmsResult(request, sessionResult: null);

				if (tempEntity.Status == Models.Entities.SmsResultLocalStatus.Completed) {
					TestSuccess = tempEntity.ResultCode == GalriVio.SmsServiceLibrary.Core.Models.Api.SmsResultCode.Success;
					TestMessage = TestSuccess ? "TestSmsSent" : "TestSmsFailed";
					return;
				}

				var tcs = new TaskCompletionSource<bool>();
				// The handler removes itself and completes the task. TrySetResult ignores a second
				// signal instead of throwing.
				void OnSmsCompleted(object? sender, EventArgs e) {
					// Unsubscribe on first fire
					if (sender is Models.Entities.SmsResultLocalEntity rl) {
						rl.SmsCompleted -= OnSmsCompleted;
						tcs.TrySetResult(rl.ResultCode == GalriVio.SmsServiceLibrary.Core.Models.Api.SmsResultCode.Success);
					}
				}
				tempEntity.SmsCompleted += OnSmsCompleted;

				// WaitAsync throws TimeoutException after 30 seconds; the catch below turns it
				// into a failure message.
				var succeeded = await tcs.Task.WaitAsync(TimeSpan.FromSeconds(30));
				TestSuccess = succeeded;
				TestMessage = succeeded ? "TestSmsSent" : "TestSmsFailed";
			} catch (Exception ex) {
				TestSuccess = false;
				// Success and failure otherwise set fixed key strings, while exceptions produce
				// free text starting with "Failed: ".
				TestMessage = "Failed: " + ex.Message;
			} finally {
				IsSendingTest = false;
				// The finally block clears the busy flag and logs the result whether the send
				// completed, timed out or threw.
				_telemetry?.Log("sharing_test_send_result", ("provider", "sms"), ("success", TestSuccess));
				OnPropertyChanged(string.Empty);
			}
		}

		// ---- Message Template ----

		private string _messageTemplate = "";

		public string MessageTemplate {
			get => _messageTemplate;
			set {
				// SendTestSmsAsync reads this template and uses built-in test text when it is
				// blank.
				if (SetProperty(ref _messageTemplate, value)) {
					_telemetry?.Log("setting_changed", ("setting_key", "SmsMessageTemplate"));
					_settingsService.SaveSettingAsync("SmsMessageTemplate", value);
				}
			}
		}
	}
}
