/*
 * Sends the client's platform payment calls to the GalriVio server, one call per endpoint. Each
 * public method passes its request, or none for config and the reader list, to one of two private
 * PostAsync overloads. These call the shared API client and return only the response part of its
 * outcome. The class holds no state besides that client.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.PaymentLibrary.Core;
using GalriVio.PaymentLibrary.Core.Interfaces;
using GalriVio.PaymentLibrary.Core.Models.Platform;

namespace GalriVio.Client.PaymentLibrary.Services;

/// <summary>
/// <see cref="IPlatformPaymentApiClient"/> over the GalriVio API: each call is one POST to its
/// <see cref="PaymentEndpoints"/> path. A call that fails (no network, server error, cancelled)
/// comes back as a response with Success false and the reason in Message; it does not throw.
/// </summary>
public class PlatformPaymentApiClient : IPlatformPaymentApiClient
{
    /// <summary>
    /// The only dependency; every call goes through its SendPostRequestWithOutcomeAsync.
    /// </summary>
    private readonly IApiClientService _apiClient;

    public PlatformPaymentApiClient(IApiClientService apiClient)
    {
        _apiClient = apiClient;
    }

    /// <summary>
    /// Config takes no request body, so it uses the body-less PostAsync overload.
    /// </summary>
    public Task<PaymentConfigResponse> GetPaymentConfigAsync(CancellationToken cancellationToken = default)
        => PostAsync<PaymentConfigResponse>(PaymentEndpoints.PaymentsConfig, cancellationToken);

    /// <summary>
    /// Each call that carries a request maps one request type to one response type, and the generic
    /// arguments must match what the endpoint returns.
    /// </summary>
    public Task<PaymentCheckoutCreateResponse> CreateCheckoutAsync(PaymentCheckoutCreateRequest request, CancellationToken cancellationToken = default)
        => PostAsync<PaymentCheckoutCreateRequest, PaymentCheckoutCreateResponse>(PaymentEndpoints.PaymentsCheckoutCreate, request, cancellationToken);

    public Task<PaymentStatusResponse> GetPaymentStatusAsync(PaymentStatusRequest request, CancellationToken cancellationToken = default)
        => PostAsync<PaymentStatusRequest, PaymentStatusResponse>(PaymentEndpoints.PaymentsStatus, request, cancellationToken);

    public Task<PaymentCancelResponse> CancelPaymentAsync(PaymentCancelRequest request, CancellationToken cancellationToken = default)
        => PostAsync<PaymentCancelRequest, PaymentCancelResponse>(PaymentEndpoints.PaymentsCancel, request, cancellationToken);

    public Task<PaymentReaderRegisterResponse> RegisterReaderAsync(PaymentReaderRegisterRequest request, CancellationToken cancellationToken = default)
        => PostAsync<PaymentReaderRegisterRequest, PaymentReaderRegisterResponse>(PaymentEndpoints.PaymentsTerminalReadersRegister, request, cancellationToken);

    /// <summary>
    /// Like config, listing readers sends no body.
    /// </summary>
    public Task<PaymentReaderListResponse> ListReadersAsync(CancellationToken cancellationToken = default)
        => PostAsync<PaymentReaderListResponse>(PaymentEndpoints.PaymentsTerminalReadersList, cancellationToken);

    public Task<PaymentTerminalProcessResponse> ProcessTerminalPaymentAsync(PaymentTerminalProcessRequest request, CancellationToken cancellationToken = default)
        => PostAsync<PaymentTerminalProcessRequest, PaymentTerminalProcessResponse>(PaymentEndpoints.PaymentsTerminalProcess, request, cancellationToken);

    public Task<PaymentTerminalCancelActionResponse> CancelReaderActionAsync(PaymentTerminalCancelActionRequest request, CancellationToken cancellationToken = default)
        => PostAsync<PaymentTerminalCancelActionRequest, PaymentTerminalCancelActionResponse>(PaymentEndpoints.PaymentsTerminalCancelAction, request, cancellationToken);

    /// <summary>
    /// Sends the request as the POST body and unwraps the outcome. Anything else the outcome
    /// carries, such as whether the server was reached, is dropped, so callers here see only the
    /// response's Success and Message.
    /// </summary>
    private async Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest request, CancellationToken cancellationToken)
        where TResponse : PaymentResponseBase, new()
    {
        var outcome = await _apiClient.SendPostRequestWithOutcomeAsync<TRequest, TResponse>(
            endpoint, request, cancellationToken: cancellationToken);
        return outcome.Response;
    }

    /// <summary>
    /// Same as the overload above but with no request body, for the calls that need none.
    /// </summary>
    private async Task<TResponse> PostAsync<TResponse>(string endpoint, CancellationToken cancellationToken)
        where TResponse : PaymentResponseBase, new()
    {
        var outcome = await _apiClient.SendPostRequestWithOutcomeAsync<TResponse>(
            endpoint, cancellationToken: cancellationToken);
        return outcome.Response;
    }
}
