/*
 * A changelog response that adds the current version, the latest version and a list of releases to
 * the AppInfoResponse result code and success flag.
 */
using System.Collections.Generic;
using GalriVio.AppInformationLibrary.Core.Enums;

namespace GalriVio.AppInformationLibrary.Core.Models.Changelog;

public class GetChangelogResponse : AppInfoResponse
{
    public string CurrentVersion { get; set; }
    public string LatestVersion { get; set; }
    /// <summary>
    /// Starts empty, so releases can be added without a null check.
    /// </summary>
    public List<ChangelogReleaseDto> Releases { get; set; } = new();

    public GetChangelogResponse() { }
    public GetChangelogResponse(AppInfoResultCode resultCode, bool success = false)
    {
        Success = success;
        ResultCode = resultCode;
    }
}
