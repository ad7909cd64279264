using GalriVio.BaseClassLibrary.Core.Settings;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// The class represents a model that describes a white label settings like Event model
/// </summary>
public class WhiteLabelingDtoModel
{
    /// <summary>
    /// Gets or sets a flag whether white label is enabled
    /// </summary>
    [EventSetting(SettingValueType.Bool, ApiEditable = true,
        Description = "Turn white label branding on for the account (app and microsite).",
        Group = "White label")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets a flag whether white label microsite is enabled (null = inherit app setting)
    /// </summary>
    [EventSetting(SettingValueType.Bool, ApiEditable = true,
        Description = "Turn white label branding on for the guest microsite.",
        Group = "White label")]
    public bool? MicrositeEnabled { get; set; }

    /// <summary>
    /// Gets or sets whitelabel domain address
    /// </summary>
    [EventSetting(SettingValueType.String, Group = "White label")]
    public string? DomainAddress { get; set; }

    /// <summary>
    /// DNS TXT record <c>_vc-…</c> issued by Cloudflare for this hostname
    /// (cf-custom-hostname <c>ownership_verification</c>). Add exactly this record at the
    /// hostname's DNS provider; Cloudflare copies it upon ownership validation.
    /// </summary>
    [EventSetting(SettingValueType.String, Group = "White label")]
    public string? TxtRecordVerifyId { get; set; }

    /// <summary>
    /// DNS TXT record <c>_cf-…</c> issued by Cloudflare for this hostname
    /// (cf-custom-hostname <c>ownership_verification_http.http_url</c>:
    /// <c>_cf-custom-hostname.&lt;host&gt;</c>). Add exactly this record at the
    /// hostname's DNS provider; Cloudflare copies it upon ownership validation.
    /// </summary>
    [EventSetting(SettingValueType.String, Group = "White label")]
    public string? TxtRecordVerifyName { get; set; }

    /// <summary>
    /// Gets or sets whitelabel app logo image content id
    /// </summary>
    [EventSetting(SettingValueType.Media, Group = "White label")]
    public MediaInfoDtoModel? AppLogo { get; set; }

    /// <summary>
    /// Gets or sets whitelabel app square logo image content id
    /// </summary>
    [EventSetting(SettingValueType.Media, Group = "White label")]
    public MediaInfoDtoModel? AppSquareLogo { get; set; }

    /// <summary>
    /// Gets or sets whitelabel website logo image content id
    /// </summary>
    [EventSetting(SettingValueType.Media, Group = "White label")]
    public MediaInfoDtoModel? WebsiteLogo { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite background color
    /// </summary>
    [EventSetting(SettingValueType.Color, ApiEditable = true, Description = "Microsite background color.", Group = "White label",
        JsonType = nameof(ColorSettingEntry))]
    public ColorSettingEntry? BackgroundColor { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite primary text color
    /// </summary>
    [EventSetting(SettingValueType.Color, ApiEditable = true, Description = "Microsite main text color.", Group = "White label",
        JsonType = nameof(ColorSettingEntry))]
    public ColorSettingEntry? PrimaryTextColor { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite secondary text color
    /// </summary>
    [EventSetting(SettingValueType.Color, ApiEditable = true, Description = "Microsite secondary text color.", Group = "White label",
        JsonType = nameof(ColorSettingEntry))]
    public ColorSettingEntry? SecondaryTextColor { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite button text color
    /// </summary>
    [EventSetting(SettingValueType.Color, ApiEditable = true, Description = "Microsite button text color.", Group = "White label",
        JsonType = nameof(ColorSettingEntry))]
    public ColorSettingEntry? ButtonTextColor { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite button background color
    /// </summary>
    [EventSetting(SettingValueType.Color, ApiEditable = true, Description = "Microsite button background color.", Group = "White label",
        JsonType = nameof(ColorSettingEntry))]
    public ColorSettingEntry? ButtonBackgroundColor { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite QrCode background color
    /// </summary>
    [EventSetting(SettingValueType.Color, ApiEditable = true, Description = "Background color behind the QR code on the microsite.",
        Group = "White label", JsonType = nameof(ColorSettingEntry))]
    public ColorSettingEntry? QRBackgroundColor { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite countdown color
    /// </summary>
    [EventSetting(SettingValueType.Color, ApiEditable = true, Description = "Countdown color.", Group = "White label",
        JsonType = nameof(ColorSettingEntry))]
    public ColorSettingEntry? CountdownColor { get; set; }

    /// <summary>
    /// Gets or sets the microsite title text
    /// </summary>
    [EventSetting(SettingValueType.String, ApiEditable = true, Description = "Title shown on the guest microsite.", Group = "White label")]
    public string? TitleText { get; set; }

    /// <summary>
    /// Gets or sets the microsite copyright text
    /// </summary>
    [EventSetting(SettingValueType.String, ApiEditable = true, Description = "Copyright line in the microsite footer.", Group = "White label")]
    public string? CopyrightText { get; set; }

    /// <summary>
    /// Gets or sets the microsite company name text
    /// </summary>
    [EventSetting(SettingValueType.String, ApiEditable = true, Description = "Company name line in the microsite footer.",
        Group = "White label")]
    public string? CompanyNameText { get; set; }

    /// <summary>
    /// Gets or sets the display name of the white labelled app shown to guests
    /// </summary>
    [EventSetting(SettingValueType.String, ApiEditable = true,
        Description = "Display name of the app shown to guests.",
        Group = "White label")]
    public string? AppName { get; set; }

    /// <summary>
    /// Gets or sets a flag whether the promotional sections are hidden on the operator dashboard
    /// </summary>
    [EventSetting(SettingValueType.Bool, ApiEditable = true,
        Description = "Hide the promotional sections on the operator dashboard.",
        Group = "White label")]
    public bool HidePromoSections { get; set; }

    /// <summary>
    /// Gets or sets whitelabel microsite background image content id
    /// </summary>
    [EventSetting(SettingValueType.Media, Group = "White label")]
    public MediaInfoDtoModel? BackgroundMedia { get; set; }
}
