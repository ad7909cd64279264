/*
 * Holds the branding state as settable properties: an on/off switch, a domain address with two TXT
 * record values, four optional media items, seven optional colours, four texts and a flag for the
 * promo sections. Every reference-typed value may be null, so readers must handle an unset logo,
 * colour or text. The two flags read false until set.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.UserDataLibrary.Core.Models;

/// <summary>
/// The white-label settings the app applies: the fields of WhiteLabelingDtoModel except
/// MicrositeEnabled, which the client keeps apart.
/// </summary>
public class WhiteLabelParameters
{
    public bool Enabled { get; set; }

    public string? DomainAddress { get; set; }
    public string? TxtRecordVerifyId { get; set; }
    public string? TxtRecordVerifyName { get; set; }

    public MediaInfoDtoModel? AppLogo { get; set; }
    public MediaInfoDtoModel? AppSquareLogo { get; set; }
    public MediaInfoDtoModel? WebsiteLogo { get; set; }
    public MediaInfoDtoModel? BackgroundMedia { get; set; }

    public ColorSettingEntry? BackgroundColor { get; set; }
    public ColorSettingEntry? PrimaryTextColor { get; set; }
    public ColorSettingEntry? SecondaryTextColor { get; set; }
    public ColorSettingEntry? ButtonTextColor { get; set; }
    public ColorSettingEntry? ButtonBackgroundColor { get; set; }
    public ColorSettingEntry? QRBackgroundColor { get; set; }
    public ColorSettingEntry? CountdownColor { get; set; }

    public string? TitleText { get; set; }
    public string? CopyrightText { get; set; }
    public string? CompanyNameText { get; set; }
    public string? AppName { get; set; }

    public bool HidePromoSections { get; set; }
}
