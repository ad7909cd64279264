namespace GalriVio.Client.SettingsLibrary.Enums;

/// <summary>
/// Implicit values 0 to 9 follow declaration order; inserting a member shifts every later number.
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
    Failed,
    CannotLoadAllEffectImagesFromServer,
    GalleryLocalSucess
}
