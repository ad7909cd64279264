/*
 * Declares async calls for Stripe Connect onboarding. Each takes a request model and returns an
 * ApiResponse-derived result, with an optional cancellation token.
 */
using GalriVio.PaymentLibrary.Core.Models.Stripe;

namespace GalriVio.PaymentLibrary.Core.Interfaces;

/// <summary>
/// Client for the platform's Stripe Connect onboarding endpoints.
/// </summary>
public interface IPaymentApiClient
{
    /// <summary>
    /// The request carries only a State string, and the returned Url is nullable.
    /// </summary>
    Task<StripeAuthorizeUrlResponse> GetStripeConnectAuthorizeUrlAsync(StripeAuthorizeUrlRequest request, CancellationToken cancellationToken = default);

    Task<StripeExchangeTokenResponse> ExchangeStripeConnectTokenAsync(StripeExchangeTokenRequest request, CancellationToken cancellationToken = default);

    Task<StripeDeauthorizeResponse> DeauthorizeStripeConnectAsync(StripeDeauthorizeRequest request, CancellationToken cancellationToken = default);

    Task<StripeTestConnectionResponse> TestStripeConnectionAsync(StripeTestConnectionRequest request, CancellationToken cancellationToken = default);
}
