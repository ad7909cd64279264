/*
 * Request model carrying one AppCrashLogDtoModel in its AppCrashLog property.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.AppCrashLog;

public class PutAppCrashLogRequest
{
    public AppCrashLogDtoModel AppCrashLog { get; set; }
}
