/*
 * Holds one captured exception as a local database row: exception types and messages, stack trace,
 * source, device, OS, app and network details, and when it happened. GetDtoModel turns a row into
 * the transfer model that is sent for reporting. The row also carries a local id, creation and
 * update times, and a deleted flag used by local storage. A new instance starts with empty strings
 * rather than nulls, so every text field can be copied into the DTO without null checks.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.UserDataLibrary.Models.Entities;

public class AppCrashLogLocalEntity : IDbEntityObject
{
    public string InnerExceptionMessage { get; set; } = string.Empty;
    public string InnerExceptionType { get; set; } = string.Empty;
    public string ExceptionType { get; set; } = string.Empty;
    public string ErrorMessage { get; set; } = string.Empty;
    public string StackTrace { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to DateTime.MinValue until set; it is copied unchanged, with no time zone
    /// conversion.
    /// </summary>
    public DateTime OccurredAt { get; set; }
    public string DeviceModel { get; set; } = string.Empty;
    public string Manufacturer { get; set; } = string.Empty;
    public string OsVersion { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public string Environment { get; set; } = string.Empty;
    public string NetworkStatus { get; set; } = string.Empty;

    public AppCrashLogLocalEntity() { }

    /// <summary>
    /// Copies each crash field by value into a new DTO. LocalId, GeneratedTime, UpdatedTime and
    /// Deleted stay local and are not sent.
    /// </summary>
    public AppCrashLogDtoModel GetDtoModel()
    {
        return new AppCrashLogDtoModel
        {
            AppVersion = AppVersion,
            OccurredAt = OccurredAt,
            DeviceModel = DeviceModel,
            Environment = Environment,
            NetworkStatus = NetworkStatus,
            OsVersion = OsVersion,
            Platform = Platform,
            StackTrace = StackTrace,
            Source = Source,
            ErrorMessage = ErrorMessage,
            ExceptionType = ExceptionType,
            InnerExceptionMessage = InnerExceptionMessage,
            InnerExceptionType = InnerExceptionType,
            Manufacturer = Manufacturer
        };
    }

    public int LocalId { get; set; }
    public DateTime GeneratedTime { get; set; }
    public DateTime UpdatedTime { get; set; }
    public bool Deleted { get; set; }
}
