/*
 * Declares the asynchronous calls a platform payment client offers: reading payment configuration,
 * creating, querying and cancelling checkouts, and registering, listing and driving card readers.
 */
using System.Threading;
using System.Threading.Tasks;
using GalriVio.PaymentLibrary.Core.Models.Platform;

namespace GalriVio.PaymentLibrary.Core.Interfaces;

/// <summary>
/// Every method returns a task of its own response type and takes an optional cancellation token
/// that defaults to none.
/// </summary>
public interface IPlatformPaymentApiClient
{
    Task<PaymentConfigResponse> GetPaymentConfigAsync(CancellationToken cancellationToken = default);

    Task<PaymentCheckoutCreateResponse> CreateCheckoutAsync(PaymentCheckoutCreateRequest request, CancellationToken cancellationToken = default);

    Task<PaymentStatusResponse> GetPaymentStatusAsync(PaymentStatusRequest request, CancellationToken cancellationToken = default);

    Task<PaymentCancelResponse> CancelPaymentAsync(PaymentCancelRequest request, CancellationToken cancellationToken = default);

    Task<PaymentReaderRegisterResponse> RegisterReaderAsync(PaymentReaderRegisterRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other reader calls, listing takes no request object, only the token.
    /// </summary>
    Task<PaymentReaderListResponse> ListReadersAsync(CancellationToken cancellationToken = default);

    Task<PaymentTerminalProcessResponse> ProcessTerminalPaymentAsync(PaymentTerminalProcessRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Targets a reader action, separate from CancelPaymentAsync.
    /// </summary>
    Task<PaymentTerminalCancelActionResponse> CancelReaderActionAsync(PaymentTerminalCancelActionRequest request, CancellationToken cancellationToken = default);
}
