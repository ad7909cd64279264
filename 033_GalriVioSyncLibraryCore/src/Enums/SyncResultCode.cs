/*
 * Lists the outcomes a sync operation can report, each with a Description attribute holding its
 * message text. SyncResponse treats Success as the only successful outcome, and it fills an empty
 * message from the code.
 */
using System.ComponentModel;

namespace GalriVio.SyncLibrary.Core.Enums;

/// <summary>
/// Members take implicit values in declaration order, so inserting or reordering members changes
/// the numbers of every later one.
/// </summary>
public enum SyncResultCode
{
    /// <summary>
    /// Declared first, so it has value 0, the default of an unset field.
    /// </summary>
    [Description("Success")] Success,

    [Description("The record was changed on the server. The current server copy is attached.")]
    VersionConflict,

    [Description("The record was deleted on the server.")]
    RecordDeleted,

    [Description("Record not found.")] NotFound,

    [Description("You do not have permission for this operation.")]
    Forbidden,

    [Description("You do not have permission to change one of the fields you changed.")]
    FieldForbidden,

    [Description("A record with the same unique value already exists. Its id is attached.")]
    DuplicateKey,

    [Description("The record is used by other records and cannot be deleted.")]
    InUse,

    [Description("A list item has an empty or duplicated key.")]
    InvalidListKey,

    [Description("Request is not valid.")] RequestIsNotValid,
    
    [Description("Token is not valid.")] TokenIsNotValid,

    [Description("Unknown error.")]
    UnknownError,
    
    [Description("Not enough AI credits.")]
    InsufficientCredits,
    
    [Description("An external service is temporarily unavailable. Try again.")]
    ServiceUnavailable,
    
    [Description("The request was understood but produced no usable result.")]
    EmptyResult,
}
