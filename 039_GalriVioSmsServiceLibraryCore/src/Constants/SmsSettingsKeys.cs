using System;
using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.SmsServiceLibrary.Core.Constants
{
    /// <summary>
    /// Metadata keys for the SMS sharing feature — one source of truth for the API's settings endpoint,
    /// the admin settings UI, and the guest share page (mirrors the EmailService library pattern).
    /// </summary>
    public static class SmsSettingsKeys
    {
        /// <summary>
        /// Master switch: let guests share media by SMS.
        /// </summary>
        [EventSetting(
            SettingValueType.Bool,
            Scope = SettingScope.Event,
            Group = "SMS",
            ApiEditable = true,
            Default = "false",
            Description = "Let guests share their media by SMS.")]
        public const String SmsSharingEnabled = "SmsSharingEnabled";

        /// <summary>
        /// Active SMS provider.
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event,
            Default = "Twilio")]
        public const String SmsProvider = "SmsProvider";

        /// <summary>
        /// Sender name shown on the SMS (where the provider supports it).
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event,
            Group = "SMS",
            ApiEditable = true,
            Description = "Sender name shown on the SMS, where the provider supports it.")]
        public const String SmsSenderName = "SmsSenderName";

        /// <summary>
        /// Fallback sender when no alphanumeric sender name is set (or the provider needs a from-number).
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event,
            Default = "")]
        public const String SmsSenderPhone = "SmsSenderPhone";

        /// <summary>
        /// Default country calling code for guest numbers entered without a country (e.g. "+1", "+90").
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event,
            Group = "SMS",
            ApiEditable = true,
            Description = "Default country calling code for guest phone numbers (for example +1, +90).")]
        public const String SmsCountryCode = "SmsCountryCode";

        /// <summary>
        /// ISO code of the selected default country (e.g. "NL").
        /// </summary>
        [EventSetting(SettingValueType.String)]
        public const String SmsCountryIso = "SmsCountryIso";

        /// <summary>
        /// Provider account identifier used in the request path (Twilio: Account SID).
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event,
            Default = "")]
        public const String SmsAccountId = "SmsAccountId";

        /// <summary>
        /// Provider secret token (Twilio: Auth Token). System-scoped.
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.System,
            Default = "")]
        public const String SmsAuthKey = "SmsAuthKey";

        /// <summary>
        /// Optional provider API base URL override (e.g. Twilio host for testing).
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event)]
        public const String SmsApiBaseUrl = "SmsApiBaseUrl";

        /// <summary>
        /// Bearer token for token-based providers (MessageBird, etc.). System-scoped.
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.System)]
        public const String SmsAccessToken = "SmsAccessToken";

        /// <summary>
        /// SMS message template.
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event,
            Group = "SMS",
            ApiEditable = true,
            Default = "",
            Description = "Text of the SMS guests receive with their media link.")]
        public const String SmsMessageTemplate = "SmsMessageTemplate";

        /// <summary>
        /// Test recipient used by the settings dialog's "Send test SMS" action.
        /// </summary>
        [EventSetting(
            SettingValueType.String,
            Scope = SettingScope.Event,
            Default = "")]
        public const String SmsTestPhoneNumber = "SmsTestPhoneNumber";

        /// <summary>
        /// Whether the guest share screen offers the SMS option (mirrors IsEmailVisible).
        /// </summary>
        [EventSetting(
            SettingValueType.Bool,
            Scope = SettingScope.Event,
            Group = "Sharing",
            ApiEditable = true,
            Description = "Show the SMS option on the sharing screen.")]
        public const String IsSmsVisible = "IsSmsVisible";
    }
}
