/*
 * Declares the result codes returned by user-data operations and the general file-type and
 * display-mode enums; only some result codes carry a Description with a readable message.
 */
using System.ComponentModel;

namespace GalriVio.UserDataLibrary.Core.Enums;

public enum UserDataResultCode
{
    /// <summary>
    /// UnknownError is first and so has value 0, which makes an unset or default result code read
    /// as an error, not as Success; members have no explicit values, so inserting or reordering
    /// them shifts the numbers that follow.
    /// </summary>
    [Description("Unknown Error Occurred")]
    UnknownError,

    [Description("Request Is Not Valid")]
    RequestIsNotValid,
    [Description("Successful")]
    Success,

    ImageNotFound,
    VideoNotFound,
    AudioNotFound,

    SessionNotFound,

    Unauthorized,
    LicenseNotFound,
    WhiteLabelNotAllowed,
    WhiteLabelNotFound,
    RecentVersionFound,
    Conflict,

    AppDoesNotExist,

    CreateError,

    EventNotFound,

    [Description("Entity was deleted on the server (tombstone) — remove local copy")]
    Deleted,

    [Description("The file is not a valid media of the expected type")]
    InvalidMediaFormat,

    [Description("Upload not found or expired")]
    UploadNotFound,

    [Description("Upload is missing chunks")]
    UploadIncomplete,

    [Description("Uploaded file does not match the declared size or hash")]
    IntegrityMismatch,

    [Description("File format is not supported or exceeds its size limit")]
    UnsupportedFileFormat,

    [Description("Document not found")]
    DocumentNotFound,
    None,
}

public enum FileType
{
    /// <summary>
    /// Unknown is value 0 and therefore the default for an unset FileType.
    /// </summary>
    Unknown,
    Image,
    Video,
    Document,
    Pdf,
    Audio,
    Archive
}

public enum MediaDisplayMode
{
    Contain,
    Cover,
    Fill,
    DrawMode,
    Real,
}
