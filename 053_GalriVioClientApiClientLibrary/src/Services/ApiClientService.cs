using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.ApiClientLibrary.Services
{
    /// <summary>
    /// Sends HTTP requests to the platform API, failing over between the primary and the backup base URL.
    /// </summary>
    public class ApiClientService : IApiClientService
    {
        /// <summary>
        /// Default per-attempt timeout in seconds. With three attempts and the 1 s pause after
        /// each, a post that keeps timing out can take about 3 × 60 + 3 × 1 = 183 s, plus up to 60
        /// s waiting for the connectivity service to start.
        /// </summary>
        private const int Timeout = 60;
        private const int RetryCount = 3;
        private const int RetryDelay = 1000;

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<ApiClientService> _logger;
        private readonly IDeviceIdentity _deviceInfo;
        private readonly IAppIdentity _appInfo;
        private readonly IDeviceLicenseInfoManager _deviceLicenseInfo;
        private readonly ApiClientOptions _options;
        private readonly IInternetConnectivityService _internetConnectivityService;

        private readonly Func<TenantContext>? _tenantContextProvider;

        /// <summary>
        /// Each outgoing request carries the live tenant context's organization id
        /// in this header.
        /// </summary>
        public const string OrganizationIdHeader = "OrganizationId";

        /// <summary>Window for summarising repeated network failures in the log.</summary>
        internal static readonly TimeSpan NetworkErrorSummaryWindow = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Keys passed to this limiter have the form "host|route|kind" for network failures and
        /// "failover|from|to" for base switches.
        /// </summary>
        private readonly RepeatedLogLimiter _networkErrorLog = new(NetworkErrorSummaryWindow);

        public ApiClientService(ApiClientOptions options, IAppIdentity appInfo, IDeviceIdentity deviceInfo, IDeviceLicenseInfoManager deviceLicenseInfo, IHttpClientFactory httpClientFactory, ILogger<ApiClientService> logger, IInternetConnectivityService internetConnectivityService)
            : this(options, appInfo, deviceInfo, deviceLicenseInfo, httpClientFactory, logger, internetConnectivityService, tenantContextProvider: null)
        {
        }

        public ApiClientService(ApiClientOptions options, IAppIdentity appInfo, IDeviceIdentity deviceInfo, IDeviceLicenseInfoManager deviceLicenseInfo, IHttpClientFactory httpClientFactory, ILogger<ApiClientService> logger, IInternetConnectivityService internetConnectivityService, Func<TenantContext>? tenantContextProvider)
        {
            _httpClientFactory = httpClientFactory;
            _options = options;
            _logger = logger;
            _deviceInfo = deviceInfo;
            _appInfo = appInfo;
            _deviceLicenseInfo = deviceLicenseInfo;
            _internetConnectivityService = internetConnectivityService;
            _tenantContextProvider = tenantContextProvider;
            // Every instance starts on the primary base; only ChangeBase moves it.
            _currentBaseUrl = _options.BaseUrl;
            _internetConnectivityService.ConnectivityChanged += _internetConnectivityService_ConnectivityChanged;
        }

        private void _internetConnectivityService_ConnectivityChanged(object sender, bool e)
        {
            InternetConnectivityChanged?.Invoke(sender, e);
        }

        public bool IsInternetConnected => _internetConnectivityService.IsConnected;

        /// <summary>
        /// Stays available until both bases have answered 503. If the primary is 503 but the backup
        /// is not, the service still counts as available.
        /// </summary>
        public bool IsServiceAvailable => !_baseUrl503 || !_backupUrl503;

        public event EventHandler<bool>? InternetConnectivityChanged;
        public event EventHandler<bool>? ServiceAvailabilityChanged;
        /// <inheritdoc />
        public event EventHandler? UnauthorizedRequestDetected;
        /// <inheritdoc />
        public event EventHandler<RequestRejectedEventArgs>? RequestRejected;

        public async Task<Response> SendPostRequest<Response>(string endpoint, int TimeoutSeconds = Timeout, Dictionary<string, string>? customHeaders = null)
    where Response : ApiResponse, new()
        {
            return (await SendPostCoreAsync<Response>(endpoint, content: null, TimeoutSeconds, customHeaders, CancellationToken.None)).Response!;
        }

        public async Task<Response> SendPostRequest<Request, Response>(string endpoint, Request request, int TimeoutSeconds = Timeout, Dictionary<string, string>? customHeaders = null)
            where Response : ApiResponse, new()
        {
            return (await SendPostCoreAsync<Response>(endpoint, SerializeRequest(request), TimeoutSeconds, customHeaders, CancellationToken.None)).Response!;
        }

        public Task<ApiCallOutcome<Response>> SendPostRequestWithOutcomeAsync<Request, Response>(string endpoint, Request request, int TimeoutSeconds = Timeout, Dictionary<string, string>? customHeaders = null, CancellationToken cancellationToken = default)
            where Response : ApiResponse, new()
        {
            return SendPostCoreAsync<Response>(endpoint, SerializeRequest(request), TimeoutSeconds, customHeaders, cancellationToken);
        }

        public Task<ApiCallOutcome<Response>> SendPostRequestWithOutcomeAsync<Response>(string endpoint, int TimeoutSeconds = Timeout, Dictionary<string, string>? customHeaders = null, CancellationToken cancellationToken = default)
            where Response : ApiResponse, new()
        {
            return SendPostCoreAsync<Response>(endpoint, content: null, TimeoutSeconds, customHeaders, cancellationToken);
        }

        private static StringContent SerializeRequest<Request>(Request request)
        {
            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ",
                Formatting = Newtonsoft.Json.Formatting.Indented,
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(request, settings);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        private async Task<ApiCallOutcome<Response>> SendPostCoreAsync<Response>(string endpoint, HttpContent? content, int TimeoutSeconds, Dictionary<string, string>? customHeaders, CancellationToken cancellationToken)
            where Response : ApiResponse, new()
        {
            var startTime = DateTime.UtcNow;
            // Polls every 100 ms until the connectivity service has started. The wait is bounded
            // by TimeoutSeconds and does not count against the per-attempt HttpClient timeout.
            while (!_internetConnectivityService.IsStartedWorking)
            {
                try
                {
                    await Task.Delay(100, cancellationToken);
                    var currentTime = DateTime.UtcNow;
                    TimeSpan elapsed = currentTime - startTime;
                    if (elapsed.TotalSeconds > TimeoutSeconds)
                        return Outcome(FailureKind.NoNetwork, new Response { Success = false, Message = "Internet service has not started yet!", StatusCode = System.Net.HttpStatusCode.FailedDependency });
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    return Cancelled<Response>();
                }
            }
            // A confirmed lack of connectivity returns NoNetwork without making any HTTP attempt
            // or switching base.
            if (!_internetConnectivityService.IsConnected)
                return Outcome(FailureKind.NoNetwork, new Response { Success = false, StatusCode = System.Net.HttpStatusCode.ServiceUnavailable, Message = "No internet connection" });

            // A new HttpClient is created on every call, so the default headers added below never
            // pile up across calls.
            var client = _httpClientFactory.CreateClient();

            // The per-attempt timeout is carried by the HttpClient itself, while the
            // caller-owned cancellationToken means "the user said stop". A timeout
            // surfaces as a TaskCanceledException with an inner TimeoutException and is
            // retried; a user cancel aborts the loop.
            client.Timeout = TimeSpan.FromSeconds(TimeoutSeconds);
            AddDefaultHeaders(client);
            // Custom headers are applied after the standard ones and replace a standard header
            // that has the same name.
            AddCustomHeaders(client, customHeaders);

            ApiCallOutcome<Response>? lastTimeout = null;
            for (int attempt = 0; attempt < RetryCount; attempt++)
            {
                string? baseUsed = null;
                try
                {
                    // The base is pinned per attempt. ChangeBase and UpdateServiceAvailability
                    // must see the host that was actually called, even if another call has flipped
                    // the shared base in the meantime.
                    baseUsed = _currentBaseUrl;
                    // This uses relative URI resolution. With a base path "/api/v1", the endpoint
                    // "sync" resolves to "/api/sync", while "/api/v1/" gives "/api/v1/sync". An
                    // endpoint with a leading slash replaces the base path entirely.
                    var response = await client.PostAsync(new Uri(new Uri(baseUsed), endpoint), content, cancellationToken);
                    var resultContent = await response.Content.ReadAsStringAsync(cancellationToken);

                    // A non-2xx body is still parsed, so the server's own message reaches the
                    // caller. Success and StatusCode are then overwritten with the real HTTP
                    // values.
                    var result = ParseResultContent<Response>(resultContent, response.StatusCode);
                    if (!response.IsSuccessStatusCode)
                    {
                        result.Success = false;
                        result.StatusCode = response.StatusCode;
                        // Failover statuses flip the platform base for the next request;
                        // the response itself is returned without retrying.

                        if (IsFailoverStatus(response.StatusCode))
                            ChangeBase(baseUsed);

                        // Notify subscribers about the endpoint-specific rejection
                        // first, before the more generic 401 handling, so a consumer
                        // subscribed to both can still read the specific reason.
                        RaiseRequestRejected(baseUsed, endpoint, response.StatusCode, resultContent);

                        // A 401 raises both RequestRejected and this event; a 403 raises only
                        // RequestRejected.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            UnauthorizedRequestDetected?.Invoke(this, new EventArgs());
                        }
                    }

                    // Any HTTP answer, success or not, counts as proof the host is reachable. Only
                    // a 503 marks that base as unavailable.
                    UpdateServiceAvailability(baseUsed, response.StatusCode);
                    return Outcome(ClassifyHttpStatus(response), result);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // This filter must stay above the timeout catch. TaskCanceledException derives
                    // from OperationCanceledException, and a user cancel has to win over a
                    // timeout.
                    return Cancelled<Response>();
                }
                catch (Exception ex) when (ex is TaskCanceledException { InnerException: TimeoutException })
                {
                    // HttpClient.Timeout fired. Per-attempt timeout — keep retrying. The
                    // caller-owned cancellationToken is checked in the catch above, so a
                    // real user cancel will not land here.
                    LogNetworkFailure(FailureKind.Timeout, baseUsed, endpoint, ex);
                    // Each timeout or transport failure flips the base, so three failing attempts
                    // go primary, then backup, then primary.
                    ChangeBase(baseUsed);
                    lastTimeout = Outcome<Response>(FailureKind.Timeout, new Response { Success = false, Message = ex.Message, StatusCode = System.Net.HttpStatusCode.RequestTimeout });
                }
                catch (HttpRequestException ex)
                {
                    LogNetworkFailure(FailureKind.Transport, baseUsed, endpoint, ex);
                    // Failover the base URL synchronously so the next iteration targets
                    // the alternate host rather than hammering the same dead primary.
                    ChangeBase(baseUsed);
                    lastTimeout = Outcome<Response>(FailureKind.Transport, new Response { Success = false, Message = ex.Message, StatusCode = System.Net.HttpStatusCode.ServiceUnavailable });
                    // Non-timeout transport error (DNS, refused connection, etc.) — fall through and retry.
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unexpected error");
                    // An unexpected exception is retried on the same base, with no failover.
                    lastTimeout = Outcome<Response>(FailureKind.Transport, new Response { Success = false, Message = ex.Message, StatusCode = System.Net.HttpStatusCode.InternalServerError });
                }
                // The pause also runs after the last failed attempt, before the final outcome is
                // returned.
                try { await Task.Delay(RetryDelay, cancellationToken); } catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { return Cancelled<Response>(); }
            }
            // This is never null here. Every attempt that does not return assigns lastTimeout, and
            // RetryCount is above zero.
            return lastTimeout!;
        }

        /// <summary>
        /// Emits a detailed warning for a transport failure
        /// </summary>
        /// <param name="ex">Base exception to unfold — the exact cause (e.g. socket refused) is searched in its inner exceptions.</param>
        private void LogNetworkFailure(FailureKind kind, string baseUrl, string endpoint, Exception? ex, string? detailPath = null)
        {
            var host = HostKey(baseUrl);
            // The query string is dropped, so the same route with different query values shares
            // one repeat counter.
            var routeKey = endpoint.Split('?')[0];
            // When the limiter declines, nothing is written. The suppressed count is reported with
            // the next entry that does get logged.
            if (!_networkErrorLog.ShouldLog($"{host}|{routeKey}|{kind}", out var suppressed))
                return;

            var reason = DescribeNetworkError(ex);
            var window = (int)NetworkErrorSummaryWindow.TotalSeconds;
            // Repeats are grouped by route key; a caller may log a more specific path instead.
            var path = detailPath ?? routeKey;

            if (suppressed > 0)
            {
                _logger.LogWarning("Ag hatasi {Kind} {Host} {Endpoint}: {Reason}. Onceki {Window} sn icinde ayni hata {Suppressed} kez daha (yazilmadi).",
                    kind, host, path, reason, window, suppressed);
            }
            else
            {
                _logger.LogWarning("Ag hatasi {Kind} {Host} {Endpoint}: {Reason}. Tekrarlari {Window} sn boyunca ozetlenir.",
                    kind, host, path, reason, window);
            }
        }

        /// <summary>
        /// Emits a summary line for each failure on <paramref name="baseUrl"/> whose repeats were suppressed.
        /// </summary>
        private void LogNetworkRecovery(string baseUrl)
        {
            // The prefix is host plus "|", so this drains only that host's failure keys.
            // "failover|" keys are left alone.
            var drained = _networkErrorLog.Drain(HostKey(baseUrl) + "|");
            foreach (var (key, count) in drained)
            {
                _logger.LogInformation("Ag hatasi bitti ({Key}): son pencerede {Suppressed} tekrar yazilmamisti.",
                    key, count);
            }
        }

        /// <summary>
        /// This reduces a base to scheme, host and port, so a primary and a backup on different
        /// paths of one host share counters. A value that is not an absolute URI is used as it
        /// stands.
        /// </summary>
        private static string HostKey(string baseUrl)
            => Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri)
                ? uri.GetLeftPart(UriPartial.Authority)
                : baseUrl;

        /// <summary>
        /// Short label for a network error: the HttpRequestError of an HttpRequestException
        /// (or the exception type), plus the socket error code when one is found among the
        /// inner exceptions.
        /// </summary>
        private static string DescribeNetworkError(Exception? ex)
        {
            // The download timeout path passes null here, so it is labelled the same way as an
            // HttpClient timeout.
            if (ex is null || ex is TaskCanceledException)
                return "Timeout";

            string tag = ex is HttpRequestException http
                ? $"{http.HttpRequestError}"
                : ex.GetType().Name;

            // The first SocketException in the inner chain wins. An example result is
            // "ConnectionError/ConnectionRefused (message)".
            for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                if (inner is SocketException socket)
                    return $"{tag}/{socket.SocketErrorCode} ({ex.Message})";
            }

            return tag + " (" + ex.Message + ")";
        }

        /// <summary>
        /// Adds the standard headers to an HTTP client.
        /// </summary>
        /// <param name="client">Target <see cref="HttpClient"/>.</param>
        private void AddDefaultHeaders(HttpClient client)
        {
            foreach (var (key, value) in StandardHeaderValues())
                client.DefaultRequestHeaders.Add(key, value);
        }

        /// <summary>
        /// Standard headers attached to every platform call (api secret, app/device
        /// info, access token and — when the context is tenant-scoped —
        /// organization id).
        /// </summary>
        private IEnumerable<(string Name, string Value)> StandardHeaderValues()
        {
            // The order here decides header order. It is also the single source for both
            // AddDefaultHeaders and GetStandardHeaders.
            yield return ("AK-Secret", _options.ApiSecretKey);
            yield return ("AppIdentifier", _appInfo.AppIdentifier);
            yield return ("AppVersion", _appInfo.AppVersion.ToString());
            yield return ("DeviceUniqueIdentifier", _deviceInfo.DeviceUniqueIdentifier);
            // Header values are limited to a narrow character set, so the device name is
            // percent-encoded. Receivers must unescape it.
            yield return ("DeviceName", Uri.EscapeDataString(_deviceInfo.DeviceName));
            yield return ("DeviceLanguage", _deviceInfo.DeviceLanguage);
            yield return ("DeviceMacAddress", _deviceInfo.MacAddress);
            yield return ("Platform", _deviceInfo.Platform);
            // This is null when no license or access token is present yet. GetStandardHeaders
            // leaves out null values.
            yield return ("AccessToken", _deviceLicenseInfo.Current?.LicenseData?.AccessToken);
            // The tenant provider is invoked each time headers are built, so the tenant current at
            // request time is sent. Without a provider, or with a blank id, the header is left
            // out.
            var organizationId = _tenantContextProvider?.Invoke()?.OrganizationId;
            if (!string.IsNullOrWhiteSpace(organizationId))
                yield return (OrganizationIdHeader, organizationId!);
        }

        /// <inheritdoc />
        public IReadOnlyDictionary<string, string> GetStandardHeaders()
        {
            // Header names compare case-insensitively. If a name appears twice, the later value
            // overwrites the earlier one.
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (key, value) in StandardHeaderValues())
                if (value is not null) headers[key] = value;
            return headers;
        }

        private static void AddCustomHeaders(HttpClient client, Dictionary<string, string>? customHeaders)
        {
            if (customHeaders != null)
            {
                foreach (var header in customHeaders)
                {
                    // Add would append a second value to an existing header, so the header is
                    // removed first.
                    client.DefaultRequestHeaders.Remove(header.Key);
                    client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// HTTP statuses where the platform base itself failed and the next request
        /// should target the alternate host. 401 is intentionally excluded: failing
        /// over on it just moves to a host that will give the same answer.
        /// </summary>
        private static bool IsFailoverStatus(HttpStatusCode statusCode) => statusCode switch
        {
            HttpStatusCode.BadGateway or HttpStatusCode.GatewayTimeout
                or HttpStatusCode.ServiceUnavailable or HttpStatusCode.InternalServerError
                or HttpStatusCode.RequestTimeout => true,
            _ => false,
        };

        /// <summary>
        /// Classifies the HTTP level of a response: a non-2xx status below 500 is a
        /// server rejection, 500 and above a server error.
        /// </summary>
        private static FailureKind ClassifyHttpStatus(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return FailureKind.None;

            // For example, 404 gives ServerRejected and 503 gives ServerError. 408 counts as a
            // rejection here, even though it also triggers failover.
            return (int)response.StatusCode < 500
                ? FailureKind.ServerRejected
                : FailureKind.ServerError;
        }

        /// <summary>
        /// Fails over to the other base when <paramref name="baseUrl"/> is still the
        /// active one.
        /// </summary>
        public void ReportHostUnreachable(string baseUrl)
        {
            // A late report about a host that has already been abandoned is ignored, so it cannot
            // flip the client back onto that host.
            if (!string.Equals(baseUrl, _currentBaseUrl, StringComparison.OrdinalIgnoreCase))
                return;

            ChangeBase(baseUrl);
        }

        private void ChangeBase(string baseUsed)
        {
            var previousBase = _currentBaseUrl;

            // Only the primary moves to the backup. Any other value, including the backup itself,
            // moves back to the primary.
            if (_options.BaseUrl.Equals(baseUsed))
                _currentBaseUrl = _options.BaseBackupUrl;
            else
                _currentBaseUrl = _options.BaseUrl;

            // The switch itself is what matters even when nothing is written about it.
            if (!string.Equals(previousBase, _currentBaseUrl, StringComparison.OrdinalIgnoreCase)
                && _networkErrorLog.ShouldLog("failover|" + previousBase + "|" + _currentBaseUrl, out var switchSuppressed))
            {
                // A failover back and forth has two keys, one per direction, each throttled on its
                // own.
                if (switchSuppressed > 0)
                    _logger.LogWarning("API host failover: {From} -> {To} (onceki {Window} sn icinde {Suppressed} kez daha, yazilmadi)",
                        previousBase, _currentBaseUrl, (int)NetworkErrorSummaryWindow.TotalSeconds, switchSuppressed);
                else
                    _logger.LogWarning("API host failover: {From} -> {To}", previousBase, _currentBaseUrl);
            }
        }

        /// <summary>
        /// These flags are set only by a 503 answer and cleared by any other answer from the same
        /// base.
        /// </summary>
        private bool _baseUrl503;
        private bool _backupUrl503;

        private string? _currentBaseUrl;

        public string ActiveBaseUrl => _currentBaseUrl!;

        /// <inheritdoc/>
        public async Task<ApiCallOutcome<Response>> SendUploadWithOutcomeAsync<Request, Response>(string endpoint, IFileSyncRequest request, IProgress<double> progress, int TimeoutSeconds = Timeout, Dictionary<string, string>? customHeaders = null, int bufferSize = 4096, CancellationToken cancellationToken = default)
            where Response : ApiResponse, new()
            => await SendUploadCoreAsync<Request, Response>(endpoint, request, progress, TimeoutSeconds, customHeaders, bufferSize, cancellationToken, followActiveHost: true);

        /// <summary>
        /// Uploads the request form and returns only the response envelope.
        /// </summary>
        [Obsolete("Use SendUploadWithOutcomeAsync: StatusCode cannot distinguish a server rejection from never reaching the server (timeout=408, no-network=424, unexpected=400), so retry decisions based on it lose recoverable uploads. See FailureKind.")]
        public async Task<Response> SendUploadWithProgress<Request, Response>(string endpoint, IFileSyncRequest request, IProgress<double> progress, int TimeoutSeconds = Timeout, Dictionary<string, string>? customHeaders = null, int bufferSize = 4096, CancellationToken cancellationToken = default)
            where Response : ApiResponse, new()
            => (await SendUploadCoreAsync<Request, Response>(endpoint, request, progress, TimeoutSeconds, customHeaders, bufferSize, cancellationToken, followActiveHost: true)).Response!;

        /// <summary>
        /// POST with a <see cref="ProgressableStreamContent"/> body and retry logic.
        /// </summary>
        /// <typeparam name="Request">Outgoing form-data payload type.</typeparam>
        /// <typeparam name="Response">Strongly-typed response envelope.</typeparam>
        /// <param name="endpoint">Relative endpoint path.</param>
        /// <param name="request">Upload request providing the underlying form-data content.</param>
        /// <param name="progress">Progress callback notified for every buffer written.</param>
        /// <param name="TimeoutSeconds">Per-attempt timeout in seconds.</param>
        /// <param name="customHeaders">Additional headers to add to the request.</param>
        /// <param name="bufferSize">Buffer size used by the progress-tracking content wrapper.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="followActiveHost">
        /// When true, the request rides the currently-active base and failover flips it.
        /// When false, every attempt targets the primary and failover never flips the
        /// global base.
        /// </param>
        /// <returns>Outcome whose <see cref="ApiCallOutcome{TResponse}.FailureKind"/> names the layer that failed.</returns>
        private async Task<ApiCallOutcome<Response>> SendUploadCoreAsync<Request, Response>(string endpoint, IFileSyncRequest request, IProgress<double> progress, int TimeoutSeconds = Timeout, Dictionary<string, string>? customHeaders = null, int bufferSize = 4096, CancellationToken cancellationToken = default, bool followActiveHost = true)
            where Response : ApiResponse, new()
        {
            var startTime = DateTime.UtcNow;
            // Uploads need an access token. Without one the call returns at once, before any wait
            // or network use.
            if (string.IsNullOrEmpty(_deviceLicenseInfo.Current?.LicenseData?.AccessToken))
                return Outcome(FailureKind.AccessTokenRequired, new Response { Success = false, StatusCode = System.Net.HttpStatusCode.BadRequest, Message = "Its not allowed to use without an accesstoken" });

            while (!_internetConnectivityService.IsStartedWorking)
            {
                // Cancellation is polled before each 100 ms sleep so that a stop requested while
                // waiting returns Cancelled.
                if (cancellationToken.IsCancellationRequested)
                    return Outcome(FailureKind.Cancelled, new Response { Success = false, Message = "Upload cancelled", StatusCode = (System.Net.HttpStatusCode)499 });
                await Task.Delay(100, cancellationToken);
                var currentTime = DateTime.UtcNow;
                TimeSpan elapsed = currentTime - startTime;
                if (elapsed.TotalSeconds > TimeoutSeconds)
                    return Outcome(FailureKind.NoNetwork, new Response { Success = false, Message = "Internet service has not started yet!", StatusCode = System.Net.HttpStatusCode.FailedDependency });
            }
            // A confirmed lack of connectivity returns NoNetwork without any attempt.
            if (!_internetConnectivityService.IsConnected)
                return Outcome(FailureKind.NoNetwork, new Response { Success = false, StatusCode = System.Net.HttpStatusCode.ServiceUnavailable, Message = "No internet connection" });

            var client = _httpClientFactory.CreateClient();
            // Per-attempt timeout is carried by the HttpClient.
            client.Timeout = TimeSpan.FromSeconds(TimeoutSeconds);

            AddDefaultHeaders(client);
            AddCustomHeaders(client, customHeaders);

            int retryCount = default;
            var exceptionMessage = string.Empty;
            // Only unexpected exceptions lead to another attempt. HTTP answers, timeouts,
            // transport errors and cancellation all return from inside the loop.
            while (retryCount < RetryCount)
            {
                ProgressableStreamContent? token = null;
                // Pinned for the whole attempt: the response may arrive after an event
                // on another thread has flipped the shared base, and both must be read
                // against the same one.
                string? baseUsed = followActiveHost ? _currentBaseUrl : _options.BaseUrl;

                // Built fresh on every attempt: the content is disposed after a send and
                // cannot be reused.
                try
                {
                    // GetForm is called again on every attempt. On the first attempt an
                    // InvalidOperationException propagates to the caller; on later attempts it
                    // ends the loop.
                    token = new ProgressableStreamContent(request.GetForm(), (sent, total) =>
                    {
                        // Progress is the fraction sent, from 0 to 1, for this attempt only. A
                        // retried upload starts again from zero.
                        var percentage = (double)sent / total;
                        progress.Report(percentage);
                    }, bufferSize);
                }
                catch (InvalidOperationException ex) when (retryCount > 0)
                {
                    _logger.LogWarning("Upload tekrar denenemedi, icerik yeniden acilamiyor: {Reason}", ex.Message);
                    // exceptionMessage already holds the previous attempt's error, since only the
                    // catch-all lets the loop continue.
                    break;
                }

                try
                {
                    // With followActiveHost false, every attempt targets the primary, and neither
                    // failover nor availability state is touched.
                    var baseAddress = new Uri(baseUsed);
                    var response = await client.PostAsync(new Uri(baseAddress, endpoint), token, cancellationToken);
                    var resultContent = await response.Content.ReadAsStringAsync(cancellationToken);

                    var result = ParseResultContent<Response>(resultContent, response.StatusCode);
                    if (!response.IsSuccessStatusCode)
                    {
                        result.Success = false;
                        result.StatusCode = response.StatusCode;
                        // Failover only moves the shared base when this request follows it.
                        if (followActiveHost && IsFailoverStatus(response.StatusCode))
                            ChangeBase(baseUsed);

                        // Only 401 and 403 produce an event. Unlike the post path,
                        // UnauthorizedRequestDetected is not raised here.
                        RaiseRequestRejected(baseUsed, endpoint, response.StatusCode, resultContent);
                    }

                    if (followActiveHost)
                        UpdateServiceAvailability(baseUsed, response.StatusCode);
                    return Outcome(ClassifyHttpStatus(response), result);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    _logger.LogInformation("Upload kullanici tarafindan iptal edildi.");
                    // 499 is not a standard HTTP status. It marks a caller cancel, as in
                    // Cancelled.
                    return Outcome(FailureKind.Cancelled, new Response { Success = false, Message = "Upload cancelled", StatusCode = (System.Net.HttpStatusCode)499 });
                }
                catch (Exception ex) when (ex is TaskCanceledException { InnerException: TimeoutException })
                {
                    // HttpClient.Timeout fired — reported to the caller without retrying.
                    LogNetworkFailure(FailureKind.Timeout, baseUsed, endpoint, ex);
                    // The base is flipped for the next call only. This call returns without
                    // retrying on the other host.
                    if (followActiveHost)
                        ChangeBase(baseUsed);
                    return Outcome(FailureKind.Timeout, new Response { Success = false, Message = ex.Message, StatusCode = System.Net.HttpStatusCode.RequestTimeout });
                }
                catch (HttpRequestException ex)
                {
                    LogNetworkFailure(FailureKind.Transport, baseUsed, endpoint, ex);
                    exceptionMessage = ex.Message;
                    if (followActiveHost)
                        ChangeBase(baseUsed);
                    return Outcome(FailureKind.Transport, new Response { Success = false, Message = ex.Message, StatusCode = System.Net.HttpStatusCode.ServiceUnavailable });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Unexpected error", request);
                    exceptionMessage = ex.Message;
                }
                finally
                {
                    // This runs on every exit, including returns, so each attempt's content is
                    // disposed before the next one is built.
                    token?.Dispose();
                }
                retryCount++;
                await Task.Delay(RetryDelay, cancellationToken);
            }
            // This is reached only after RetryCount unexpected exceptions, or after a form that
            // could not be rebuilt. In both cases it carries the last exception message.
            return Outcome(FailureKind.Transport, new Response { Success = false, Message = exceptionMessage, StatusCode = System.Net.HttpStatusCode.BadRequest });
        }

        private static ApiCallOutcome<TResponse> Outcome<TResponse>(FailureKind kind, TResponse response) where TResponse : ApiResponse
            => new ApiCallOutcome<TResponse> { Response = response, FailureKind = kind };

        /// <summary>
        /// Cancellation is deliberately not a transport failure: the caller asked
        /// to stop, so it must not be reported as the network being unavailable.
        /// </summary>
        private static ApiCallOutcome<TResponse> Cancelled<TResponse>() where TResponse : ApiResponse, new()
            => Outcome(FailureKind.Cancelled, new TResponse { Success = false, Message = "Request cancelled", StatusCode = (System.Net.HttpStatusCode)499 });

        /// <summary>
        /// Uploads a file in ordered chunks through <see cref="ChunkedUploader"/>. Every
        /// chunk is sent with the same retries, base failover and cancellation as a
        /// single upload.
        /// </summary>
        /// <typeparam name="TChunkResponse">The chunk endpoint's response envelope.</typeparam>
        /// <param name="chunkEndpoint">Relative endpoint taking one chunk per form.</param>
        /// <param name="openStream">Opens the file to upload.</param>
        /// <param name="chunkSizeBytes">Bytes per chunk, the last one possibly shorter.</param>
        /// <param name="chunkCount">How many chunks the file is split into.</param>
        /// <param name="chunkRequestFactory">Builds the form a chunk travels in.</param>
        /// <param name="chunkIndexes">The chunks still to send. Null sends them all.</param>
        /// <param name="progress">Upload progress.</param>
        /// <param name="chunkTimeoutSeconds">Per-chunk transport timeout in seconds.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public Task<ChunkedUploadOutcome<TChunkResponse>> SendChunksAsync<TChunkResponse>(
            string chunkEndpoint,
            Func<Stream> openStream,
            long chunkSizeBytes,
            int chunkCount,
            Func<int, byte[], IFileSyncRequest> chunkRequestFactory,
            IReadOnlyCollection<int>? chunkIndexes = null,
            IProgress<double>? progress = null,
            int chunkTimeoutSeconds = 120,
            CancellationToken cancellationToken = default)
            where TChunkResponse : ApiResponse, new()
            => ChunkedUploader.RunAsync(
                (request, chunkProgress, ct) => SendUploadCoreAsync<IFileSyncRequest, TChunkResponse>(
                    chunkEndpoint,
                    request,
                    chunkProgress,
                    chunkTimeoutSeconds,
                    customHeaders: null,
                    bufferSize: 81920,
                    cancellationToken: ct),
                openStream,
                chunkSizeBytes,
                chunkCount,
                chunkRequestFactory,
                chunkIndexes,
                progress,
                delay: null,
                cancellationToken: cancellationToken);

        // MARK: Download

        /// <summary>
        /// Buffer for data pulls, the same size the chunked upload uses.
        /// </summary>
        private const int DownloadBufferSize = 81920;
        /// <summary>
        /// All downloads from one host share this route key, so their repeated failures are counted
        /// together. The real path still appears in the message.
        /// </summary>
        private const string DownloadKey = "(download)";

        /// <inheritdoc />
        public Task<DownloadOutcome> DownloadToStreamAsync(string url, Func<Stream> openDestination, IProgress<double>? progress = null, int timeoutSeconds = 300, CancellationToken cancellationToken = default)
        {
            // This is checked at call time, so a null factory fails fast instead of after the
            // response arrives.
            ArgumentNullException.ThrowIfNull(openDestination);
            return DownloadCoreAsync(url, openDestination, captureBytes: false, progress, timeoutSeconds, cancellationToken);
        }

        /// <inheritdoc />
        public Task<DownloadOutcome> DownloadBytesAsync(string url, IProgress<double>? progress = null, int timeoutSeconds = 300, CancellationToken cancellationToken = default)
            => DownloadCoreAsync(url, openDestination: null, captureBytes: true, progress, timeoutSeconds, cancellationToken);

        private async Task<DownloadOutcome> DownloadCoreAsync(string url, Func<Stream>? openDestination, bool captureBytes, IProgress<double>? progress, int timeoutSeconds, CancellationToken cancellationToken)
        {
            // An invalid URL throws instead of returning an outcome. The download does not use the
            // platform base URLs.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                throw new ArgumentException($"Download url must be absolute: '{url}'", nameof(url));

            // Same user-cancel shape as the upload path: a stop requested by the caller
            // is not reported as a timeout nor a server fault.
            if (cancellationToken.IsCancellationRequested)
                return Outcome(FailureKind.Cancelled, "Download cancelled");

            // Only a confirmed lack of connectivity is decisive here; the download does
            // not wait for the connectivity service to start.
            if (_internetConnectivityService.IsStartedWorking && !_internetConnectivityService.IsConnected)
                return Outcome(FailureKind.NoNetwork, "No internet connection");

            // The caller's token and the download timeout are linked; the HttpClient's
            // own timeout is disabled so the whole transfer is bounded by timeoutSeconds.
            using var timeoutCts = new CancellationTokenSource();
            // A timeout of zero or less leaves the transfer bounded only by the caller's token.
            if (timeoutSeconds > 0)
                timeoutCts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            // Cancelling either source cancels the transfer. The catch filters below tell the two
            // apart by checking the source tokens, not this linked one.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
            var ct = linked.Token;

            // This client gets no standard or custom headers, and downloads never retry or fail
            // over.
            var client = _httpClientFactory.CreateClient();
            // The HttpClient timeout would cap the body read as well. The linked token already
            // bounds the whole transfer, so this one is switched off.
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;

            long written = 0;
            long? length = null;

            try
            {
                // ResponseHeadersRead returns once headers arrive, so the body is streamed through
                // the buffer loop rather than loaded into memory.
                using var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
                // Any response, even an error status, counts as the host being reachable again.
                LogNetworkRecovery(uri.GetLeftPart(UriPartial.Authority));
                // This is null when the server sends no Content-Length. Progress reporting and the
                // short-transfer check then do nothing.
                length = response.Content.Headers.ContentLength;

                if (!response.IsSuccessStatusCode)
                {
                    var kind = (int)response.StatusCode >= 500
                        ? FailureKind.ServerError
                        : FailureKind.ServerRejected;
                    // Logged at the point of failure rather than left to the caller.
                    _logger.LogWarning("Download failed HTTP {Status}: {Url}", (int)response.StatusCode, url);
                    return Outcome(kind, $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}", status: response.StatusCode, length: length);
                }

                // Reads from this stream remain under the linked token, so the timeout also covers
                // the body, not just the headers.
                using var source = await response.Content.ReadAsStreamAsync(ct);

                // The download stream is created *after* a success status, so an error
                // body never lands on disk looking like a finished file.
                using var destination = captureBytes
                    ? (Stream)new MemoryStream(length is > 0 and <= int.MaxValue ? (int)length.Value : 0)
                    : (openDestination!() ?? throw new InvalidOperationException("openDestination returned null."));

                var buffer = new byte[DownloadBufferSize];
                while (true)
                {
                    int count;
                    try
                    {
                        count = await source.ReadAsync(buffer, ct);
                    }
                    catch (IOException ioEx)
                    {
                        // The connection broke mid-transfer — not the caller's cancellation
                        // or the timeout, which surface as OperationCanceledException.
                        LogNetworkFailure(FailureKind.Transport, uri.GetLeftPart(UriPartial.Authority), DownloadKey, ioEx, uri.AbsolutePath);
                        // The destination keeps whatever was written before the break. written
                        // tells how far it got.
                        return Outcome(FailureKind.Transport, ioEx.Message, written, length);
                    }
                    if (count == 0)
                        break;

                    await destination.WriteAsync(buffer.AsMemory(0, count), ct);
                    written += count;
                    // For example, 40 960 of 163 840 bytes reports 0.25. A body longer than
                    // announced reports at most 1.0.
                    if (progress is not null && length is > 0)
                        progress.Report(Math.Min(1.0, (double)written / length.Value));
                }

                await destination.FlushAsync(ct);

                // A connection closed early also ends the read loop with count == 0, so a
                // short transfer must not be reported as complete.
                if (length is { } expected && written != expected)
                    return Outcome(FailureKind.Transport, $"Connection closed early: {written}/{expected} bytes", written, length);

                return new DownloadOutcome
                {
                    FailureKind = FailureKind.None,
                    StatusCode = response.StatusCode,
                    BytesWritten = written,
                    ContentLength = length,
                    // Only the capture mode owns the memory buffer; a destination-backed
                    // transfer must not hand the caller a second copy of the payload.
                    Data = captureBytes ? ((MemoryStream)destination).ToArray() : null,
                };
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // This filter is checked before the timeout filter, so if both tokens have fired,
                // the result is Cancelled.
                return Outcome(FailureKind.Cancelled, "Download cancelled", written, length);
            }
            catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested)
            {
                // No exception is passed, so the logged reason reads "Timeout".
                LogNetworkFailure(FailureKind.Timeout, uri.GetLeftPart(UriPartial.Authority), DownloadKey, null, uri.AbsolutePath);
                return Outcome(FailureKind.Timeout, $"Download timed out after {timeoutSeconds}s", written, length);
            }
            catch (HttpRequestException hrEx)
            {
                LogNetworkFailure(FailureKind.Transport, uri.GetLeftPart(UriPartial.Authority), DownloadKey, hrEx, uri.AbsolutePath);
                return Outcome(FailureKind.Transport, hrEx.Message, written, length);
            }
        }

        /// <summary>
        /// Download outcomes carry no response envelope. The status is set only when an HTTP status
        /// was actually received.
        /// </summary>
        internal static DownloadOutcome Outcome(
            FailureKind kind,
            string message,
            long written = 0,
            long? length = null,
            System.Net.HttpStatusCode? status = null)
            => new()
            {
                FailureKind = kind,
                Message = message,
                BytesWritten = written,
                ContentLength = length,
                StatusCode = status,
            };

        /// <summary>
        /// Tracks which of the configured base URLs answered 503 and raises
        /// <see cref="ServiceAvailabilityChanged"/> when the combined availability changes.
        /// </summary>
        private void UpdateServiceAvailability(string baseUsed, HttpStatusCode statusCode)
        {
            // The failure this host reported earlier has ended: say so once, with the
            // number of repeats it swallowed.
            LogNetworkRecovery(baseUsed);

            var isUnavailable = statusCode == HttpStatusCode.ServiceUnavailable;
            // The combined state is captured before the flag changes, so the event fires only on a
            // real transition. For example, primary 503 then backup 503 raises false, and a later
            // non-503 from either base raises true.
            var previouslyAvailable = IsServiceAvailable;

            // A base that matches neither configured URL changes no flag, but its recovery log is
            // still drained above.
            if (string.Equals(baseUsed, _options.BaseUrl, StringComparison.OrdinalIgnoreCase))
                _baseUrl503 = isUnavailable;
            else if (string.Equals(baseUsed, _options.BaseBackupUrl, StringComparison.OrdinalIgnoreCase))
                _backupUrl503 = isUnavailable;

            if (IsServiceAvailable != previouslyAvailable)
                ServiceAvailabilityChanged?.Invoke(this, IsServiceAvailable);
        }

        /// <summary>
        /// Raises <see cref="RequestRejected"/> for a 401 or 403 response.
        /// A body that is not JSON yields an event without details rather than an
        /// exception: a gateway page in place of an API response is still a rejection.
        /// </summary>
        private void RaiseRequestRejected(string baseUrl, string endpoint, HttpStatusCode statusCode, string body)
        {
            if (statusCode is not (System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden))
                return;

            // The handler is read once, so subscribers that change during the call do not affect
            // this invocation. The body is parsed only when someone is listening.
            var handler = RequestRejected;
            if (handler is null) return;

            var (resultCode, resultCodeName, message) = ReadRejectionBody(body);
            var args = new RequestRejectedEventArgs
            {
                Endpoint = endpoint,
                BaseUrl = baseUrl,
                StatusCode = statusCode,
                ResultCode = resultCode,
                ResultCodeName = resultCodeName,
                Message = message,
            };

            // One bad handler must neither block the rest nor bubble into the call path.
            foreach (EventHandler<RequestRejectedEventArgs> invoke in handler.GetInvocationList())
            {
                try { invoke(this, args); }
                catch (Exception ex) { _logger.LogError(ex, "RequestRejected dinleyicisi hata verdi ({Status} {Endpoint})", (int)statusCode, endpoint); }
            }
        }

        /// <summary>
        /// Reads `resultCode` and `message` from a rejection body such as
        /// `{"message": ..., "resultCode": 1012, "serverTime": ...}`, working on the raw
        /// JSON rather than deserialising into a typed envelope.
        /// </summary>
        private static (int? resultCode, string? resultCodeName, string? message) ReadRejectionBody(string body)
        {
            // Only the parse is guarded: a body that starts like an object but is not
            // valid JSON yields no details.
            try
            {
                var head = body.AsSpan().TrimStart();
                // Only a JSON object is parsed. Empty bodies, arrays and HTML pages give an event
                // with no details.
                if (head.IsEmpty || head[0] != '{')
                    return (null, null, null);

                var json = Newtonsoft.Json.Linq.JObject.Parse(body);

                // resultCode may arrive as a number or, from a server serialising enums
                // as strings, as a name; a numeric string counts as the number.
                int? resultCode = null;
                string? resultCodeName = null;
                var codeToken = json.GetValue("resultCode", StringComparison.OrdinalIgnoreCase);
                if (codeToken is { Type: Newtonsoft.Json.Linq.JTokenType.Integer })
                {
                    var longValue = (long)codeToken;
                    // An integer outside the int range yields no code and no name, rather than a
                    // wrapped value.
                    if (longValue is >= int.MinValue and <= int.MaxValue)
                        resultCode = (int)longValue;
                }
                else if (codeToken is { Type: Newtonsoft.Json.Linq.JTokenType.String })
                {
                    var text = (string?)codeToken ?? string.Empty;
                    // For example, "1012" becomes the number 1012, while "TokenExpired" is kept as
                    // a name. An empty string yields neither.
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
                        resultCode = parsed;
                    else if (text.Length > 0)
                        resultCodeName = text;
                }

                var messageToken = json.GetValue("message", StringComparison.OrdinalIgnoreCase);
                // A message that is not a string, such as an object or a number, is reported as
                // null.
                var message = messageToken is { Type: Newtonsoft.Json.Linq.JTokenType.String }
                    ? (string?)messageToken
                    : null;

                return (resultCode, resultCodeName, message);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                // JsonReaderException from the parse derives from JsonException, so it lands here.
                return (null, null, null);
            }
        }

        /// <summary>
        /// Deserializes the response body into the strongly-typed envelope, with a
        /// custom date-format fallback applied if the default settings fail.
        /// </summary>
        private Response ParseResultContent<Response>(string resultContent, System.Net.HttpStatusCode httpStatus)
            where Response : ApiResponse, new()
        {
            if (string.IsNullOrWhiteSpace(resultContent))
            {
                _logger.LogWarning("Response content is empty");
                // This 204 and the 422 codes below stay in the result only for a 2xx answer. For a
                // non-2xx answer the caller overwrites Success and StatusCode with the real
                // status.
                return new Response
                {
                    Success = false,
                    Message = "Empty response from server",
                    StatusCode = System.Net.HttpStatusCode.NoContent
                };
            }

            // Non-JSON body (typically a CDN/proxy error page) — surface a structured
            // error response instead of relying on the JSON parser.
            var leading = resultContent.AsSpan().TrimStart();
            // A body that starts with '[' is passed on to the deserializer, which decides whether
            // it fits Response.
            if (leading.Length == 0 || (leading[0] != '{' && leading[0] != '['))
            {
                _logger.LogWarning("Non-JSON response (HTTP {Status}). Content: {Content}", (int)httpStatus, Truncate(resultContent, 500));
                return new Response
                {
                    Success = false,
                    Message = $"Unexpected non-JSON response from server (HTTP {(int)httpStatus})",
                    StatusCode = System.Net.HttpStatusCode.UnprocessableEntity
                };
            }

            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            };

            try
            {
                var content = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(resultContent, settings);
                if (content != null)
                    return content;
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                _logger.LogWarning(ex, "Default deserialization failed, trying date formats. Content: {Content}", resultContent);
            }

            // The formats are tried in order and the first one that deserializes wins. A value
            // where both the day and the month fields are 12 or less is therefore read day-first.
            var dateFormats = new[]
            {
                "dd.MM.yyyy HH:mm:ss",
                "dd/MM/yyyy HH:mm:ss",
                "MM.dd.yyyy HH:mm:ss",
                "MM/dd/yyyy HH:mm:ss",
                "yyyy-MM-ddTHH:mm:ss.fffZ"
            };

            foreach (var dateFormat in dateFormats)
            {
                try
                {
                    var dateSettings = new Newtonsoft.Json.JsonSerializerSettings
                    {
                        DateFormatString = dateFormat,
                        ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    };

                    var content = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(resultContent, dateSettings);
                    if (content != null)
                        return content;
                }
                catch (Newtonsoft.Json.JsonException ex)
                {
                    // Each format that fails is logged as an error, so one unparseable body can
                    // produce up to six log entries.
                    _logger.LogError(ex, "Failed to parse response with date format: {DateFormat}", dateFormat);
                }
            }

            _logger.LogError("Failed to parse response with any date format. Content: {Content}", resultContent);
            return new Response
            {
                Success = false,
                Message = $"Unexpected response format from server (HTTP {(int)httpStatus})",
                StatusCode = System.Net.HttpStatusCode.UnprocessableEntity
            };
        }

        /// <summary>
        /// The suffix is added after the cut, so a 600-character value becomes 503 characters.
        /// </summary>
        private static string Truncate(string value, int maxLength)
            => value.Length <= maxLength ? value : value[..maxLength] + "...";
    }
}
