namespace GalriVio.PhotoCaptureFlowLibrary.Core.Constants;

/// <summary>
/// Setting keys of the guest's capture flow.
/// </summary>
public static class CaptureFlowSettingsKeys
{
}
