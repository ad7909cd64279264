/*
 * Settings page for badge scanning, built as a hand-written render tree. In OnInitialized it loads
 * the saved provider choice and each provider's info object from LeadBadgeService. It renders two
 * switches, a provider dropdown and, when a provider is set, that provider's credential fields and
 * a test box. Each field edit changes the in-memory info object and saves the whole object under
 * the provider's key. The test input is wired in OnAfterRenderAsync to a scanner script installed
 * through JS eval. The script calls OnScanned, which runs RunTestAsync to resolve the scan and
 * show the result. DisposeAsync detaches the script and drops the culture subscription.
 */
using GalriVio.Client.LeadCaptureBadgeLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.LeadCaptureBadgeLibrary.Core.Enums;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.Cvent;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.CompuLead;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.EventCitadel;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.ExpoLeads;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.Maritz;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.ExpoBadge;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.FieldDriveLeads;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.RetrieveMyLeads;
using GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.XpressLeadPro;
using GalriVio.Client.LeadCaptureBadgeLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Diagnostics;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// IAsyncDisposable lets the component detach the JS listeners and release its
/// DotNetObjectReference when the page goes away.
/// </summary>
[Route("/badgescanning")]
public class BadgeScanning : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Supplies every label through T and raises CultureChanged; the handler is added in
    /// OnInitialized and removed in DisposeAsync.
    /// </summary>
    [Inject] private SettingsL10n L10n { get; set; }
    /// <summary>
    /// All reads and writes of the provider choice and provider info go through this service, as
    /// does resolving test scans.
    /// </summary>
    [Inject] private LeadBadgeService Badge { get; set; }
    [Inject] private SettingsLayoutViewModel Layout { get; set; }
    [Inject] private IJSRuntime JS { get; set; }

    /// <summary>
    /// Each info object holds one provider's settings. LoadInfos replaces these initial instances
    /// before the first render. Field lambdas change a property on the live instance and then save
    /// the whole object under that provider's key.
    /// </summary>
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.RetrieveMyLeads.RetrieveMyLeadsApiInfo _rml = new();
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.XpressLeadPro.XpressLeadProApiInfo _xlp = new();
    /// <summary>
    /// Holds a list of device credentials plus single DeviceId/Token fields, which SaveExpoLeads
    /// fills from the first non-empty row.
    /// </summary>
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.ExpoLeads.BadgeExpoLeadsApiInfo _expoLeads = new();
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.Maritz.BadgeMaritzApiInfo _maritz = new();
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.ExpoBadge.BadgeExpoBadgeApiInfo _expoBadge = new();
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.Cvent.BadgeCventApiInfo _cvent = new();
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.EventCitadel.BadgeEventCitadelApiInfo _citadel = new();
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.FieldDriveLeads.FieldDriveLeadsApiInfo _fieldDrive = new();
    private GalriVio.LeadCaptureBadgeLibrary.Core.Models.Providers.CompuLead.BadgeCompuLeadApiInfo _compuLead = new();

    // Secilen provider form icinde (satir ici degil). null = gecersiz secim: kimlik ve deneme bolumleri gizlenir.
    private BadgeApiProviderType? _provider;

    // Son okunan ham deger (test alani + test dugmesi).
    private string _lastScanned;
    /// <summary>
    /// Value waiting to be resolved. RunTestAsync empties it after each run and returns early while
    /// it is blank.
    /// </summary>
    private string _testBarcode = string.Empty;

    // Ayar sayfasindaki deneme kutusu: secilen provider'a gore okuma cozumlenip sonuc yazilir.
    private string _testMessage;
    /// <summary>
    /// Picks the colour of the result message: green when true, red when false.
    /// </summary>
    private bool _testOk;
    /// <summary>
    /// True while RunTestAsync awaits the service. It disables the test button and makes a second
    /// scan arriving meanwhile return at once.
    /// </summary>
    private bool _testing;
    /// <summary>
    /// Reveal keys of secret fields currently shown as plain text. It is cleared on provider change
    /// and on device removal, because the index-based ExpoLeads keys would otherwise move to
    /// another row.
    /// </summary>
    private readonly HashSet<string> _revealed = new();

    // Deneme kutusu JS (okuyucu davranisi bekleme aninda)
    private ElementReference _testInput;
    /// <summary>
    /// Created once and handed to the script as its callback target; disposed in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<BadgeScanning> _testRef;
    /// <summary>
    /// Set as soon as attaching is tried, so DisposeAsync knows whether to call detach.
    /// </summary>
    private bool _testAttached;
    /// <summary>
    /// Id of the input element last attached. A new attach happens only when Blazor supplies a
    /// different element, for example after the test section is hidden and shown again.
    /// </summary>
    private string _testAttachedId;

    /// <summary>
    /// Shown in order as a numbered two-column list in the RegularOffline help; used only for
    /// display.
    /// </summary>
    private static readonly string[] RegularOfflineFields =
    [
        "BadgeID", "FirstName", "MiddleName", "LastName",
        "Credentials", "Company", "Profession",
        "State", "City", "Zip", "Country",
        "Email", "Phone",
    ];

    /// <summary>
    /// Rendered as selectable code blocks: a short caret-separated form, a full caret-separated
    /// form with every field, and the same record separated by semicolons.
    /// </summary>
    private static readonly string[] RegularOfflineExamples =
    [
        "B1024^Ada^^Lovelace",

        "B1024^Ada^^Lovelace^PhD^Acme Ltd^Engineer^CA^Los Angeles^90001^US^ada@acme.com^+15550100",

        "B1024;Ada;;Lovelace;PhD;Acme Ltd;Engineer;CA;Los Angeles;90001;US;ada@acme.com;+15550100",
    ];

    // RegularOffline en basta; digerleri enum sirasiyla. Ic deger sabit kalir, yapilandirmadaki secim bu degerle tutulur.
    private static IEnumerable<BadgeApiProviderType> ProviderOrder =>
        System.Enum.GetValues<BadgeApiProviderType>().OrderBy(p => p == BadgeApiProviderType.RegularOffline ? 0 : 1);

    // Ticari isimler cevrilmez; yalniz RegularOffline yerellestirilir
    private string ProviderName(BadgeApiProviderType p) => p switch
    {
        BadgeApiProviderType.RetrieveMyLeads => "RetrieveMyLeads",
        BadgeApiProviderType.XpressLeadPro => "XpressLeadPro",
        BadgeApiProviderType.ExpoLeads => "ExpoLeads",
        BadgeApiProviderType.Maritz => "Maritz",
        BadgeApiProviderType.RegularOffline => T("LB_P_RegularOffline"),
        BadgeApiProviderType.ExpoBadge => "ExpoBadge",
        BadgeApiProviderType.Cvent => "Cvent",
        BadgeApiProviderType.EventCitadel => "EventCitadel",
        BadgeApiProviderType.FieldDriveLeads => "FieldDriveLeads",
        BadgeApiProviderType.CompuLead => "CompuLEAD",
        _ => p.ToString(),
    };

    /// <summary>
    /// Sequence numbers are fixed per source position and must stay unique and increasing within
    /// this method. Loops reuse the same numbers on each pass, and Blazor diffs them by position.
    /// The first three sections are always drawn. The credentials and test sections appear only
    /// when _provider has a value.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; flex: 1;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-card");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-card-body");

        // Okuma acik/kapali
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-section");
        builder.AddContent(9, SectionLabel(T("LB_Enable"), T("LB_EnableDesc")));
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-cards");
        // The switch receives only the setting key and its default; this page keeps no copy of the
        // value.
        builder.OpenComponent<SwitchSettingComponent>(12);
        builder.AddComponentParameter(13, "Key", "LeadBadgeScanningEnabled");
        builder.AddComponentParameter(14, "DefaultValue", false);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Oturumu otomatik baslat
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "settings-section");
        builder.AddContent(17, SectionLabel(T("LB_AutoStart"), T("LB_AutoStartDesc")));
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "settings-cards");
        builder.OpenComponent<SwitchSettingComponent>(20);
        builder.AddComponentParameter(21, "Key", "LeadBadgeAutoStartSession");
        builder.AddComponentParameter(22, "DefaultValue", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Provider secimi
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "settings-section");
        builder.AddContent(25, SectionLabel(T("LB_Provider"), T("LB_ProviderDesc")));
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "settings-cards");
        builder.OpenElement(28, "select");
        builder.AddAttribute(29, "class", "form-select");
        // The select value is the enum's integer as text. A null provider renders "", which
        // matches no option, so an invalid stored choice shows as unmatched.
        builder.AddAttribute(30, "value", _provider.HasValue ? ((int)_provider.Value).ToString() : "");
        // OnProviderChanged parses the chosen value and saves it at once.
        builder.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnProviderChanged));
        // OrderBy is stable, so RegularOffline sorts first and the rest keep enum declaration
        // order.
        foreach (var p in ProviderOrder)
        {
            builder.OpenElement(32, "option");
            // The option value is the enum integer, the same form OnProviderChanged parses back.
            builder.AddAttribute(33, "value", (int)p);
            builder.AddContent(34, ProviderName(p));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // When the provider is null, both the credential fields and the test box disappear, and so
        // does the input the script was attached to.
        if (_provider.HasValue)
        {
            // Kimlik bilgileri
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "settings-section");
            // The credentials description and the sync note are joined with a space into a single
            // description line.
            builder.AddContent(37, SectionLabel(T("LB_Credentials"), T("LB_CredentialsDesc") + " " + T("LB_SyncNote")));
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "settings-cards");
            builder.AddAttribute(40, "style", "display: flex; flex-direction: column; gap: 12px;");

            // Each case draws fields bound to one info object and saves to that provider's own
            // configuration key.
            switch (_provider.Value)
            {
                // RegularOffline needs no credentials, so this case shows only help: the field
                // order, the input rules and copyable examples.
                case BadgeApiProviderType.RegularOffline:
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "settings-label-desc");
                    builder.AddContent(43, T("LB_NoCredentials"));
                    builder.CloseElement();
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "settings-label-desc");
                    builder.AddContent(46, T("LB_Reg_Intro"));
                    builder.CloseElement();
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "settings-label-title");
                    builder.AddContent(49, T("LB_Reg_Fields"));
                    builder.CloseElement();
                    builder.OpenElement(50, "ol");
                    builder.AddAttribute(51, "class", "settings-label-desc");
                    builder.AddAttribute(52, "style", "margin: 0; padding-left: 22px; columns: 2; column-gap: 32px;");
                    foreach (var field in RegularOfflineFields)
                    {
                        builder.OpenElement(53, "li");
                        builder.OpenElement(54, "code");
                        builder.AddContent(55, field);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.OpenElement(56, "ul");
                    builder.AddAttribute(57, "class", "settings-label-desc");
                    builder.AddAttribute(58, "style", "margin: 0; padding-left: 22px; display: flex; flex-direction: column; gap: 4px;");
                    // Each rule is a localisation key resolved through T, one list item per key.
                    foreach (var rule in new[] { "LB_Reg_Count", "LB_Reg_Chars", "LB_Reg_Scanner", "LB_Reg_Keyboard" })
                    {
                        builder.OpenElement(59, "li");
                        builder.AddContent(60, T(rule));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "settings-label-title");
                    builder.AddContent(63, T("LB_Reg_Example"));
                    builder.CloseElement();
                    foreach (var example in RegularOfflineExamples)
                    {
                        builder.OpenElement(64, "code");
                        // user-select: all makes a single tap select the whole example for
                        // copying.
                        builder.AddAttribute(65, "style", "display: block; padding: 10px 12px; border-radius: 8px; background: rgba(127,127,127,.12); overflow-wrap: anywhere; user-select: all;");
                        builder.AddContent(66, example);
                        builder.CloseElement();
                    }
                    break;

                case BadgeApiProviderType.RetrieveMyLeads:
                    // The lambda sets the property, then returns the save Task, which Field's
                    // change handler awaits.
                    builder.AddContent(67, Field("LB_F_Sid", _rml.Sid, v => { _rml.Sid = v; return Save("LeadBadgeRetrieveMyLeadsInfo", _rml); }));
                    // With secret set and no revealKey, the reveal state is stored under the label
                    // key itself.
                    builder.AddContent(68, Field("LB_F_Key", _rml.Key, v => { _rml.Key = v; return Save("LeadBadgeRetrieveMyLeadsInfo", _rml); }, secret: true));
                    break;

                case BadgeApiProviderType.XpressLeadPro:
                    builder.AddContent(69, Field("LB_F_AuthKey", _xlp.AuthKey, v => { _xlp.AuthKey = v; return Save("LeadBadgeXpressLeadProInfo", _xlp); }, secret: true));
                    builder.AddContent(70, Field("LB_F_ExId", _xlp.ExId, v => { _xlp.ExId = v; return Save("LeadBadgeXpressLeadProInfo", _xlp); }));
                    builder.AddContent(71, Field("LB_F_EventCode", _xlp.EventCode, v => { _xlp.EventCode = v; return Save("LeadBadgeXpressLeadProInfo", _xlp); }));
                    break;

                case BadgeApiProviderType.ExpoLeads:
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "settings-label-desc");
                    builder.AddContent(74, T("LB_ExpoLeadsDevicesDesc"));
                    builder.CloseElement();
                    // One row is drawn per credential. LoadInfos and RemoveExpoLeadsDevice keep at
                    // least one row in the list.
                    for (var i = 0; i < _expoLeads.Credentials.Count; i++)
                    {
                        // The copy gives each row's closures their own index; capturing i directly
                        // would hand every closure the final loop value.
                        var idx = i;
                        // Held by reference, so the row's lambdas edit the list item in place.
                        // SaveExpoLeads then writes a filtered copy.
                        var credential = _expoLeads.Credentials[idx];
                        builder.OpenElement(75, "div");
                        builder.AddAttribute(76, "style", "display: flex; gap: 8px; align-items: flex-end; flex-wrap: wrap;");
                        builder.OpenElement(77, "div");
                        builder.AddAttribute(78, "style", "flex: 1 1 200px;");
                        builder.AddContent(79, Field("LB_F_DeviceId", credential.DeviceId, v => { credential.DeviceId = v; return SaveExpoLeads(); }));
                        builder.CloseElement();
                        builder.OpenElement(80, "div");
                        builder.AddAttribute(81, "style", "flex: 1 1 200px;");
                        // The index in revealKey lets each row's token be shown or hidden on its
                        // own. Without it every row would share "LB_F_Token" and toggle together.
                        builder.AddContent(82, Field("LB_F_Token", credential.Token, v => { credential.Token = v; return SaveExpoLeads(); },
                            secret: true, revealKey: $"LB_F_Token#{idx}"));
                        builder.CloseElement();
                        builder.OpenElement(83, "button");
                        builder.AddAttribute(84, "class", "btn btn-secondary btn-md");
                        // Removes by the index captured when the row was drawn;
                        // RemoveExpoLeadsDevice checks it against the current count.
                        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveExpoLeadsDevice(idx)));
                        builder.AddContent(86, T("LB_Remove"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(87, "button");
                    builder.AddAttribute(88, "class", "btn btn-purple btn-md");
                    builder.AddAttribute(89, "style", "align-self: flex-start;");
                    // Adds an empty row without saving; empty rows are left out of saves anyway.
                    builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddExpoLeadsDevice));
                    builder.AddContent(91, T("LB_AddDevice"));
                    builder.CloseElement();
                    break;

                case BadgeApiProviderType.Maritz:
                    builder.AddContent(92, Field("LB_F_ApiKey", _maritz.ApiKey, v => { _maritz.ApiKey = v; return Save("LeadBadgeMaritzInfo", _maritz); }, secret: true));
                    builder.AddContent(93, Field("LB_F_ActCode", _maritz.ActCode, v => { _maritz.ActCode = v; return Save("LeadBadgeMaritzInfo", _maritz); }, secret: true));
                    builder.AddContent(94, Field("LB_F_BadgeId", _maritz.BadgeId, v => { _maritz.BadgeId = v; return Save("LeadBadgeMaritzInfo", _maritz); }));
                    break;

                case BadgeApiProviderType.ExpoBadge:
                    builder.AddContent(95, Field("LB_F_Token", _expoBadge.Token, v => { _expoBadge.Token = v; return Save("LeadBadgeExpoBadgeInfo", _expoBadge); }, secret: true));
                    builder.AddContent(96, Field("LB_F_EventUid", _expoBadge.EventUid, v => { _expoBadge.EventUid = v; return Save("LeadBadgeExpoBadgeInfo", _expoBadge); }));
                    break;

                case BadgeApiProviderType.Cvent:
                    builder.OpenElement(97, "div");
                    builder.AddAttribute(98, "class", "form-group");
                    builder.OpenElement(99, "label");
                    builder.AddAttribute(100, "class", "form-label");
                    builder.AddContent(101, T("LB_F_ApiKind"));
                    builder.CloseElement();
                    builder.OpenElement(102, "select");
                    builder.AddAttribute(103, "class", "form-select");
                    // The value is the integer of the current ApiKind and matches one of the two
                    // option values below.
                    builder.AddAttribute(104, "value", (int)_cvent.ApiKind);
                    // OnCventKindChanged saves only values that parse to a defined CventApiKind.
                    builder.AddAttribute(105, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCventKindChanged));
                    builder.OpenElement(106, "option");
                    builder.AddAttribute(107, "value", (int)CventApiKind.Onsite);
                    builder.AddContent(108, T("LB_F_ApiKind_Onsite"));
                    builder.CloseElement();
                    builder.OpenElement(109, "option");
                    builder.AddAttribute(110, "value", (int)CventApiKind.PlatformOAuth2);
                    builder.AddContent(111, T("LB_F_ApiKind_PlatformOAuth2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddContent(112, Field("LB_F_ApiKey", _cvent.ApiKey, v => { _cvent.ApiKey = v; return Save("LeadBadgeCventInfo", _cvent); }, secret: true));
                    builder.AddContent(113, Field("LB_F_ApiSecret", _cvent.ApiSecret, v => { _cvent.ApiSecret = v; return Save("LeadBadgeCventInfo", _cvent); }, secret: true));
                    builder.AddContent(114, Field("LB_F_EventId", _cvent.EventId, v => { _cvent.EventId = v; return Save("LeadBadgeCventInfo", _cvent); }));
                    builder.AddContent(115, Field("LB_F_ExhibitorId", _cvent.ExhibitorId, v => { _cvent.ExhibitorId = v; return Save("LeadBadgeCventInfo", _cvent); }));
                    break;

                case BadgeApiProviderType.EventCitadel:
                    builder.AddContent(116, Field("LB_F_EventUid", _citadel.EventUid, v => { _citadel.EventUid = v; return Save("LeadBadgeEventCitadelInfo", _citadel); }));
                    builder.AddContent(117, Field("LB_F_Token", _citadel.Token, v => { _citadel.Token = v; return Save("LeadBadgeEventCitadelInfo", _citadel); }, secret: true));
                    break;

                case BadgeApiProviderType.CompuLead:
                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", "settings-label-desc");
                    builder.AddContent(120, T("LB_CompuLeadDesc"));
                    builder.CloseElement();
                    // DigitsOnly strips everything except ASCII digits before saving. For example,
                    // "(123) 456-7890" is stored as "1234567890". numeric only adds keyboard and
                    // pattern hints.
                    builder.AddContent(121, Field("LB_F_EventUid", _compuLead.EventUid, v => { _compuLead.EventUid = DigitsOnly(v); return Save("LeadBadgeCompuLeadInfo", _compuLead); }, numeric: true));
                    builder.AddContent(122, Field("LB_F_Token", _compuLead.Token, v => { _compuLead.Token = v; return Save("LeadBadgeCompuLeadInfo", _compuLead); }, secret: true));
                    break;

                case BadgeApiProviderType.FieldDriveLeads:
                    builder.AddContent(123, Field("LB_F_Token", _fieldDrive.Token, v => { _fieldDrive.Token = v; return Save("LeadBadgeFieldDriveLeadsInfo", _fieldDrive); }, secret: true));
                    break;
            }

            builder.CloseElement();
            builder.CloseElement();

            // Deneme kutusu
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "settings-section");
            builder.AddContent(126, SectionLabel(T("LB_Test"), T("LB_TestDesc")));
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "settings-cards");
            builder.AddAttribute(129, "style", "display: flex; flex-direction: column; gap: 8px;");
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "style", "display: flex; gap: 8px; flex-wrap: wrap;");
            builder.OpenElement(132, "input");
            builder.AddAttribute(133, "type", "text");
            builder.AddAttribute(134, "class", "form-input");
            builder.AddAttribute(135, "style", "flex: 1 1 260px;");
            builder.AddAttribute(136, "autocomplete", "off");
            builder.AddAttribute(137, "spellcheck", "false");
            // The captured reference is what OnAfterRenderAsync passes to the script's attach.
            builder.AddElementReferenceCapture(138, r => _testInput = r);
            builder.CloseElement();
            builder.OpenElement(139, "button");
            builder.AddAttribute(140, "class", "btn btn-purple btn-md");
            // Disabled while a resolve is in flight, so clicking cannot start an overlapping test.
            builder.AddAttribute(141, "disabled", _testing);
            // SubmitTestAsync asks the script to submit the box, so a click takes the same path as
            // a scanner's Enter key.
            builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitTestAsync));
            builder.AddContent(143, T("LB_TestButton"));
            builder.CloseElement();
            builder.CloseElement();

            // Shown only when there is text; OnProviderChanged clears it and RunTestAsync sets it.
            if (!string.IsNullOrEmpty(_testMessage))
            {
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "helper-text");
                // Success uses green and any failure uses red, following _testOk.
                builder.AddAttribute(146, "style", "color: " + (_testOk ? "#12B76A" : "#F04438") + ";");
                builder.AddContent(147, _testMessage);
                builder.CloseElement();
            }

            // The raw last scan stays visible after _testBarcode is cleared. The inline onfocus
            // handler selects the whole value so it can be copied.
            if (_lastScanned != null)
            {
                builder.OpenElement(148, "div");
                builder.AddAttribute(149, "class", "settings-label-desc");
                builder.AddContent(150, T("LB_TestScanned"));
                builder.CloseElement();
                builder.OpenElement(151, "input");
                builder.AddAttribute(152, "type", "text");
                builder.AddAttribute(153, "class", "form-input");
                builder.AddAttribute(154, "readonly", "readonly");
                builder.AddAttribute(155, "autocomplete", "off");
                builder.AddAttribute(156, "spellcheck", "false");
                builder.AddAttribute(157, "style", "font-family: monospace;");
                builder.AddAttribute(158, "value", _lastScanned);
                builder.AddAttribute(159, "onfocus", "this.select()");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // Bolum basligi ve aciklamasi
    private static RenderFragment SectionLabel(string title, string description) => builder =>
    {
        // Each RenderFragment has its own sequence space, so numbering starts again at 0 here.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-title");
        builder.AddContent(4, title);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-label-desc");
        builder.AddContent(7, description);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Runs before OnInitializedAsync and before the first render. It sets the page header, picks
    /// the provider to show, loads the info objects and subscribes to culture changes.
    /// </summary>
    protected override void OnInitialized()
    {
        Layout.PageTitle    = T("BadgeScanning");
        Layout.PageSubtitle = T("BadgeScanningDescription");
        Layout.ActivePage   = "badgescanning";

        // Degerler ilk acilista konfigurasyondan gelir; kayitli degilse liste RegularOffline ile acilir.
        _provider = Badge.Provider ?? BadgeApiProviderType.RegularOffline;
        LoadInfos();

        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// The layout holds plain strings, so they are set again in the new language. StateHasChanged
    /// redraws every T lookup on the page.
    /// </summary>
    private void OnCultureChanged()
    {
        // InvokeAsync moves the update onto the component's dispatcher, so it works even when the
        // event is raised from another context.
        InvokeAsync(() =>
        {
            Layout.PageTitle    = T("BadgeScanning");
            Layout.PageSubtitle = T("BadgeScanningDescription");
            StateHasChanged();
        });
    }

    /// <summary>
    /// When no choice was ever saved, this persists the RegularOffline default that OnInitialized
    /// already shows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Kayitli secim yoksa (null) RegularOffline kaydedilir.
        if (!Badge.Provider.HasValue)
        {
            await Badge.SetProviderAsync(BadgeApiProviderType.RegularOffline);
        }
    }

    /// <summary>
    /// Every label on the page is looked up in the "LeadBadge" text group by key.
    /// </summary>
    private string T(string key) => L10n.Text(key, "LeadBadge");

    /// <summary>
    /// Replaces each info object with the stored one for its key. ExpoLeads also gets its
    /// credential list normalised so the rows can be drawn.
    /// </summary>
    private void LoadInfos()
    {
        _rml       = Badge.GetProviderInfo<RetrieveMyLeadsApiInfo>("LeadBadgeRetrieveMyLeadsInfo");
        _xlp       = Badge.GetProviderInfo<XpressLeadProApiInfo>("LeadBadgeXpressLeadProInfo");
        _expoLeads = Badge.GetProviderInfo<BadgeExpoLeadsApiInfo>("LeadBadgeExpoLeadsInfo");
        // Coklu cihaz: liste her zaman bos gelmesin. Eski tek cihaz alanlari varsa listeye tasinir.
        _expoLeads.Credentials ??= [];
        // Moves single-device values stored outside the list into the first row. For example,
        // DeviceId "D1" with Token "" and an empty list becomes one row with D1 and an empty
        // token.
        if (_expoLeads.Credentials.Count == 0 && (!string.IsNullOrEmpty(_expoLeads.DeviceId) || !string.IsNullOrEmpty(_expoLeads.Token)))
        {
            _expoLeads.Credentials.Add(new BadgeExpoLeadsCredential { DeviceId = _expoLeads.DeviceId, Token = _expoLeads.Token });
        }
        // With no stored values at all, a blank row is added so one DeviceId/Token pair is always
        // drawn.
        if (_expoLeads.Credentials.Count == 0)
        {
            _expoLeads.Credentials.Add(new BadgeExpoLeadsCredential());
        }
        _maritz    = Badge.GetProviderInfo<BadgeMaritzApiInfo>("LeadBadgeMaritzInfo");
        _expoBadge = Badge.GetProviderInfo<BadgeExpoBadgeApiInfo>("LeadBadgeExpoBadgeInfo");
        _cvent     = Badge.GetProviderInfo<BadgeCventApiInfo>("LeadBadgeCventInfo");
        _citadel   = Badge.GetProviderInfo<BadgeEventCitadelApiInfo>("LeadBadgeEventCitadelInfo");
        _fieldDrive = Badge.GetProviderInfo<FieldDriveLeadsApiInfo>("LeadBadgeFieldDriveLeadsInfo");
        _compuLead  = Badge.GetProviderInfo<BadgeCompuLeadApiInfo>("LeadBadgeCompuLeadInfo");
    }

    // Alan degeri change olayinda (alandan cikinca) kaydedilir.
    private RenderFragment Field(string labelKey, string value, Func<string, Task> onChanged,
        bool numeric = false, bool secret = false, string revealKey = null) => builder =>
    {
        // Goster/gizle her alan icin ayri tutulur
        var key = revealKey ?? labelKey;
        // Only secret fields can be hidden, and only while their key is absent from _revealed. For
        // example, a secret field starts masked, and after one toggle its key is in the set and it
        // shows plain text.
        var hidden = secret && !_revealed.Contains(key);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label");
        builder.AddContent(4, T(labelKey));
        builder.CloseElement();

        // Secret fields add a show/hide button beside the input. Plain fields get only the input
        // and optional numeric hints.
        if (secret)
        {
            // Gizli alan metin kutusudur; maskeleme -webkit-text-security: disc ile yapilir, dugme gosterir/gizler.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "display: flex; gap: 8px;");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "text");
            builder.AddAttribute(9, "class", "form-input");
            // When revealed, the style keeps only the layout rules, so the CSS mask is dropped.
            builder.AddAttribute(10, "style", "flex: 1 1 auto; min-width: 0; " + (hidden ? "-webkit-text-security: disc;" : ""));
            builder.AddAttribute(11, "autocomplete", "off");
            builder.AddAttribute(12, "autocorrect", "off");
            builder.AddAttribute(13, "autocapitalize", "off");
            builder.AddAttribute(14, "spellcheck", "false");
            builder.AddAttribute(18, "value", value);
            // The change event fires when the edit is committed, not on each keystroke. A null
            // value becomes empty and the text is trimmed, so " abc " is saved as "abc".
            builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                async e => await onChanged((e.Value?.ToString() ?? string.Empty).Trim())));
            builder.CloseElement();
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "btn btn-secondary btn-md");
            // An EventCallback on this component re-renders it afterwards, so the mask and button
            // label update at once.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create(this, () => { ToggleReveal(key); }));
            builder.AddContent(24, T(hidden ? "LB_ShowSecret" : "LB_HideSecret"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "input");
            builder.AddAttribute(26, "type", "text");
            builder.AddAttribute(27, "class", "form-input");
            builder.AddAttribute(28, "autocomplete", "off");
            builder.AddAttribute(31, "spellcheck", "false");
            // With numeric off, the pattern value is null and Blazor leaves the attribute out.
            builder.AddAttribute(35, "inputmode", numeric ? "numeric" : "text");
            builder.AddAttribute(36, "pattern", numeric ? "[0-9]*" : null);
            builder.AddAttribute(37, "value", value);
            builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                async e => await onChanged((e.Value?.ToString() ?? string.Empty).Trim())));
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    /// <summary>
    /// Remove returns false when the key is absent, and the key is then added. One call flips
    /// masked to shown and the next flips it back.
    /// </summary>
    private void ToggleReveal(string key)
    {
        if (!_revealed.Remove(key)) _revealed.Add(key);
    }

    /// <summary>
    /// Parses the option value into the enum. Text that is not an integer, or an integer with no
    /// matching enum member, gives null.
    /// </summary>
    private async Task OnProviderChanged(ChangeEventArgs e)
    {
        var raw = e.Value?.ToString();
        _provider = int.TryParse(raw, out var v) && Enum.IsDefined(typeof(BadgeApiProviderType), v)
            ? (BadgeApiProviderType)v
            : null;
        // After switching, every secret field starts masked again.
        _revealed.Clear();
        // Secim hemen kaydedilir; gecersiz deger null olarak kaydedilir
        await Badge.SetProviderAsync(_provider);
        // Cleared so the previous provider's result does not stay under the new selection.
        _testMessage = null;
    }

    // Alana her dokunusta degil, bitince kaydedilir
    private Task Save<T>(string key, T info) where T : class => Badge.SaveProviderInfoAsync(key, info);

    // Masaustunden yapistirilan "(123) 456-7890" gibi bicimler de kabul edilir; provider'a hep rakam gider
    private static string DigitsOnly(string v) => new string((v ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

    // Eski tek cihaz alanlari ilk dolu karttan beslenir; bos kartlar kaydedilmez.
    private Task SaveExpoLeads()
    {
        // The first row with any non-empty value feeds the single-device fields. For example, rows
        // [blank, {D2, T2}] give DeviceId D2 and Token T2.
        var first = _expoLeads.Credentials.FirstOrDefault(c => !string.IsNullOrEmpty(c.DeviceId) || !string.IsNullOrEmpty(c.Token));
        // When every row is blank, both single-device fields become empty strings.
        _expoLeads.DeviceId = first?.DeviceId ?? string.Empty;
        _expoLeads.Token = first?.Token ?? string.Empty;
        // Saves a new object holding copies of the non-empty rows. The live list keeps its blank
        // rows so they stay on screen, and the saved list shares no instances with it.
        return Badge.SaveProviderInfoAsync("LeadBadgeExpoLeadsInfo", new BadgeExpoLeadsApiInfo
        {
            DeviceId = _expoLeads.DeviceId,
            Token = _expoLeads.Token,
            Credentials = _expoLeads.Credentials
                .Where(c => !string.IsNullOrEmpty(c.DeviceId) || !string.IsNullOrEmpty(c.Token))
                .Select(c => new BadgeExpoLeadsCredential { DeviceId = c.DeviceId, Token = c.Token })
                .ToList(),
        });
    }

    /// <summary>
    /// Not saved here; the row is stored once one of its fields is filled in.
    /// </summary>
    private void AddExpoLeadsDevice() => _expoLeads.Credentials.Add(new BadgeExpoLeadsCredential());

    /// <summary>
    /// Removes a device row, keeps at least one row and saves the result.
    /// </summary>
    private async Task RemoveExpoLeadsDevice(int index)
    {
        // Ignores an index outside the current list, such as one captured in an earlier render.
        if (index < 0 || index >= _expoLeads.Credentials.Count) return;
        _expoLeads.Credentials.RemoveAt(index);
        // Rows after the removed one move down an index, so the "#index" reveal keys would point
        // at other rows. Clearing the set masks them all again.
        _revealed.Clear();
        // Liste asla bos kalmiyor: alan her zaman en az bir sira olarak cizilir, bos alana baglanir
        if (_expoLeads.Credentials.Count == 0)
        {
            _expoLeads.Credentials.Add(new BadgeExpoLeadsCredential());
        }
        // Saving here also updates the single-device fields from the new first non-empty row.
        await SaveExpoLeads();
    }

    private async Task OnCventKindChanged(ChangeEventArgs e)
    {
        // Invalid values are ignored, leaving both the stored kind and the select unchanged.
        if (int.TryParse(e.Value?.ToString(), out var v) && Enum.IsDefined(typeof(CventApiKind), v))
        {
            _cvent.ApiKind = (CventApiKind)v;
            await Save("LeadBadgeCventInfo", _cvent);
        }
    }

    /// <summary>
    /// Runs after every render but attaches only when the test input exists and is a different
    /// element from the last one attached.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A null Context means no reference has been captured yet, for example while no provider
        // is selected. A matching Id means this element is already attached.
        if (_testInput.Context == null || _testInput.Id == _testAttachedId) return;
        // Set before the JS calls so DisposeAsync still calls detach if attaching fails partway.
        _testAttached = true;
        _testAttachedId = _testInput.Id;
        try
        {
            // Okuyucu betigi bir kez kurulur; deneme kutusu settings=true ile baglanir: odak cekilmez, deger
            // Blazor'a baglanmaz, okuma OnScanned ile gelir.
            await JS.InvokeVoidAsync("eval", """
                (function () {
                  if (window.akLeadBadgeInput) return;
                  function isTyping(el) {
                    if (!el) return false;
                    var t = (el.tagName || '').toLowerCase();
                    return t === 'input' || t === 'textarea' || t === 'select' || el.isContentEditable;
                  }
                  // settingsMode (ayar sayfasindaki deneme kutusu): odak geri alinmaz. Deger Blazor'a BAGLANMAZ: her tusta yeniden cizim
                  // input'u eski degerle ezip okuyucunun hizinda karakter kaybettiriyordu (2026-11-19: 38 karakterden 13'u geldi).
                  // Test dugmesi submit() ile ayni yoldan gonderir.
                  var input = null, ref = null, last = 0, fastCount = 0, timer = null, refocusTimer = null, settingsMode = false;
                  function clearTimer() { if (timer) { clearTimeout(timer); timer = null; } }
                  function submit() {
                    clearTimer();
                    if (!input) return;
                    var v = (input.value || '').replace(/[\r\n\t]+/g, '').trim();
                    input.value = ''; fastCount = 0;
                    // Tani: icerik loglanmaz (kisisel veri), yalniz uzunluk ve ayirici sayisi.
                    try { console.log('[LEADBADGE] js submit len=' + v.length + ' pipes=' + (v.split('|').length - 1) + ' settings=' + settingsMode); } catch (e) {}
                    if (v.length >= 4 && ref) ref.invokeMethodAsync('OnScanned', v);
                  }
                  function arm() {
                    clearTimer();
                    timer = setTimeout(function () { if (fastCount >= 3) submit(); }, 150);
                  }
                  function onKeyDown(e) {
                    if (e.ctrlKey || e.altKey || e.metaKey) return;
                    if (e.code === 'Enter' || e.code === 'NumpadEnter' || e.code === 'Tab' || e.key === 'Enter') {
                      e.preventDefault(); submit(); return;
                    }
                    // Karakteri tarayici yazar; hiz olcumu ve bitis zamanlayicisi 'input' olayinda.
                  }
                  function onInput() { var now = performance.now(); fastCount = (now - last < 50) ? fastCount + 1 : 0; last = now; arm(); }
                  function onFocus() { if (ref && !settingsMode) ref.invokeMethodAsync('OnFocusChanged', true); }
                  function onBlur() {
                    if (settingsMode) return;
                    if (ref) ref.invokeMethodAsync('OnFocusChanged', false);
                    if (refocusTimer) clearTimeout(refocusTimer);
                    refocusTimer = setTimeout(function () {
                      if (!input || !input.isConnected) return;
                      if (isTyping(document.activeElement) && document.activeElement !== input) return;
                      input.focus({ preventScroll: true });
                    }, 300);
                  }
                  window.akLeadBadgeInput = {
                    attach: function (el, r, settings) {
                      window.akLeadBadgeInput.detach();
                      input = el; ref = r; settingsMode = !!settings;
                      if (!input) return;
                      input.addEventListener('keydown', onKeyDown);
                      input.addEventListener('input', onInput);
                      input.addEventListener('focus', onFocus);
                      input.addEventListener('blur', onBlur);
                      input.value = '';
                      if (!settingsMode) input.focus({ preventScroll: true });
                    },
                    focus: function () { if (input) input.focus({ preventScroll: true }); },
                    submit: function () { submit(); },
                    detach: function () {
                      clearTimer();
                      if (refocusTimer) { clearTimeout(refocusTimer); refocusTimer = null; }
                      if (input) {
                        input.removeEventListener('keydown', onKeyDown);
                        input.removeEventListener('input', onInput);
                        input.removeEventListener('focus', onFocus);
                        input.removeEventListener('blur', onBlur);
                      }
                      input = null; ref = null;
                    }
                  };
                })();
                """);
            // One reference is kept and reused on later re-attaches.
            _testRef ??= DotNetObjectReference.Create(this);
            // The final true turns on settings mode. Attach first detaches any earlier element and
            // clears the box. In settings mode it takes no focus, does no refocusing after blur
            // and sends no focus callbacks.
            await JS.InvokeVoidAsync("akLeadBadgeInput.attach", _testInput, _testRef, true);
        }
        catch (Exception ex)
        {
            // A failure is only traced, so the page keeps working without scanner input.
            Trace.WriteLine("[LEADBADGE] deneme kutusu baglanamadi: " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Called by the script with the cleaned scan text. Only length and pipe count are traced,
    /// never the content.
    /// </summary>
    [JSInvokable]
    public async Task OnScanned(string value)
    {
        _testBarcode = value ?? string.Empty;
        _lastScanned = _testBarcode;
        Trace.WriteLine($"[LEADBADGE] deneme okundu len={_testBarcode.Length} pipes={_testBarcode.Count(c => c == '|')}");
        // Runs the test on the component's dispatcher, where RunTestAsync may call
        // StateHasChanged.
        await InvokeAsync(RunTestAsync);
    }

    /// <summary>
    /// Target of the script's focus callback. The script calls it only outside settings mode, and
    /// this method does nothing.
    /// </summary>
    [JSInvokable]
    public void OnFocusChanged(bool focused)
    {
    }

    /// <summary>
    /// Routes the click through the script's submit, which reads the box and calls OnScanned. Text
    /// shorter than 4 characters is dropped there. Errors are ignored, for example when the script
    /// has not been installed yet.
    /// </summary>
    private async Task SubmitTestAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("akLeadBadgeInput.submit");
        }
        catch
        {
            // JS tarafi hazir degilse deneme atlanir
        }
    }

    /// <summary>
    /// Removes the culture handler so no callback reaches the disposed component. Detach runs only
    /// if attaching was tried, and errors are ignored. The reference is disposed after detach.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        L10n.CultureChanged -= OnCultureChanged;
        try
        {
            if (_testAttached) await JS.InvokeVoidAsync("akLeadBadgeInput.detach");
        }
        catch { }
        _testRef?.Dispose();
    }

    /// <summary>
    /// Resolves the pending test value through the service and turns the result into the message
    /// shown under the test box.
    /// </summary>
    private async Task RunTestAsync()
    {
        // A blank value, or a run already in progress, returns without touching the message.
        if (_testing || string.IsNullOrWhiteSpace(_testBarcode)) return;
        _testing = true;
        _testMessage = T("LB_PanelResolving");
        // Renders the "resolving" text before the await so it is visible while the service works.
        StateHasChanged();
        try
        {
            // The value is trimmed before it is sent, and the length and pipe count traced here
            // describe that trimmed text.
            var raw = _testBarcode.Trim();
            Trace.WriteLine($"[LEADBADGE] deneme gonderiliyor len={raw.Length} pipes={raw.Count(c => c == '|')}");
            // Success, DisplayName, Error and ServerMessage from the result decide the message.
            var result = await Badge.ResolveAsync(raw);
            // On success the name goes into the LB_TestFound format, with "-" when DisplayName is
            // null. On failure the text for "LB_Err_" plus Error is used, followed by the server
            // message in parentheses when there is one.
            _testOk = result.Success;
            _testMessage = result.Success
                ? string.Format(T("LB_TestFound"), result.DisplayName ?? "-")
                : T("LB_Err_" + result.Error) + (string.IsNullOrEmpty(result.ServerMessage) ? "" : " (" + result.ServerMessage + ")");
        }
        finally
        {
            // In a finally block, so the button is enabled again even if ResolveAsync throws.
            _testing = false;
            // Sonraki okuma icin deneme degeri temizlenir
            _testBarcode = string.Empty;
            // Redraws with the final message and the enabled button.
            StateHasChanged();
        }
    }
}
