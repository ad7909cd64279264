/*
 * Renders the SMS settings tab as a hand-built Blazor render tree over an injected
 * SharingSmsViewModel, which holds the settings values and does the loading, connecting,
 * disconnecting and test sending. The component itself owns only three pieces of state: whether
 * the country-code picker is open, whether the manual Twilio credentials modal is open, and the
 * picker's search text. On initialization it subscribes to the view model's PropertyChanged and
 * the localizer's CultureChanged, so either event re-renders the tab, and only then asks the view
 * model to load settings. Dispose removes both subscriptions. Inputs write back to view-model
 * properties through change binders, and buttons call view-model methods either directly or
 * through the local open/close helpers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GalriVio.Client.SmsServiceLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using static GalriVio.Client.SmsServiceLibrary.Helpers.CountryDialCodes;

namespace GalriVio.Client.SmsServiceLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Implements IDisposable only so that Dispose can detach the two event handlers attached in
/// OnInitialized.
/// </summary>
public class SmsSharingTab : ComponentBase, IDisposable
{
    /// <summary>
    /// The `null!` initializer only quiets nullable analysis. Blazor sets injected properties
    /// before OnInitialized runs, so every method here can rely on ViewModel being present.
    /// </summary>
    [Inject] private SharingSmsViewModel ViewModel { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;

    /// <summary>
    /// Drives the manual-credentials modal at the end of BuildRenderTree. It is set by
    /// OpenConnectModal and cleared by CloseConnectModal, or by HandleConnect after a successful
    /// connect.
    /// </summary>
    private bool _showConnectModal;

    /// <summary>Kendi açtığımız modalın arama kutusundaki filtre metni.</summary>
    private string _countryFilter = "";

    /// <summary>Üst hareketli liste — arama metnine göre kısalır.</summary>
    private IEnumerable<Country> FilteredCountries
    {
        // Recomputed on each access, and BuildRenderTree reads it once per render, so the list
        // follows the search box as it changes.
        get
        {
            // Trimming makes a whitespace-only filter count as empty. For example, "  tr " becomes
            // "tr", and "   " becomes "" and returns the full list.
            var q = _countryFilter.Trim();
            if (string.IsNullOrEmpty(q))
                return ViewModel.Countries;

            // A country stays in the list if any one of its name, dial code or Iso2 contains the
            // text, ignoring case. For example, "tr" keeps an entry whose Iso2 is "TR", and "44"
            // keeps any entry whose dial code contains 44. The result is a lazy query over
            // ViewModel.Countries, not a copied list.
            return ViewModel.Countries.Where(c =>
                c.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                || c.DialCode.Contains(q, StringComparison.OrdinalIgnoreCase)
                || c.Iso2.Contains(q, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Stores both Iso2 and dial code on the view model. The picker marks the active entry by Iso2,
    /// not by dial code, so two countries that share a dial code are never both marked active.
    /// </summary>
    private void SelectCountry(Country country)
    {
        ViewModel.CountryIso2 = country.Iso2;
        ViewModel.CountryCode = country.DialCode;
        // Closing also clears the search text, so the next opening starts from the full list.
        CloseCountryPicker();
    }

    /// <summary>
    /// Clearing the filter before the flag is set means the first render of the picker shows every
    /// country, whatever was typed last time.
    /// </summary>
    private void OpenCountryPicker()
    {
        _countryFilter = "";
        _countryPickerOpen = true;
    }

    private void CloseCountryPicker()
    {
        _countryPickerOpen = false;
        _countryFilter = "";
    }

    /// <summary>
    /// Subscribing before LoadSettings means any PropertyChanged raised while settings load already
    /// reaches this component and re-renders it.
    /// </summary>
    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        ViewModel.LoadSettings();
    }

    /// <summary>
    /// Drives the country picker overlay in BuildRenderTree. It is set only by OpenCountryPicker
    /// and cleared only by CloseCountryPicker, which SelectCountry also calls.
    /// </summary>
    private bool _countryPickerOpen = false;

    /// <summary>
    /// Calls the view model's own OpenConnectModal before the flag is set, so whatever that method
    /// prepares is in place when the modal first renders.
    /// </summary>
    private void OpenConnectModal()
    {
        ViewModel.OpenConnectModal();
        _showConnectModal = true;
    }

    /// <summary>
    /// Only hides the modal. The Modal* values typed so far stay on the view model.
    /// </summary>
    private void CloseConnectModal()
    {
        _showConnectModal = false;
    }

    /// <summary>
    /// The modal closes only when ConnectTwilioAsync returns true. On false it stays open with the
    /// entered values, and the connect-error block renders whenever ViewModel.TwilioConnectFailed
    /// is set.
    /// </summary>
    private async Task HandleConnect()
    {
        var success = await ViewModel.ConnectTwilioAsync();
        if (success)
        {
            _showConnectModal = false;
        }
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher. This allows the handler to be
    /// raised from any thread without touching the render tree off that context.
    /// </summary>
    private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A culture change alters every L10n[...] lookup in the render tree, so a full re-render is
    /// enough to show the new language.
    /// </summary>
    private async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Detaches both handlers so that, after disposal, the injected view model and localizer no
    /// longer call StateHasChanged on this component.
    /// </summary>
    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }

    /// <summary>
    /// The integer passed to each builder call is a sequence number. Blazor's diff matches frames
    /// by these numbers, so each one must stay tied to its own position in this method. Elements
    /// inside the foreach loops reuse the same numbers on every item and are matched by order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style block is emitted on every render, ahead of the content. It defines the country
        // picker: a 200px-wide toggle with the same padding and 44px minimum height as the form
        // inputs, a search box, and a list capped at 320px high that scrolls vertically. It also
        // defines the hover and active styles for list items.
        builder.AddMarkupContent(0, "<style>\r\n    /* Ülke kodu picker'ı — native select yerine kendi paneli (gerekçe: Test SMS satırındaki not).\r\n       NOT: bu blok CSS olsa da Razor önce HTML olarak tarıyor; yorumun içine \"select\" kelimesini\r\n       açılı parantezle yazmak \"unclosed tag\" derleme hatası veriyor. Etiket adı yazma.\r\n       Görünüm .form-select/.form-input ile aynı hatta olsun diye aynı ölçüler kullanıldı. */\r\n    .country-picker { position: relative; flex: 0 0 auto; width: 200px; }\r\n\r\n    /* Ölçüler .form-input/.form-select ile birebir (padding, min-height, kenarlık, yarıçap) —\r\n       picker ile numara kutusu aynı hatta otursun, satır da üstteki SMS Provider kutusuyla aynı\r\n       genişlikte bitsin (satırın max-width'i 560px, oradaki standart). */\r\n    .country-picker-toggle {\r\n        width: 100%;\r\n        display: flex; align-items: center; justify-content: space-between; gap: 8px;\r\n        padding: 10px 14px;\r\n        min-height: 44px;\r\n        border: 1px solid var(--neutral-300, #d4d4d8);\r\n        border-radius: var(--radius-md, 8px);\r\n        background: #fff;\r\n        color: var(--neutral-800, #27272a);\r\n        font-size: 14px; font-family: inherit; text-align: left;\r\n        cursor: pointer;\r\n    }\r\n    .country-picker-toggle:hover { border-color: var(--neutral-400, #a1a1aa); }\r\n    .country-picker-value { overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }\r\n\r\n    .country-picker-search {\r\n        width: 100%;\r\n        padding: 9px 11px;\r\n        margin-bottom: 8px;\r\n        border: 1px solid var(--gray-300, #d4d4d8);\r\n        border-radius: 8px;\r\n        font-size: 14px; font-family: inherit;\r\n        outline: none;\r\n    }\r\n    .country-picker-search:focus { border-color: var(--primary-500, #7f56d9); }\r\n\r\n    /* Asıl düzeltme: liste yüksekliği burada sınırlı. Native popup'ta bu mümkün değildi —\r\n       Chromium 195 seçeneği ekran boyunda açıp üst kenara bitiştiriyordu. */\r\n    .country-picker-list { max-height: 320px; overflow-y: auto; display: flex; flex-direction: column; }\r\n\r\n    .country-picker-item {\r\n        width: 100%;\r\n        padding: 8px 10px;\r\n        border: none; background: transparent;\r\n        border-radius: 6px;\r\n        font-size: 13px; font-family: inherit; text-align: left;\r\n        color: var(--gray-700, #3f3f46);\r\n        cursor: pointer;\r\n    }\r\n    .country-picker-item:hover { background: var(--gray-100, #f4f4f5); }\r\n    .country-picker-item.active { background: var(--primary-50, #f4ebff); color: var(--primary-700, #6941c6); font-weight: 600; }\r\n</style>\r\n\r\n\r\n\r\n");

        // SMS on/off
        builder.OpenElement(1, "div");
        // The SMS on/off section is always rendered. The rest of the tab depends on the value of
        // this toggle.
        builder.AddAttribute(2, "class", "settings-section");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-label");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-label-title");
        builder.AddContent(7, L10n["SMS"]);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n        ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "settings-label-desc");
        builder.AddContent(11, L10n["SMSSubtitle"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n    ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "settings-cards");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "toggle-row");
        builder.OpenElement(17, "label");
        builder.AddAttribute(18, "class", "toggle-switch");
        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "type", "checkbox");
        // The checkbox reflects ViewModel.SmsEnabled on each render.
        builder.AddAttribute(21, "checked", ViewModel.SmsEnabled);
        builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // A checkbox change event carries a bool in Value. The cast unboxes it, and the setter
            // then raises whatever the view model raises, which re-renders the tab.
            ViewModel.SmsEnabled = (bool)e.Value!;
        }));
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n                <span class=\"toggle-slider\"></span>");
        builder.CloseElement();
        builder.AddMarkupContent(24, "\r\n            ");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "toggle-text");
        // The label beside the switch is looked up from the localizer on each render, so it also
        // changes with the culture.
        builder.AddContent(27, ViewModel.SmsEnabled ? L10n["On"] : L10n["Off"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The provider, credentials, test-SMS and message-template sections exist only while SMS
        // is enabled. The two overlays further down depend only on their own flags, not on this
        // value.
        if (ViewModel.SmsEnabled)
        {
            // Provider
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "settings-section");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "settings-label");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "settings-label-title");
            builder.AddContent(34, L10n["SMSProvider"]);
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n            ");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "settings-label-desc");
            builder.AddContent(38, L10n["SMSProviderSubtitle"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n        ");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "settings-cards");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-group");
            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "form-label");
            builder.AddContent(46, L10n["SMSProvider"]);
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n                ");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "select-wrapper");
            builder.OpenElement(50, "select");
            builder.AddAttribute(51, "class", "form-select");
            // FormatValue renders the current provider as the select's value, so the matching
            // option shows as selected.
            builder.AddAttribute(52, "value", BindConverter.FormatValue(ViewModel.SmsProvider));
            // CreateBinder turns the select's change event into a string and assigns it to
            // ViewModel.SmsProvider. The last argument is the current value it binds against.
            builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.SmsProvider = value, ViewModel.SmsProvider));
            // Marks the preceding onchange as the handler that updates "value". The renderer then
            // treats the DOM value as already updated by the user and keeps it in step with the
            // bound property.
            builder.SetUpdatesAttributeName("value");
            // One option per entry in ViewModel.Providers, with the same string used as both value
            // and visible text.
            foreach (var provider in ViewModel.Providers)
            {
                builder.OpenElement(54, "option");
                builder.AddAttribute(55, "value", provider);
                builder.AddContent(56, provider);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n                    ");
            builder.AddMarkupContent(58, "<svg class=\"select-arrow\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" width=\"16\" height=\"16\"><polyline points=\"6 9 12 15 18 9\"></polyline></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // The comparison with "Twilio" is exact and case-sensitive. If the provider is
            // anything else, or Twilio connect is not supported, the else branch shows the three
            // plain credential fields instead of the connect card.
            if (ViewModel.SmsProvider == "Twilio" && ViewModel.IsTwilioConnectSupported)
            {
                // When connected, the card shows the connected phone number and a disconnect
                // button. Otherwise it offers web login or manual entry.
                if (ViewModel.IsTwilioConnected)
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "twilio-connected-card");
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "twilio-connected-info");
                    builder.AddMarkupContent(63, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"#22863a\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>\r\n                            ");
                    builder.OpenElement(64, "div");
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "twilio-connected-title");
                    builder.AddContent(67, L10n["TwilioConnectedLabel"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(68, "\r\n                                ");
                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "twilio-connected-phone");
                    // AddContent writes ConnectedPhoneNumber as text, not markup.
                    builder.AddContent(71, ViewModel.ConnectedPhoneNumber);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\r\n                        ");
                    builder.OpenElement(73, "button");
                    builder.AddAttribute(74, "class", "btn-disconnect");
                    // The method group is wrapped in an EventCallback. Blazor awaits the returned
                    // task and re-renders the component when it completes.
                    builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.DisconnectTwilioAsync));
                    builder.AddContent(76, L10n["DisconnectBtn"]);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(77, "div");
                    builder.AddAttribute(78, "class", "twilio-connect-card");
                    builder.AddAttribute(79, "style", "align-items: flex-start;");
                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "twilio-connect-text");
                    builder.OpenElement(82, "div");
                    builder.AddAttribute(83, "class", "twilio-connect-title");
                    builder.AddContent(84, L10n["SmsSendTitle"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(85, "\r\n                            ");
                    builder.OpenElement(86, "div");
                    builder.AddAttribute(87, "class", "twilio-connect-desc");
                    builder.AddContent(88, L10n["TwilioConnectDesc"]);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(89, "\r\n                        ");
                    builder.OpenElement(90, "div");
                    builder.AddAttribute(91, "class", "twilio-connect-buttons");
                    builder.AddAttribute(92, "style", "display: flex; flex-direction: column; gap: 6px; flex-shrink: 0;");
                    builder.OpenElement(93, "button");
                    builder.AddAttribute(94, "class", "btn-twilio-connect");
                    // Web login is handed entirely to the view model. This component only
                    // re-renders when the returned task completes or when the view model raises
                    // PropertyChanged.
                    builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OpenWebLoginAsync));
                    builder.AddContent(96, L10n["TwilioConnectBtn"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(97, "\r\n                            ");
                    builder.OpenElement(98, "button");
                    builder.AddAttribute(99, "class", "btn-twilio-connect-manual");
                    // The manual path goes through the local OpenConnectModal, which both prepares
                    // the view model and sets _showConnectModal.
                    builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenConnectModal));
                    builder.AddAttribute(101, "style", "background: transparent; border: 1px solid #d4d4d8; color: #71717a; font-size: 13px; font-weight: 500; padding: 9px 16px; border-radius: 8px; cursor: pointer;");
                    builder.AddContent(102, L10n["ManualEntry"]);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // These three fields bind straight to the saved settings (AuthKey, AccountId,
                // SenderPhone), unlike the modal, which binds to the separate Modal* properties.
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "form-group");
                builder.OpenElement(105, "label");
                builder.AddAttribute(106, "class", "form-label");
                builder.AddContent(107, L10n["AuthKeySID"]);
                builder.CloseElement();
                builder.AddMarkupContent(108, "\r\n                    ");
                builder.OpenElement(109, "input");
                builder.AddAttribute(110, "type", "text");
                builder.AddAttribute(111, "class", "form-input");
                builder.AddAttribute(112, "placeholder", "e.g. SK1a2b3c4d5e6f...");
                builder.AddAttribute(113, "value", BindConverter.FormatValue(ViewModel.AuthKey));
                // As with the other text inputs here, onchange fires when the field loses focus or
                // Enter is pressed, so the view model sees whole values, not each keystroke.
                builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.AuthKey = value, ViewModel.AuthKey));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(115, "\r\n                ");
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "form-group");
                builder.OpenElement(118, "label");
                builder.AddAttribute(119, "class", "form-label");
                builder.AddContent(120, L10n["AccountID"]);
                builder.CloseElement();
                builder.AddMarkupContent(121, "\r\n                    ");
                builder.OpenElement(122, "input");
                builder.AddAttribute(123, "type", "text");
                builder.AddAttribute(124, "class", "form-input");
                builder.AddAttribute(125, "placeholder", "e.g. AC1a2b3c4d5e6f...");
                builder.AddAttribute(126, "value", BindConverter.FormatValue(ViewModel.AccountId));
                builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.AccountId = value, ViewModel.AccountId));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(128, "\r\n                ");
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "form-group");
                builder.OpenElement(131, "label");
                builder.AddAttribute(132, "class", "form-label");
                builder.AddContent(133, L10n["SenderPhoneNumber"]);
                builder.CloseElement();
                builder.AddMarkupContent(134, "\r\n                    ");
                builder.OpenElement(135, "input");
                builder.AddAttribute(136, "type", "text");
                builder.AddAttribute(137, "class", "form-input");
                builder.AddAttribute(138, "placeholder", "e.g. +1 555 000 0000");
                builder.AddAttribute(139, "value", BindConverter.FormatValue(ViewModel.SenderPhone));
                builder.AddAttribute(140, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.SenderPhone = value, ViewModel.SenderPhone));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Test SMS
            builder.AddMarkupContent(141, "<div class=\"inner-divider\"></div>\r\n\r\n            ");
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "form-group");
            builder.OpenElement(144, "label");
            builder.AddAttribute(145, "class", "form-label");
            builder.AddContent(146, L10n["TestSMS"]);
            builder.CloseElement();
            builder.AddMarkupContent(147, "\r\n                ");
            builder.OpenElement(148, "div");
            // The 560px cap on this row matches the width noted in the picker styles, so the
            // picker and number box end in line with the provider select above.
            builder.AddAttribute(149, "style", "display:flex; gap:8px; align-items:center; margin-bottom: 12px; max-width: 560px;");
            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "country-picker");
            // Given type "button", so a click only opens the picker and never acts as a form
            // submit.
            builder.OpenElement(152, "button");
            builder.AddAttribute(153, "type", "button");
            builder.AddAttribute(154, "class", "country-picker-toggle");
            // The country is chosen in the overlay rendered near the end of this method, not in an
            // inline dropdown under the toggle.
            builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCountryPicker));
            builder.OpenElement(156, "span");
            builder.AddAttribute(157, "class", "country-picker-value");
            // The toggle shows ViewModel.SelectedCountryDisplay. This component never sets that
            // value directly; it changes only through the CountryIso2 and CountryCode that
            // SelectCountry sets.
            builder.AddContent(158, ViewModel.SelectedCountryDisplay);
            builder.CloseElement();
            builder.AddMarkupContent(159, "\r\n                            ");
            builder.AddMarkupContent(160, "<svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" width=\"16\" height=\"16\"><polyline points=\"6 9 12 15 18 9\"></polyline></svg>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(161, "\r\n                    ");
            builder.OpenElement(162, "input");
            // Type "tel" only affects input hints such as a phone keypad. The value is still bound
            // as a plain string to TestPhoneNumber, separate from the dial code chosen in the
            // picker.
            builder.AddAttribute(163, "type", "tel");
            builder.AddAttribute(164, "class", "form-input");
            builder.AddAttribute(165, "style", "flex:1 1 auto; min-width:0;");
            builder.AddAttribute(166, "placeholder", L10n["TestPhoneNumberPlaceholder"]);
            builder.AddAttribute(167, "value", BindConverter.FormatValue(ViewModel.TestPhoneNumber));
            builder.AddAttribute(168, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.TestPhoneNumber = value, ViewModel.TestPhoneNumber));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(169, "\r\n                ");
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "test-email-row");
            builder.OpenElement(172, "button");
            builder.AddAttribute(173, "class", "btn-test");
            // The button is disabled while IsSendingTest is true, so it cannot start a second send
            // before the first one finishes.
            builder.AddAttribute(174, "disabled", ViewModel.IsSendingTest);
            builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.SendTestSmsAsync));
            // The spinner uses the same condition as the disabled attribute, so it appears exactly
            // while the button is disabled.
            if (ViewModel.IsSendingTest)
            {
                builder.AddMarkupContent(176, "<span class=\"btn-test-spinner\" style=\"width:16px; height:16px; border:2px solid rgba(255,255,255,0.3); border-top-color:#fff; border-radius:50%; animation: testSpin 0.7s linear infinite;\"></span>");
            }
            builder.OpenElement(177, "span");
            builder.AddAttribute(178, "class", "btn-test-label");
            builder.AddContent(179, L10n["SendTestSMS"]);
            builder.CloseElement();
            builder.CloseElement();
            // The success badge and the message below are independent. A successful test can show
            // both, and a failed one can show only the message.
            if (ViewModel.TestSuccess)
            {
                builder.OpenElement(180, "span");
                builder.AddAttribute(181, "class", "test-success-badge");
                builder.AddContent(182, L10n["Success"]);
                builder.CloseElement();
            }
            // TestMessage is used as a localization key, not as display text. An empty or null
            // value renders nothing.
            if (!string.IsNullOrEmpty(ViewModel.TestMessage))
            {
                builder.OpenElement(183, "span");
                builder.AddAttribute(184, "class", "test-success-message");
                // On success the style attribute is empty and the default message color applies.
                // Otherwise the text is colored with the error variable.
                builder.AddAttribute(185, "style", ViewModel.TestSuccess ? "" : "color: var(--error-700);");
                builder.AddContent(186, L10n[ViewModel.TestMessage]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Message template
            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "settings-section");
            builder.OpenElement(189, "div");
            builder.AddAttribute(190, "class", "settings-label");
            builder.OpenElement(191, "div");
            builder.AddAttribute(192, "class", "settings-label-title");
            builder.AddContent(193, L10n["TextMessage"]);
            builder.CloseElement();
            builder.AddMarkupContent(194, "\r\n            ");
            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "settings-label-desc");
            builder.AddContent(197, L10n["TextMessageSubtitle"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(198, "\r\n        ");
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "settings-cards");
            builder.OpenElement(201, "input");
            builder.AddAttribute(202, "type", "text");
            builder.AddAttribute(203, "class", "form-input");
            builder.AddAttribute(204, "placeholder", L10n["SMSMessagePlaceholder"]);
            // The template is a single-line text input bound to MessageTemplate on change.
            builder.AddAttribute(205, "value", BindConverter.FormatValue(ViewModel.MessageTemplate));
            builder.AddAttribute(206, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.MessageTemplate = value, ViewModel.MessageTemplate));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(207, "\r\n            ");
            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "class", "usable-variables");
            builder.AddContent(210, L10n["UsableVariables"]);
            builder.AddContent(211, ": ");
            // Added as raw markup, so the double braces are shown literally as the one variable
            // listed for the template.
            builder.AddMarkupContent(212, "<code>{{cloud_link}}</code>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The picker overlay is placed after all sections, so it sits outside the SMS-enabled
        // block and renders whenever _countryPickerOpen is set.
        if (_countryPickerOpen)
        {
            builder.OpenElement(213, "div");
            builder.AddAttribute(214, "class", "modal-overlay open");
            // A click on the dimmed overlay closes the picker, which also clears the search text.
            builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCountryPicker));
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "modal");
            builder.AddAttribute(218, "style", "max-width:380px");
            // Stops clicks inside the modal from bubbling up to the overlay, which would otherwise
            // close the picker on every click in the search box or list.
            builder.AddEventStopPropagationAttribute(219, "onclick", true);
            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "modal-header");
            builder.OpenElement(222, "div");
            builder.AddAttribute(223, "class", "modal-title");
            builder.AddContent(224, L10n["CountryCode"]);
            builder.CloseElement();
            builder.AddMarkupContent(225, "\r\n                ");
            builder.OpenElement(226, "button");
            builder.AddAttribute(227, "class", "modal-close");
            builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCountryPicker));
            builder.AddMarkupContent(229, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(230, "\r\n            ");
            builder.OpenElement(231, "div");
            builder.AddAttribute(232, "class", "modal-body");
            builder.OpenElement(233, "input");
            builder.AddAttribute(234, "class", "country-picker-search");
            builder.AddAttribute(235, "placeholder", L10n["SearchCountry"]);
            // The search box shows the component's own _countryFilter, not a view-model value, so
            // typing here never changes the view model.
            builder.AddAttribute(236, "value", BindConverter.FormatValue(_countryFilter));
            // Bound to oninput, not onchange. Each keystroke updates _countryFilter and
            // re-renders, so FilteredCountries narrows as the user types.
            builder.AddAttribute(237, "oninput", EventCallback.Factory.CreateBinder(this, value => _countryFilter = value, _countryFilter));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(238, "\r\n                ");
            builder.OpenElement(239, "div");
            builder.AddAttribute(240, "class", "country-picker-list");
            // If the filter matches nothing, the list container renders empty with no message.
            foreach (var country in FilteredCountries)
            {
                builder.OpenElement(241, "button");
                builder.AddAttribute(242, "type", "button");
                // The active class is chosen by comparing Iso2 with the view model's CountryIso2.
                // When nothing matches the class is "country-picker-item " with a trailing space,
                // which browsers ignore.
                builder.AddAttribute(243, "class", "country-picker-item " + (country.Iso2 == ViewModel.CountryIso2 ? "active" : ""));
                // The lambda captures this iteration's country. C# gives each foreach iteration
                // its own variable, so each button selects its own country.
                builder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCountry(country)));
                builder.AddContent(245, country.Display);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The connect modal follows the same overlay pattern as the picker: clicking the overlay
        // or the close button hides it, and clicks inside are kept from bubbling.
        if (_showConnectModal)
        {
            builder.OpenElement(246, "div");
            builder.AddAttribute(247, "class", "modal-overlay open");
            builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConnectModal));
            builder.OpenElement(249, "div");
            builder.AddAttribute(250, "class", "modal");
            builder.AddAttribute(251, "style", "max-width:420px");
            builder.AddEventStopPropagationAttribute(252, "onclick", true);
            builder.OpenElement(253, "div");
            builder.AddAttribute(254, "class", "modal-header");
            builder.OpenElement(255, "div");
            builder.AddAttribute(256, "class", "modal-title");
            builder.AddContent(257, L10n["TwilioConnectModalTitle"]);
            builder.CloseElement();
            builder.AddMarkupContent(258, "\r\n                ");
            builder.OpenElement(259, "button");
            builder.AddAttribute(260, "class", "modal-close");
            builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConnectModal));
            builder.AddMarkupContent(262, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(263, "\r\n            ");
            builder.OpenElement(264, "div");
            builder.AddAttribute(265, "class", "modal-body");
            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "form-group");
            builder.AddMarkupContent(268, "<label class=\"form-label\">Account SID</label>\r\n                    ");
            builder.OpenElement(269, "input");
            builder.AddAttribute(270, "type", "text");
            builder.AddAttribute(271, "class", "form-input");
            builder.AddAttribute(272, "placeholder", "ACxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx");
            // The modal binds to ModalAccountSid, ModalAuthToken and ModalFromPhone. These are
            // separate from the plain credential fields above, so typing here does not change
            // them.
            builder.AddAttribute(273, "value", BindConverter.FormatValue(ViewModel.ModalAccountSid));
            builder.AddAttribute(274, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.ModalAccountSid = value, ViewModel.ModalAccountSid));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(275, "\r\n                ");
            builder.OpenElement(276, "div");
            builder.AddAttribute(277, "class", "form-group");
            builder.AddMarkupContent(278, "<label class=\"form-label\">Auth Token</label>\r\n                    ");
            builder.OpenElement(279, "input");
            // A password input masks the token on screen. The value still reaches ModalAuthToken
            // as plain text through the binder.
            builder.AddAttribute(280, "type", "password");
            builder.AddAttribute(281, "class", "form-input");
            builder.AddAttribute(282, "placeholder", "Auth Token");
            builder.AddAttribute(283, "value", BindConverter.FormatValue(ViewModel.ModalAuthToken));
            builder.AddAttribute(284, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.ModalAuthToken = value, ViewModel.ModalAuthToken));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(285, "\r\n                ");
            builder.OpenElement(286, "div");
            builder.AddAttribute(287, "class", "form-group");
            builder.OpenElement(288, "label");
            builder.AddAttribute(289, "class", "form-label");
            builder.AddContent(290, L10n["TwilioFromPhoneLabel"]);
            builder.CloseElement();
            builder.AddMarkupContent(291, "\r\n                    ");
            builder.OpenElement(292, "input");
            builder.AddAttribute(293, "type", "text");
            builder.AddAttribute(294, "class", "form-input");
            builder.AddAttribute(295, "placeholder", "+15550001234");
            builder.AddAttribute(296, "value", BindConverter.FormatValue(ViewModel.ModalFromPhone));
            builder.AddAttribute(297, "onchange", EventCallback.Factory.CreateBinder(this, value => ViewModel.ModalFromPhone = value, ViewModel.ModalFromPhone));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            // Shown only while ViewModel.TwilioConnectFailed is true. Because HandleConnect keeps
            // the modal open on failure, the message stays visible next to the entered values.
            if (ViewModel.TwilioConnectFailed)
            {
                builder.OpenElement(298, "div");
                builder.AddAttribute(299, "class", "connect-error");
                builder.AddContent(300, L10n["TwilioConnectFailedMsg"]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(301, "\r\n            ");
            builder.OpenElement(302, "div");
            builder.AddAttribute(303, "class", "modal-footer");
            builder.OpenElement(304, "button");
            builder.AddAttribute(305, "class", "btn-cancel");
            // Cancel calls the same CloseConnectModal as the overlay and the close button, so all
            // three leave the entered values untouched.
            builder.AddAttribute(306, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConnectModal));
            builder.AddContent(307, L10n["Cancel"]);
            builder.CloseElement();
            builder.AddMarkupContent(308, "\r\n                ");
            builder.OpenElement(309, "button");
            builder.AddAttribute(310, "class", "btn-connect");
            // The button is disabled while IsConnectingTwilio is true, so HandleConnect cannot
            // start a second connect while one is still pending. The spinner below uses the same
            // condition.
            builder.AddAttribute(311, "disabled", ViewModel.IsConnectingTwilio);
            // HandleConnect returns a Task. The EventCallback awaits it and re-renders afterwards,
            // so a successful connect both closes the modal and shows the connected card.
            builder.AddAttribute(312, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleConnect));
            if (ViewModel.IsConnectingTwilio)
            {
                builder.AddMarkupContent(313, "<span class=\"btn-test-spinner\" style=\"width:14px; height:14px; border:2px solid rgba(255,255,255,0.3); border-top-color:#fff; border-radius:50%; animation: testSpin 0.7s linear infinite; margin-right: 6px;\"></span>");
            }
            builder.AddContent(314, L10n["TwilioConnectVerifyBtn"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
