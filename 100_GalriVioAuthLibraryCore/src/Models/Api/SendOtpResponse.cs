using GalriVio.AuthLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.AuthLibrary.Core.Models.Api;

/// <summary>
/// Reply to a request for a one-time login code sent by email.
/// </summary>
public class SendOtpResponse : ApiResponse
{
    public AuthResultCode ResultCode { get; set; }

    /// <summary>
    /// Seconds to wait before another code may be requested; null when no wait is asked for.
    /// </summary>
    public int? RetryAfterSeconds { get; set; }
}
