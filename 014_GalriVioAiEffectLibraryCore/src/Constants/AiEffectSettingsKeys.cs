/*
 * Declares setting key names as constants, each tagged with an attribute that gives its value type
 * and, for most, a group, description or default. The first key is an account setting and the rest
 * are event settings. Every event key uses nameof, so its stored string equals the constant's name
 * and renaming the constant changes the key.
 */
using GalriVio.BaseClassLibrary.Core.Settings;
using GalriVio.UserDataLibrary.Core.Constants;

namespace GalriVio.AiEffectLibrary.Core.Constants;

public static class AiEffectSettingsKeys
{
    /// <summary>
    /// The key is a literal rather than nameof, so renaming this constant leaves the stored key
    /// unchanged.
    /// </summary>
    [AccountSetting(SettingValueType.Image, Description = "AI efekt: default test input image")]
    public const string DefaultTestInputImage = "AiEffectDefaultTestInputImage";

    // --- Event-engine settings ---
    [EventSetting(SettingValueType.Bool, Group = "AI", ApiEditable = true,
        Description = "Surprise mode for AI effects: the kiosk picks the effect instead of the guest.")]
    public const string AiEffectSurpriseActive = nameof(AiEffectSurpriseActive);
    /// <summary>
    /// Default supplies the title's starting text.
    /// </summary>
    [EventSetting(SettingValueType.String, Group = "AI", ApiEditable = true, Default = "Select AI Effect",
        Description = "Title of the AI effect selection screen.")]
    public const string AIEffectPageTitle = nameof(AIEffectPageTitle);
    /// <summary>
    /// Unlike its neighbours, it has no Group, ApiEditable flag or Description, only a default
    /// image file name.
    /// </summary>
    [EventSetting(SettingValueType.Image, Default = "welcomebackground.png")]
    public const string AIEffectScreenBackground = nameof(AIEffectScreenBackground);

    [EventSetting(SettingValueType.Bool, Group = "AI", ApiEditable = true,
        Description = "Show an Original card on the AI effect screen; choosing it uses the capture without an effect and spends no credits.")]
    public const string AiEffectAllowOriginal = nameof(AiEffectAllowOriginal);

    /// <summary>
    /// Works with AiEffectAllowOriginal, which decides whether the card showing this text appears.
    /// </summary>
    [EventSetting(SettingValueType.String, Group = "AI", ApiEditable = true,
        Description = "Text of the Original card on the AI effect screen. Empty uses the default text.")]
    public const string AIEffectOriginalCardText = nameof(AIEffectOriginalCardText);
}
