/*
 * Carries one crash report as plain values: the error's message, type, stack trace and source,
 * when it occurred, and the app, platform, device and network state at that moment.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// A crash report as the client sends it.
/// </summary>
public class AppCrashLogDtoModel
{
    public string AppVersion { get; set; }
    public DateTime OccurredAt { get; set; }
    public string DeviceModel { get; set; }
    public string Environment { get; set; }
    public string NetworkStatus { get; set; }
    public string OsVersion { get; set; }
    public string Platform { get; set; }
    public string StackTrace { get; set; }
    public string Source { get; set; }
    public string ErrorMessage { get; set; }
    public string ExceptionType { get; set; }
    /// <summary>
    /// The inner exception is kept as two flat strings next to the outer one.
    /// </summary>
    public string InnerExceptionMessage { get; set; }
    public string InnerExceptionType { get; set; }
    public string Manufacturer { get; set; }
}
