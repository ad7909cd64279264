using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.Services
{
    /// <summary>
    /// Install attribution — client side. Two unauthenticated calls against the
    /// acquisition web service:
    /// <list type="bullet">
    ///   <item><c>/acq/resolve</c> — POST a non-invasive fingerprint (platform, tz,
    ///   locale, osVersion, deviceModel, screen). The server returns a handoff token
    ///   (or nothing).</item>
    ///   <item><c>/acq/claim</c> — the web "copy code" path; a pasted code is exchanged
    ///   for a handoff token.</item>
    /// </list>
    /// A returned token is held in <see cref="IHandoffTokenStore"/>.
    ///
    /// Best-effort throughout: a failed/timed-out resolve is treated as "no
    /// attribution".
    /// </summary>
    public class AcquisitionResolverService : IAcquisitionResolverService
    {
        private const string WebBaseUrl = "https://acquisition.example/";
        private const string ResolvePath = "acq/resolve";
        private const string ClaimPath = "acq/claim";
        /// <summary>
        /// Once this flag is true, EnsureResolvedAsync returns at once on every later call.
        /// </summary>
        private const string ResolveAttemptedKey = "acq_resolve_attempted";
        private static readonly TimeSpan InSessionRetryDelay = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Two retries means up to three POSTs. In the worst case that is 3 × 10 s timeouts plus 2
        /// × 3 s delays, about 36 s.
        /// </summary>
        private const int MaxInSessionNetworkRetries = 2;
        private static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// One client is shared by all instances and created on first use. The trailing slash on
        /// the base URL makes the relative paths append to it.
        /// </summary>
        private static readonly Lazy<HttpClient> _http = new Lazy<HttpClient>(() => new HttpClient
        {
            BaseAddress = new Uri(WebBaseUrl),
            Timeout = HttpTimeout,
        });

        /// <summary>
        /// Web defaults read property names case-insensitively. The request and response types also
        /// fix their names with JsonPropertyName.
        /// </summary>
        private static readonly System.Text.Json.JsonSerializerOptions _json =
            new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web);

        private readonly IHandoffTokenStore _handoffTokenStore;
        private readonly IAcquisitionDeviceInfo _deviceInfo;
        private readonly IInstallFlagStore _installFlags;
        private readonly IInternetConnectivityService? _connectivity;

        public AcquisitionResolverService(
            IHandoffTokenStore handoffTokenStore,
            IAcquisitionDeviceInfo deviceInfo,
            IInstallFlagStore installFlags,
            IInternetConnectivityService? connectivity = null)
        {
            _handoffTokenStore = handoffTokenStore;
            _deviceInfo = deviceInfo;
            _installFlags = installFlags;
            _connectivity = connectivity;
        }

        /// <summary>
        /// Best-effort one-shot resolve attempt.
        /// <list type="bullet">
        ///   <item>Calls <c>/acq/resolve</c> with this device's non-invasive fingerprint.</item>
        ///   <item>Definite answer (match OR explicit empty body) → marks the flag so this
        ///   never fires it again. A match-token gets stored.</item>
        ///   <item>Transient failure (network/5xx/429) → bounded in-session retries; if those
        ///   also fail, the flag stays unset and the next call tries again.</item>
        /// </list>
        /// Never throws.
        /// </summary>
        public async Task EnsureResolvedAsync()
        {
            try
            {
                if (_installFlags.Get(ResolveAttemptedKey, false))
                    return;

                // When no connectivity service is supplied, a request is always attempted.
                if (_connectivity is not null && !_connectivity.IsConnected)
                    return; // try again on a later call when we're likely online

                // The fingerprint is collected once, and the same body is sent on every attempt.
                var fingerprint = CollectFingerprint();

                for (int attempt = 0; attempt <= MaxInSessionNetworkRetries; attempt++)
                {
                    var outcome = await PostResolveAsync(fingerprint).ConfigureAwait(false);
                    if (outcome.DefiniteAnswer)
                    {
                        // The flag is set for any definite answer, including a 4xx status or an
                        // empty body, so a non-match is never retried.
                        _installFlags.Set(ResolveAttemptedKey, true);

                        if (!string.IsNullOrWhiteSpace(outcome.Token))
                            await _handoffTokenStore.SetAsync(outcome.Token!).ConfigureAwait(false);

                        return;
                    }

                    // There is no delay after the last attempt.
                    if (attempt < MaxInSessionNetworkRetries)
                        await Task.Delay(InSessionRetryDelay).ConfigureAwait(false);
                }

                // Transient — leave the flag unset so a later call retries.
            }
            catch
            {
                // Swallow — best-effort.
            }
        }

        public async Task<ClaimCodeResult> TryClaimCodeAsync(string code)
        {
            try
            {
                // A blank code is rejected locally and no request is sent.
                if (string.IsNullOrWhiteSpace(code))
                    return ClaimCodeResult.InvalidCode;

                using var request = BuildJsonRequest(ClaimPath, new AcqClaimRequest { Code = code.Trim() });
                using var response = await _http.Value.SendAsync(request).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    int status = (int)response.StatusCode;
                    // 429 and 5xx mean "try later". Any other failure status, for example 400 or
                    // 404, means the code was rejected.
                    bool transient = status == 429 || status >= 500;
                    return transient ? ClaimCodeResult.TransientError : ClaimCodeResult.InvalidCode;
                }

                string? token = await ReadTokenAsync(response).ConfigureAwait(false);
                // A 2xx without a token counts as an invalid code here, whereas resolve treats the
                // same response as a definite non-match.
                if (string.IsNullOrWhiteSpace(token))
                    return ClaimCodeResult.InvalidCode;

                await _handoffTokenStore.SetAsync(token!).ConfigureAwait(false);
                return ClaimCodeResult.Success;
            }
            catch
            {
                // Any exception counts as transient, including a timeout or a response body that
                // is not valid JSON.
                return ClaimCodeResult.TransientError;
            }
        }

        // ── Private ──────────────────────────────────────────────────────────

        /// <summary>
        /// POSTs the fingerprint to <c>/acq/resolve</c> and maps the outcome: a 2xx is a
        /// definite answer (with or without a token); a 5xx or 429 or any network/timeout
        /// failure is transient; any other non-success status is a definite non-match.
        /// </summary>
        private async Task<ResolveOutcome> PostResolveAsync(AcqFingerprint fingerprint)
        {
            try
            {
                using var request = BuildJsonRequest(ResolvePath, fingerprint);
                using var response = await _http.Value.SendAsync(request).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    int status = (int)response.StatusCode;
                    bool transient = status >= 500 || status == 429;
                    // A non-transient error status is a definite non-match, so the caller sets the
                    // attempted flag.
                    return transient ? ResolveOutcome.Transient : ResolveOutcome.Definite(null);
                }

                string? token = await ReadTokenAsync(response).ConfigureAwait(false);
                return ResolveOutcome.Definite(token);
            }
            catch
            {
                // A 2xx body that fails to parse also lands here, so it is retried rather than
                // marking the flag.
                return ResolveOutcome.Transient;
            }
        }

        /// <summary>
        /// Builds a JSON <c>POST</c> against the acquisition service's routes.
        /// </summary>
        private static HttpRequestMessage BuildJsonRequest(string path, object body) => new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body, _json), System.Text.Encoding.UTF8, "application/json"),
        };

        /// <summary>
        /// Pulls the <c>token</c> out of a JSON <see cref="AcqTokenResponse"/>. An empty / absent body
        /// means a non-match — the caller treats that as a definite answer.
        /// </summary>
        private static async Task<string?> ReadTokenAsync(HttpResponseMessage response)
        {
            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // An empty body and a JSON null both give a null token without an exception.
            if (string.IsNullOrWhiteSpace(content)) return null;

            AcqTokenResponse? payload = System.Text.Json.JsonSerializer.Deserialize<AcqTokenResponse>(content, _json);
            return string.IsNullOrWhiteSpace(payload?.Token) ? null : payload!.Token;
        }

        private AcqFingerprint CollectFingerprint()
        {
            return new AcqFingerprint
            {
                Platform = _deviceInfo.Platform,
                Timezone = GetTimezoneId(),
                Locale = GetLocale(),
                OsVersion = _deviceInfo.OsVersion,
                DeviceModel = _deviceInfo.DeviceModel,
                Screen = _deviceInfo.Screen,
            };
        }

        private static string GetTimezoneId()
        {
            // The server receives an IANA id where a mapping exists, otherwise the local id
            // unchanged.
            string windowsId = TimeZoneInfo.Local.Id; // e.g. "Eastern Standard Time"
            try
            {
                if (TimeZoneInfo.TryConvertWindowsIdToIanaId(windowsId, out string? ianaId)
                    && !string.IsNullOrWhiteSpace(ianaId))
                {
                    return ianaId;
                }
            }
            catch
            {
                // Fall back to the local ID.
            }

            return windowsId;
        }

        private static string GetLocale()
        {
            try
            {
                string name = CultureInfo.CurrentUICulture.Name;
                // The invariant culture has an empty Name, so an empty locale is sent in that
                // case.
                return string.IsNullOrWhiteSpace(name) ? string.Empty : name;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>Non-invasive device fingerprint sent to <c>POST /acq/resolve</c>.</summary>
        private sealed class AcqFingerprint
        {
            [JsonPropertyName("platform")] public string Platform { get; set; } = "";
            [JsonPropertyName("timezone")] public string Timezone { get; set; } = "";
            [JsonPropertyName("locale")] public string Locale { get; set; } = "";
            /// <summary>
            /// Null optional fields are left out of the JSON. Platform, timezone and locale are
            /// always written and default to "".
            /// </summary>
            [JsonPropertyName("osVersion"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? OsVersion { get; set; }
            [JsonPropertyName("deviceModel"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? DeviceModel { get; set; }
            [JsonPropertyName("screen"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Screen { get; set; }
        }

        /// <summary>Body for <c>POST /acq/claim</c> — just the web "copy code" code.</summary>
        private sealed class AcqClaimRequest
        {
            [JsonPropertyName("code")] public string Code { get; set; } = "";
        }

        /// <summary>Response for <c>POST /acq/resolve</c> and <c>POST /acq/claim</c>.</summary>
        private sealed class AcqTokenResponse
        {
            [JsonPropertyName("token")] public string? Token { get; set; }
        }

        /// <summary>
        /// Transient never carries a token. For Definite, a null token means a non-match.
        /// </summary>
        private readonly struct ResolveOutcome
        {
            public bool DefiniteAnswer { get; }
            public string? Token { get; }

            private ResolveOutcome(bool definite, string? token)
            {
                DefiniteAnswer = definite;
                Token = token;
            }

            public static ResolveOutcome Definite(string? token) => new ResolveOutcome(true, token);
            public static ResolveOutcome Transient => new ResolveOutcome(false, null);
        }
    }
}
