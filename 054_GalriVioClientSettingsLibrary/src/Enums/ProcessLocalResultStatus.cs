namespace GalriVio.Client.SettingsLibrary.Enums;

/// <summary>
/// Implicit values 0 to 12 follow declaration order; inserting a member shifts every later number.
/// </summary>
public enum ProcessLocalResultStatus
{
    Initialized,
    RequestSet,
    ReadyToStart,
    ProcessStarted,
    ProcessResultGet,
    ImportImagesStarted,
    Completed,
    ReadyToUploadInput,
    SearchingStatus,
    Importing,
    Imported,
    WaitingDownload,
    Failed,
    CannotLoadAllEffectImagesFromServer,
    GalleryLocalSelection,
    GalleryLocalSucess
}
