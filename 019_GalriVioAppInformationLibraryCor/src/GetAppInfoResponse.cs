/*
 * An app info response that carries the application data and an AppInfoVersion string, with
 * constructors for a bare success flag or a result code.
 */
using GalriVio.AppInformationLibrary.Core.Enums;
using System.Net;

namespace GalriVio.AppInformationLibrary.Core.Models;

public class GetAppInfoResponse : AppInfoResponse
{
    public GetAppInfoResponse() { }
    /// <summary>
    /// Leaves ResultCode at its default, AppDoesNotExist, even when success is true.
    /// </summary>
    public GetAppInfoResponse(bool success)
    {
        Success = success;
    }
    public GetAppInfoResponse(AppInfoResultCode resultCode, bool success = false)
    {
        Success = success;
        ResultCode = resultCode;
    }
    /// <summary>
    /// This instance method ignores the current object and returns a new response with Success
    /// true, result code Success and HTTP status 200.
    /// </summary>
    public GetAppInfoResponse SuccessResponse(ApplicationInformationDTO dto)
    {
        return new GetAppInfoResponse(AppInfoResultCode.Success, true)
        {
            ApplicationInfo = dto,
            StatusCode = HttpStatusCode.OK
        };
    }

    public ApplicationInformationDTO? ApplicationInfo { get; set; }
    public string? AppInfoVersion { get; set; }
}
