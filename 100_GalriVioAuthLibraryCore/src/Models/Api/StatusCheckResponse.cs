using GalriVio.AuthLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.AuthLibrary.Core.Models.Api;

/// <summary>
/// Reply to the periodic session status check.
/// </summary>
public class StatusCheckResponse : ApiResponse
{
    public AuthResultCode ResultCode { get; set; }
    public string? AppInfoVersion { get; set; }
}
