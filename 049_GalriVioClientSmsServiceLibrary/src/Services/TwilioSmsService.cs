/*
 * Connects the client to a Twilio account over its REST API, using HTTP Basic authentication built
 * from the account SID and the auth token. It keeps the SID, the token and the sender number both
 * in memory and in the settings store. ConnectAsync saves the credentials only after a GET on the
 * account resource succeeds. TryLoadStoredCredentialsAsync restores them from settings, and
 * DisconnectAsync clears both copies. ConnectionChanged is raised on a successful connect, on a
 * load that yields both SID and token, and on every disconnect.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SmsServiceLibrary.Interfaces;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GalriVio.Client.SmsServiceLibrary.Services
{
    public class TwilioSmsService : ITwilioSmsService
    {
        private const string KeyAccountSid = "TwilioSms_AccountSid";
        private const string KeyAuthToken = "TwilioSms_AuthToken";
        private const string KeyFromPhone = "TwilioSms_FromPhone";

        private readonly ISettingsService _settingsService;
        private readonly System.Net.Http.HttpClient _httpClient = new System.Net.Http.HttpClient();

        private string _accountSid;
        private string _authToken;

        /// <summary>
        /// Only the SID and the token decide this; the sender number plays no part.
        /// </summary>
        public bool IsConnected => !string.IsNullOrEmpty(_accountSid) && !string.IsNullOrEmpty(_authToken);
        public string ConnectedAccountSid => _accountSid;
        public string ConnectedAuthToken => _authToken;
        public string ConnectedPhoneNumber { get; private set; }

        public event EventHandler ConnectionChanged;

        // The setting GALRIVIO_TWILIO_API_HOST replaces Twilio's API host (the Twilio stand-in on this machine).
        private static string ApiHost => (Environment.GetEnvironmentVariable("GALRIVIO_TWILIO_API_HOST") ?? "https://api.twilio.com").TrimEnd('/');

        public TwilioSmsService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public Task TryLoadStoredCredentialsAsync()
        {
            // Without a selected event nothing is read, and the fields keep their current values.
            if (!_settingsService.IsEventSelected())
            {
                return Task.CompletedTask;
            }

            // An exception while reading is swallowed and leaves whichever fields were already
            // assigned. ConnectionChanged fires only when both SID and token ended up non-empty.
            try
            {
                _accountSid = _settingsService.GetValue<string>(KeyAccountSid);
                _authToken = _settingsService.GetValue<string>(KeyAuthToken);
                ConnectedPhoneNumber = _settingsService.GetValue<string>(KeyFromPhone);
                if (IsConnected)
                {
                    ConnectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch
            {
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Converts a phone number to the E.164 format (e.g. "+15550100"); a leading "00" is replaced by "+".
        /// Sender IDs that contain letters are kept as-is.
        /// </summary>
        private static string NormalizePhone(string phone)
        {
            if (string.IsNullOrWhiteSpace(phone))
            {
                return string.Empty;
            }

            string trimmed = phone.Trim();

            // Any letter marks an alphanumeric sender ID, which is returned trimmed but otherwise
            // untouched; for example, "Shop1" stays "Shop1".
            if (trimmed.Any(char.IsLetter))
            {
                return trimmed;
            }

            // Every non-digit is dropped, including a leading plus, spaces, brackets and dashes.
            // For example, "+1 (555) 0100" becomes "15550100" and finally "+15550100".
            string digits = new string(trimmed.Where(char.IsDigit).ToArray());
            if (digits.Length == 0)
            {
                return string.Empty;
            }

            // For example, "0044207946" loses its prefix and becomes "44207946", then "+44207946".
            if (digits.StartsWith("00", StringComparison.Ordinal))
            {
                digits = digits.Substring(2);
            }

            // A number that still starts with a national trunk zero has no country code and cannot be made E.164.
            if (digits.StartsWith("0", StringComparison.Ordinal))
            {
                // This returns the trimmed original, not the digit string, so "0555 123" stays
                // "0555 123". Input such as "000123" also ends here, because after its "00" is
                // removed it still starts with "0".
                return trimmed;
            }

            return "+" + digits;
        }

        public async Task<bool> ConnectAsync(string accountSid, string authToken, string fromPhone)
        {
            fromPhone = NormalizePhone(fromPhone);

            try
            {
                // The SID goes into the URL path and the credentials exactly as passed. A success
                // status from this account lookup is the only check that the pair is valid.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get,
                    ApiHost + "/2010-04-01/Accounts/" + accountSid + ".json");
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(accountSid + ":" + authToken));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                System.Net.Http.HttpResponseMessage response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                // Memory is updated before the settings are saved. If a save throws, the catch
                // returns false, yet the fields already hold the new values and ConnectionChanged
                // has not fired.
                _accountSid = accountSid;
                _authToken = authToken;
                ConnectedPhoneNumber = fromPhone;

                await _settingsService.SaveSettingAsync<string>(KeyAccountSid, accountSid);
                await _settingsService.SaveSettingAsync<string>(KeyAuthToken, authToken);
                await _settingsService.SaveSettingAsync<string>(KeyFromPhone, fromPhone);
                await _settingsService.ForceSaveAsync();

                ConnectionChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first number with SMS capability, or else the first listed number.
        /// </summary>
        public async Task<(bool Success, string PhoneNumber)> GetFirstSmsCapablePhoneNumberAsync(string accountSid, string authToken)
        {
            try
            {
                // Only the first page, of at most 50 numbers, is examined.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get,
                    ApiHost + "/2010-04-01/Accounts/" + accountSid + "/IncomingPhoneNumbers.json?PageSize=50");
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(accountSid + ":" + authToken));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                System.Net.Http.HttpResponseMessage response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    return (false, null);
                }

                using JsonDocument document = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                if (!document.RootElement.TryGetProperty("incoming_phone_numbers", out JsonElement numbers) ||
                    numbers.ValueKind != JsonValueKind.Array)
                {
                    return (false, null);
                }

                // The fallback is the first non-blank number. If no entry has a usable
                // phone_number, the result is (true, null), so callers must check the number as
                // well as Success.
                string firstAvailable = null;
                foreach (JsonElement number in numbers.EnumerateArray())
                {
                    if (!number.TryGetProperty("phone_number", out JsonElement phoneElement))
                    {
                        continue;
                    }

                    string phoneNumber = phoneElement.GetString();
                    if (string.IsNullOrWhiteSpace(phoneNumber))
                    {
                        continue;
                    }

                    firstAvailable ??= phoneNumber;

                    if (number.TryGetProperty("capabilities", out JsonElement capabilities) &&
                        capabilities.TryGetProperty("sms", out JsonElement sms) &&
                        sms.ValueKind == JsonValueKind.True)
                    {
                        return (true, phoneNumber);
                    }
                }

                return (true, firstAvailable);
            }
            catch
            {
                return (false, null);
            }
        }

        public async Task DisconnectAsync()
        {
            // Memory is cleared first and unconditionally, so IsConnected turns false even when no
            // event is selected or removing the settings fails.
            _accountSid = null;
            _authToken = null;
            ConnectedPhoneNumber = null;

            if (_settingsService.IsEventSelected())
            {
                try
                {
                    await _settingsService.RemoveSettingAsync(KeyAccountSid, false);
                    await _settingsService.RemoveSettingAsync(KeyAuthToken, false);
                    await _settingsService.RemoveSettingAsync(KeyFromPhone, false);
                    await _settingsService.ForceSaveAsync();
                }
                catch
                {
                }
            }

            // This is raised on every call, even if the service was not connected before.
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
