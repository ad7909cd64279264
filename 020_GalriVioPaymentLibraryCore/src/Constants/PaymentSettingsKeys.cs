/*
 * Declares the string keys of the payment feature's event settings. Each const is paired with an
 * EventSetting attribute that records its value type and, where given, its scope, default,
 * minimum, group, API-editability and description. Each value equals its field name except the
 * Stripe Connect and manual-key entries, which use an underscore form such as
 * StripeConnect_AccessToken. So changing a value changes the key itself, while renaming a field
 * does not. Entries marked SettingScope.Internal hold account tokens, the account id and the
 * tenant's secret key. Most others are TenantApp-scoped, while PrintMinimumPaymentCount and the
 * screen copy and media settings pass no Scope argument.
 */
using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.PaymentLibrary.Core.Constants;

/// <summary>
/// EventSetting keys owned by the payment feature: package prices, Stripe
/// connection state, QR payment state and per-screen copy / backgrounds.
/// </summary>
public static class PaymentSettingsKeys
{
    #region Package Pricing

    /// <summary>
    /// Typed as Json with JsonType PickerEntry, and its default is the plain text USD. The currency
    /// symbol shown to guests is the separate CurrencySymbol setting, so the two are set
    /// independently.
    /// </summary>
    [EventSetting(SettingValueType.Json, Scope = SettingScope.TenantApp, Default = "USD", JsonType = "PickerEntry")]
    public const string PaymentCurrency = "PaymentCurrency";

    /// <summary>
    /// Amount subtracted from the pay-per-pack price per photo already taken in
    /// the session.
    /// </summary>
    [EventSetting(SettingValueType.Number, Scope = SettingScope.TenantApp)]
    public const string PrintPrice = "PrintPrice";

    /// <summary>
    /// Minimum photos the guest must take before the system allows going to
    /// pay.
    /// </summary>
    [EventSetting(SettingValueType.Int, Default = "0")]
    public const string PrintMinimumPaymentCount = "PrintMinimumPaymentCount";

    /// <summary>
    /// Name of the pay-per-package product.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp, Default = "Print")]
    public const string PrintProductName = "PrintProductName";

    /// <summary>
    /// A String setting, unlike the Number-typed PrintPrice, so any structure inside it is left to
    /// whatever code reads it.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string PrintPriceData = "PrintPriceData";

    /// <summary>Subtitle of the pay-per-package product.</summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp, Default = "Take it home: 1 photo print.")]
    public const string PrintProductSubtitle = "PrintProductSubtitle";

    /// <summary>
    /// Display text only, separate from the PaymentCurrency code. It is ApiEditable in the Payment
    /// group, like the screen copy further down.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp, ApiEditable = true, Group = "Payment", Default = "$", Description = "Currency symbol shown on the payment screens (for example $, €, ₺).")]
    public const string CurrencySymbol = "CurrencySymbol";

    /// <summary>
    /// Price of the download package.
    /// </summary>
    [EventSetting(SettingValueType.Number, Scope = SettingScope.TenantApp)]
    public const string DownloadPrice = "DownloadPrice";

    /// <summary>
    /// Defaults to Download. The print counterpart, PrintProductName, is not marked ApiEditable, so
    /// only the download name is open to API editing.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp, ApiEditable = true, Group = "Payment", Default = "Download", Description = "Name of the digital download option on the payment screen.")]
    public const string DownloadProductName = "DownloadProductName";

    /// <summary>
    /// String partner of the Number-typed DownloadPrice, mirroring PrintPriceData.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string DownloadPriceData = "DownloadPriceData";

    /// <summary>
    /// Declares no Default, unlike PrintProductSubtitle, which has one.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp, ApiEditable = true, Group = "Payment", Description = "Subtitle of the digital download option on the payment screen.")]
    public const string DownloadProductSubtitle = "DownloadProductSubtitle";

    /// <summary>
    /// Whether the QR payment option is shown on the payment screen.
    /// </summary>
    [EventSetting(SettingValueType.Json, Scope = SettingScope.TenantApp, JsonType = "QrPaymentOption")]
    public const string QrPaymentActive = "QrPaymentActive";

    /// <summary>Payment provider name.</summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string PaymentProvider = "PaymentProvider";

    /// <summary>Payment provider account id of the tenant.</summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string PaymentProviderId = "PaymentProviderId";

    /// <summary>
    /// Which pricing features are shown on payment screens.
    /// </summary>
    [EventSetting(SettingValueType.Json, Scope = SettingScope.TenantApp, JsonType = "FeaturePricingOption")]
    public const string FeaturePricingOption = "FeaturePricingOption";

    /// <summary>
    /// When the client asks for pricing.
    /// </summary>
    [EventSetting(SettingValueType.Json, Scope = SettingScope.TenantApp, JsonType = "PageTimingOption")]
    public const string PricingTimingOption = "PricingTimingOption";

    /// <summary>
    /// Seconds the guest has to complete a QR payment before the screen
    /// times out.
    /// </summary>
    [EventSetting(SettingValueType.Int, Scope = SettingScope.TenantApp, ApiEditable = true, Group = "Payment", Min = 0, Description = "Seconds the guest has to complete a QR payment before the screen times out.")]
    public const string QrPaymentTimeoutSeconds = "QrPaymentTimeoutSeconds";

    /// <summary>
    /// TenantApp Bool with no Default. The account details are kept in the Internal-scoped Stripe
    /// Connect keys further down.
    /// </summary>
    [EventSetting(SettingValueType.Bool, Scope = SettingScope.TenantApp)]
    public const string PaymentConnected = "PaymentConnected";

    /// <summary>
    /// A free-form String rather than an enum or picker, so the attribute places no limit on its
    /// values.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string StripeConnectionMode = "StripeConnectionMode";

    #endregion Package Pricing

    #region Card Reader And Connect Account

    /// <summary>
    /// Defaults to false, as does CardReaderFirst; both are TenantApp Bool settings.
    /// </summary>
    [EventSetting(SettingValueType.Bool, Scope = SettingScope.TenantApp, Default = "false")]
    public const string CardReaderEnabled = "CardReaderEnabled";

    /// <summary>
    /// Reader id stored beside its label. PaymentReaderInfo carries the same ReaderId and Label
    /// pair, and PaymentTerminalProcessRequest takes a ReaderId.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string StripeTerminalReaderId = "StripeTerminalReaderId";

    /// <summary>
    /// Free text label paired with StripeTerminalReaderId.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string StripeTerminalReaderLabel = "StripeTerminalReaderLabel";

    /// <summary>
    /// Bool ordering flag, false unless set.
    /// </summary>
    [EventSetting(SettingValueType.Bool, Scope = SettingScope.TenantApp, Default = "false")]
    public const string CardReaderFirst = "CardReaderFirst";

    /// <summary>
    /// Stripe Connect OAuth access token of the connected account.
    /// Internal-only.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.Internal)]
    public const string StripeConnectAccessToken = "StripeConnect_AccessToken";

    /// <summary>
    /// Internal scope, matching the access token.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.Internal)]
    public const string StripeConnectRefreshToken = "StripeConnect_RefreshToken";

    /// <summary>
    /// Internal scope like the tokens. StripeExchangeTokenResponse returns a StripeUserId field of
    /// the same string kind.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.Internal)]
    public const string StripeConnectAccountId = "StripeConnect_AccountId";

    /// <summary>
    /// Unlike the token, account-id and secret-key entries, the publishable key is TenantApp-scoped
    /// rather than Internal.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.TenantApp)]
    public const string StripeConnectPublishableKey = "StripeConnect_PublishableKey";

    /// <summary>
    /// The tenant's own Stripe secret key. Internal-only.
    /// </summary>
    [EventSetting(SettingValueType.String, Scope = SettingScope.Internal)]
    public const string StripeManualSecretKey = "StripeManual_SecretKey";

    #endregion Card Reader And Connect Account

    #region Implementation-only Payment Settings

    /// <summary>
    /// Has no Scope argument and defaults to false, so the watermark is off until it is set.
    /// </summary>
    [EventSetting(SettingValueType.Bool, ApiEditable = true, Group = "Payment", Default = "false", Description = "Show a watermark on the result until the guest pays.")]
    public const string WatermarkEnabled = "WatermarkEnabled";

    /// <summary>
    /// Image name with no default value.
    /// </summary>
    [EventSetting(SettingValueType.ImageName)]
    public const string WatermarkImage = "WatermarkImage";

    /// <summary>
    /// The copy settings from here through PaymentSuccessInstructionText are all ApiEditable in the
    /// Payment group with no Scope. The three success-screen texts declare no Default.
    /// </summary>
    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Default = "Pick Your Fun!", Description = "Title of the payment screen.")]
    public const string PaymentTitleText = "PaymentTitleText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Default = "Choose how you want your photos — and how many!", Description = "Subtitle of the payment screen.")]
    public const string PaymentSubtitleText = "PaymentSubtitleText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Default = "Almost There!", Description = "Title of the QR payment screen.")]
    public const string PaymentQRTitleText = "PaymentQRTitleText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Default = "Complete your payment to keep the fun going.", Description = "Subtitle of the QR payment screen.")]
    public const string PaymentQRSubtitleText = "PaymentQRSubtitleText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Default = "Scan the QR to control the session via your phone", Description = "Instruction text under the payment QR code.")]
    public const string PaymentQRInstructionText = "PaymentQRInstructionText";

    /// <summary>
    /// Paired with PaymentPayPrefixText: this one labels the button for a free session, the other
    /// for a paid one.
    /// </summary>
    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Default = "Let's Go", Description = "Text of the continue button when the session is free.")]
    public const string PaymentFreeButtonText = "PaymentFreeButtonText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Default = "Let's Go – Pay", Description = "Text before the price on the pay button.")]
    public const string PaymentPayPrefixText = "PaymentPayPrefixText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Description = "Title of the payment success screen.")]
    public const string PaymentSuccessTitleText = "PaymentSuccessTitleText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Description = "Subtitle of the payment success screen.")]
    public const string PaymentSuccessSubtitleText = "PaymentSuccessSubtitleText";

    [EventSetting(SettingValueType.String, ApiEditable = true, Group = "Payment", Description = "Button text on the payment success screen.")]
    public const string PaymentSuccessInstructionText = "PaymentSuccessInstructionText";

    /// <summary>
    /// Image with default welcomebackground.png. Its group label differs from the Payment group
    /// used above, and it is not ApiEditable.
    /// </summary>
    [EventSetting(SettingValueType.ImageName, Group = "Odeme ekranlarinin metinleri ve arka plani", Default = "welcomebackground.png")]
    public const string PaymentScreenBackground = "PaymentScreenBackground";

    /// <summary>
    /// Typed ImageName, in the same group as the background, with no default.
    /// </summary>
    [EventSetting(SettingValueType.ImageName, Group = "Odeme ekranlarinin metinleri ve arka plani")]
    public const string VoiceMakePayment = "VoiceMakePayment";

    /// <summary>
    /// Same type and group as VoiceMakePayment.
    /// </summary>
    [EventSetting(SettingValueType.ImageName, Group = "Odeme ekranlarinin metinleri ve arka plani")]
    public const string VoicePaymentSuccessful = "VoicePaymentSuccessful";

    #endregion Implementation-only Payment Settings
}
