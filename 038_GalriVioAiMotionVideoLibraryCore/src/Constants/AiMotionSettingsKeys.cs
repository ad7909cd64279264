/*
 * Declares the string keys for AI motion settings. Each constant carries an attribute that marks
 * it as an account-level or event-level setting and gives its value type and description. Some
 * attributes also give a group, API editability or a default.
 */
using GalriVio.BaseClassLibrary.Core.Settings;
using GalriVio.UserDataLibrary.Core.Constants;

namespace GalriVio.AiMotionVideoLibrary.Core.Constants
{
    public static class AiMotionSettingsKeys
    {
        /// <summary>
        /// This is the only account-level key here; the other three are event settings.
        /// </summary>
        [AccountSetting(SettingValueType.Image, Description = "AI Motion: default test input image")]
        public const string DefaultTestInputImage = "AiMotionVideoDefaultTestInputImage";

        [EventSetting(SettingValueType.Bool, ApiEditable = true, Group = "AI",
            Description =
                "Surprise mode for AI motion: the kiosk picks the motion instead of the guest.")]
        public const string AiMotionSurpriseActive = "AiMotionSurpriseActive";

        [EventSetting(SettingValueType.String, ApiEditable = true, Group = "AI",
            Description = "Title of the AI motion selection screen. Empty uses the default title.")]
        public const string AIVideoPageTitle = "AIVideoPageTitle";

        /// <summary>
        /// Unlike the other event keys, this one declares a default value and sets no group or API
        /// editability.
        /// </summary>
        [EventSetting(SettingValueType.String, Default = "welcomebackground.png")]
        public const string AIVideoEffectScreenBackground = "AIVideoEffectScreenBackground";
    }
}
