using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.CaptureLibrary.Core.Constants;

/// <summary>
/// Each constant's value equals its name, so changing a value changes the key.
/// </summary>
public static class CaptureSettingsKeys
{
    /// <summary>
    /// One PickerEntry at admin scope. The list form below is kept locally as a list of entries.
    /// </summary>
    [EventSetting(SettingValueType.Json, Scope = SettingScope.Admin, JsonType = "PickerEntry")]
    public const string CameraSelected = "CameraSelected";
    [EventSetting(SettingValueType.Json, Scope = SettingScope.DeviceOnly, JsonType = "List<PickerEntry>")]
    public const string CameraSelectedList = "CameraSelectedList";
    [EventSetting(SettingValueType.Int)]
    public const string CameraSensorRotation = "CameraSensorRotation";
    
    /// <summary>
    /// These keys carry no EventSetting attribute, so no type, scope or group is declared for them.
    /// </summary>
    public const string FlashEffectEnabled  = "FlashEffectEnabled";
    public const string FlashEffectColor  = "FlashEffectColor";
    public const string FlashEffectThickness  = "FlashEffectThickness";
    public const string PreviewBrightness  = "PreviewBrightness";
    public const string DslrCapturePromptEnabled = "DslrCapturePromptEnabled";

    /// <summary>Photographer (dedicated) mode: no countdown — the photo is captured when the
    /// photographer presses the camera's own shutter button (DSLR/mirrorless; webcams have no
    /// such button so they keep the normal flow).</summary>
    [EventSetting(SettingValueType.Bool, ApiEditable = true, Group = "Capture",
        Description = "Photographer mode: no countdown; the photo is taken when the photographer presses " +
                      "the camera's own shutter button (tethered DSLR). Other cameras keep the normal flow.")]
    public const string PhotographerModeEnabled = "PhotographerModeEnabled";
}
