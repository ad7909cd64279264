using GalriVio.BaseClassLibrary.Core.Settings;
using GalriVio.UserDataLibrary.Core.Constants;

namespace GalriVio.FaceSwapLibrary.Core.Constants;

/// <summary>
/// Setting keys owned by FaceSwapLibrary.
/// </summary>
public static class FaceSwapSettingsKeys
{
  /// <summary>
  /// Account-scoped: default test input image for face swap.
  /// </summary>
  [AccountSetting(SettingValueType.Image, Description = "Face swap: default test input image")]
  public const string DefaultTestInputImage = "FaceSwapDefaultTestInputImage";

  /// <summary>
  /// Surprise mode for face swap: the kiosk picks the target instead of the guest.
  /// </summary>
  [EventSetting(SettingValueType.Bool, ApiEditable = true, Group = "AI",
    Description = "Surprise mode for face swap: the kiosk picks the target instead of the guest.")]
  public const string AiFaceSwapSurpriseActive = "AiFaceSwapSurpriseActive";

  /// <summary>Title of the face swap target selection screen.</summary>
  [EventSetting(SettingValueType.String, ApiEditable = true, Group = "AI", Default = "Select a Photo",
    Description = "Title of the face swap target selection screen.")]
  public const string FaceSwapPageTitle = "FaceSwapPageTitle";

  /// <summary>Background image for the face swap screen</summary>
  [EventSetting(SettingValueType.Image, Default = "welcomebackground.png")]
  public const string FaceSwapScreenBackground = "FaceSwapScreenBackground";

  /// <summary>Title of the face swap gallery selection screen.</summary>
  [EventSetting(SettingValueType.String, ApiEditable = true, Group = "AI",
    Description = "Title of the face swap gallery selection screen.")]
  public const string FaceSwapGalleriesPageTitle = "FaceSwapGalleriesPageTitle";

  /// <summary>Background image for the face swap gallery selection screen</summary>
  [EventSetting(SettingValueType.Image, Default = "welcomebackground.png")]
  public const string FaceSwapGalleriesScreenBackground = "FaceSwapGalleriesScreenBackground";

}
