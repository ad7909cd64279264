/*
 * Renders the session payments settings tab by building the render tree by hand from the injected
 * view model. It always shows a QR payments switch. While that switch is on, it also shows the
 * provider and connection, pricing and card-reader sections, and it shows a manual-connect modal
 * whenever the view model asks for one. Each control reads its current value from the view model
 * and writes user changes straight back to a view model property or async command. Re-rendering is
 * driven from outside: the view model's PropertyChanged and the localizer's CultureChanged both
 * schedule StateHasChanged, and Dispose removes both handlers. Each small markup helper wraps its
 * output in its own render region, so its fixed sequence numbers never clash with the caller's.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using GalriVio.Client.PaymentLibrary.Constants;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Session settings "payments" tab: the QR payments switch, the provider and its connection
/// (Stripe by OAuth or by account id and secret key, or the GalriVio platform), currency, what is
/// sold and when payment is asked for, product names and prices, the watermark switch and the
/// card reader. Every change goes through <see cref="SessionSettingsPaymentsViewModel"/>, which
/// saves it.
/// </summary>
public class SessionSettingsPaymentsTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies every visible string; the indexer receives either literal keys or keys held in view
    /// model properties such as ConnectionError.
    /// </summary>
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    /// <summary>
    /// The tab keeps no state of its own, and every value rendered is read back from here on each
    /// render.
    /// </summary>
    [Inject] private SessionSettingsPaymentsViewModel ViewModel { get; set; } = default!;

    /// <summary>
    /// Array order is the button order in the pricing row; each value is both the localization key
    /// for its label and the value stored in PaymentOption.
    /// </summary>
    private static readonly string[] PricingOptions =
    {
        SessionSettingsPaymentsViewModel.PricingPrintDownload,
        SessionSettingsPaymentsViewModel.PricingPrintOnly,
        SessionSettingsPaymentsViewModel.PricingDownloadOnly,
    };

    /// <summary>
    /// Same pattern as PricingOptions, for the payment timing row stored in WhenToRequestPayment.
    /// </summary>
    private static readonly string[] TimingOptions =
    {
        SessionSettingsPaymentsViewModel.TimingAtStartScreen,
        SessionSettingsPaymentsViewModel.TimingAfterCapture,
        SessionSettingsPaymentsViewModel.TimingAfterSharing,
    };

    protected override void OnInitialized()
    {
        // Settings are loaded before subscribing, so property changes raised while loading queue
        // no extra renders; the first render follows OnInitialized and shows the loaded values
        // anyway.
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        // A culture change re-renders the tab, so every L10n lookup is redone in the new language.
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Section leaves two div elements open, so every Section must be matched by exactly one
        // EndSection.
        Section(builder, L10n["QRPayments"]);
        Switch(builder, ViewModel.QrPaymentsEnabled, v => ViewModel.QrPaymentsEnabled = v);
        EndSection(builder);

        // With QR payments off, the provider, pricing and card-reader sections are not emitted at
        // all, so their inputs disappear rather than being disabled.
        if (ViewModel.QrPaymentsEnabled)
        {
            BuildProvider(builder);
            BuildPricing(builder);
            BuildCardReader(builder);
        }
        // The modal check does not depend on the QR switch, and the modal is emitted after all
        // sections.
        if (ViewModel.ShowManualConnectModal)
            BuildManualConnectModal(builder);
    }

    private void BuildProvider(RenderTreeBuilder builder)
    {
        // Each Build method opens its own region, so the sequence numbers reused below do not
        // collide across methods.
        builder.OpenRegion(0);
        Section(builder, L10n["PaymentProvider"]);
        // Provider matching ignores case, so a stored value that differs only in letter case still
        // marks its button active; the labels are the raw values, not localization keys.
        Choices(builder, new[] { "Stripe", PaymentProviders.GalriVio },
            v => string.Equals(ViewModel.SelectedProvider, v, StringComparison.OrdinalIgnoreCase),
            v => ViewModel.SelectedProvider = v, v => v);

        // For the platform provider, the Provider section stays open and may only gain a failure
        // message; the connection-method controls below apply to the other provider only.
        if (ViewModel.IsPlatformProvider)
        {
            if (ViewModel.PlatformConfigFailed)
                Error(builder, L10n["AutoConnectionFailed"]);
        }
        else
        {
            // Closes the Provider section early so the connection controls get their own section;
            // in both branches exactly one section is open when the EndSection below runs.
            EndSection(builder);
            Section(builder, L10n["ConnectionMethod"]);
            Choices(builder, new[] { SessionSettingsPaymentsViewModel.ConnectionModeOAuth, SessionSettingsPaymentsViewModel.ConnectionModeManual },
                v => ViewModel.ConnectionMode == v, v => ViewModel.ConnectionMode = v, v => L10n[v]);

            // Each connection mode has its own connected flag, so switching mode can show the tab
            // as disconnected even while the other mode is connected.
            bool connected = ViewModel.IsOAuthMode ? ViewModel.IsOAuthConnected : ViewModel.IsConnected;
            if (connected)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "settings-label-desc");
                // OAuth mode shows OAuthAccountId as it is, while manual mode shows
                // MaskedAccountId.
                builder.AddContent(4, L10n["AccountConnected"] + " "
                    + (ViewModel.IsOAuthMode ? ViewModel.OAuthAccountId : ViewModel.MaskedAccountId));
                builder.CloseElement();
                // Disconnect calls the current mode's own command; the manual one goes through
                // DisconnectWithConfirmationAsync.
                Button(builder, L10n["Disconnect"], false, ViewModel.IsOAuthMode
                    ? ViewModel.DisconnectOAuthAsync
                    : ViewModel.DisconnectWithConfirmationAsync);
            }
            else if (ViewModel.IsOAuthMode)
            {
                // While IsOAuthConnecting is true, the label switches to Connecting and the button
                // is disabled, so this button cannot start a second OAuth attempt.
                Button(builder, ViewModel.IsOAuthConnecting ? L10n["Connecting"] : L10n["Connect"],
                    ViewModel.IsOAuthConnecting, ViewModel.ConnectWithOAuthAsync);
            }
            else
            {
                // The manual Connect button does not connect: it only asks the view model to show
                // the modal, where ConnectStripeManualAsync runs. It is disabled while
                // IsConnecting is true.
                Button(builder, L10n["Connect"], ViewModel.IsConnecting, () =>
                {
                    ViewModel.OpenManualConnectModal();
                    return Task.CompletedTask;
                });
            }
            // ConnectionError holds a localization key, not display text, and it is shown only
            // while ShowStatus is set.
            if (ViewModel.ShowStatus && !string.IsNullOrEmpty(ViewModel.ConnectionError))
                Error(builder, L10n[ViewModel.ConnectionError]);
        }

        EndSection(builder);
        Section(builder, L10n["Currency"]);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "select-wrapper");
        builder.OpenElement(7, "select");
        builder.AddAttribute(8, "class", "form-select");
        // The stored Currency is matched against the option values, which are the
        // SupportedCurrency names.
        builder.AddAttribute(9, "value", ViewModel.Currency);
        // A change event with a null value keeps the current currency instead of writing null.
        builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => ViewModel.Currency = e.Value?.ToString() ?? ViewModel.Currency));
        // All enum names are listed in declaration order for every provider; a currency the
        // platform cannot use is only flagged below.
        foreach (var code in Enum.GetNames<SupportedCurrency>())
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", code);
            builder.AddContent(13, code);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        // The warning is added inside the currency section, under the select.
        if (ViewModel.PlatformCurrencyUnsupported)
            Error(builder, L10n["UnsupportedCurrency"]);
        EndSection(builder);
        builder.CloseRegion();
    }

    private void BuildPricing(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        Section(builder, L10n["PaymentOptions"]);
        Choices(builder, PricingOptions, v => ViewModel.PaymentOption == v, v => ViewModel.PaymentOption = v, v => L10n[v]);
        Choices(builder, TimingOptions, v => ViewModel.WhenToRequestPayment == v, v => ViewModel.WhenToRequestPayment = v, v => L10n[v]);

        // Example: PrintDownload sets both flags, PrintOnly clears sellsDownload and DownloadOnly
        // clears sellsPrint; any other stored value shows both groups.
        bool sellsPrint = ViewModel.PaymentOption != SessionSettingsPaymentsViewModel.PricingDownloadOnly;
        bool sellsDownload = ViewModel.PaymentOption != SessionSettingsPaymentsViewModel.PricingPrintOnly;
        if (sellsPrint)
        {
            // The product-name labels are fixed text, while the price and count labels go through
            // L10n; each price label ends with CurrencySymbol in parentheses.
            Entry(builder, "Print", ViewModel.PrintProductName, v => ViewModel.PrintProductName = v, "PrintProductName");
            Entry(builder, L10n["PrintPrice"] + " (" + ViewModel.CurrencySymbol + ")", ViewModel.PrintPrice, v => ViewModel.PrintPrice = v, "PrintPrice");
            // Input that does not parse as an int, such as "2a" or an empty field, is dropped and
            // the stored count stays as it was; "3" sets it to 3.
            Entry(builder, L10n["PrintMinimumPaymentCount"], ViewModel.PrintMinimumPaymentCount.ToString(),
                v => { if (int.TryParse(v, out var n)) ViewModel.PrintMinimumPaymentCount = n; }, "PrintMinimumPaymentCount");
        }
        if (sellsDownload)
        {
            Entry(builder, "Download", ViewModel.DownloadProductName, v => ViewModel.DownloadProductName = v, "DownloadProductName");
            Entry(builder, L10n["DownloadPrice"] + " (" + ViewModel.CurrencySymbol + ")", ViewModel.DownloadPrice, v => ViewModel.DownloadPrice = v, "DownloadPrice");
        }
        EndSection(builder);

        // The watermark switch is built inside BuildPricing, so it is hidden together with pricing
        // when QR payments are off.
        Section(builder, L10n["WatermarkTitle"], L10n["WatermarkDesc"]);
        Switch(builder, ViewModel.WatermarkEnabled, v => ViewModel.WatermarkEnabled = v);
        EndSection(builder);
        builder.CloseRegion();
    }

    private void BuildCardReader(RenderTreeBuilder builder)
    {
        // Returns before opening a region, so an unavailable reader leaves no markup and no open
        // elements.
        if (!ViewModel.IsCardReaderAvailable) return;
        builder.OpenRegion(0);
        Section(builder, L10n["MakePayment"], L10n["MakePaymentDesc"]);
        Switch(builder, ViewModel.CardReaderEnabled, v => ViewModel.CardReaderEnabled = v);
        if (ViewModel.CardReaderEnabled)
        {
            // The CardReaderFirst switch appears only while the card reader is enabled.
            Switch(builder, ViewModel.CardReaderFirst, v => ViewModel.CardReaderFirst = v);
            if (ViewModel.HasSelectedReader)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "settings-label-desc");
                builder.AddContent(4, ViewModel.TerminalReaderLabel + " (" + ViewModel.TerminalReaderStatus + ")");
                builder.CloseElement();
                // The test button is disabled while a test runs; its outcome appears below through
                // ReaderTestMessageKey.
                Button(builder, L10n["TestReader"], ViewModel.IsTestingReader, ViewModel.TestSelectedReaderAsync);
                Button(builder, L10n["ChangeReader"], false, () =>
                {
                    // Clearing the selection makes HasSelectedReader false on the next render,
                    // which brings back the search controls.
                    ViewModel.ClearReaderSelection();
                    return Task.CompletedTask;
                });
                if (!string.IsNullOrEmpty(ViewModel.ReaderTestMessageKey))
                {
                    builder.OpenElement(5, "div");
                    // A success uses the plain description style and a failure uses the error
                    // style; in both cases the text is the same localized message key.
                    builder.AddAttribute(6, "class", ViewModel.ReaderTestSucceeded ? "settings-label-desc" : "field-error show");
                    builder.AddContent(7, L10n[ViewModel.ReaderTestMessageKey]);
                    builder.CloseElement();
                }
            }
            else
            {
                // Only the platform provider offers registering a reader by code, while the reader
                // search below is offered for every provider.
                if (ViewModel.IsPlatformProvider)
                {
                    Entry(builder, L10n["ReaderRegistrationCode"], ViewModel.ReaderRegistrationCode, v => ViewModel.ReaderRegistrationCode = v);
                    Button(builder, L10n["Connect"], ViewModel.IsRegisteringReader, ViewModel.RegisterPlatformReaderAsync);
                }
                Button(builder, ViewModel.IsLoadingReaders ? L10n["FindingReaders"] : L10n["FindReaders"],
                    ViewModel.IsLoadingReaders, ViewModel.LoadReadersAsync);
                foreach (var reader in ViewModel.AvailableReaders)
                {
                    // Each button's click handler captures the reader from this iteration.
                    var r = reader;
                    builder.OpenElement(8, "button");
                    builder.AddAttribute(9, "type", "button");
                    builder.AddAttribute(10, "class", "settings-tab");
                    // Clicking selects that reader in the view model, which then switches this
                    // block to the selected-reader view on the next render.
                    builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.SelectReader(r)));
                    builder.AddContent(12, r.Label + " (" + r.Status + ")");
                    builder.CloseElement();
                }
                // The error is a localization key and is shown under the reader list.
                if (!string.IsNullOrEmpty(ViewModel.LoadReadersErrorKey))
                    Error(builder, L10n[ViewModel.LoadReadersErrorKey]);
            }
        }
        EndSection(builder);
        builder.CloseRegion();
    }

    private void BuildManualConnectModal(RenderTreeBuilder builder)
    {
        builder.OpenRegion(0);
        // The overlay and dialog use fixed classes, so the modal is visible whenever this method
        // runs; it can only be closed through the view model.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-overlay open");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-header");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-title");
        builder.AddContent(10, L10n["ConnectionSettings"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal-form");
        // These labels are literal text, and no key is passed, so the fields show the view model's
        // modal values as they are.
        Entry(builder, "Account ID", ViewModel.ModalAccountId, v => ViewModel.ModalAccountId = v);
        Entry(builder, "Secret Key", ViewModel.ModalSecretKey, v => ViewModel.ModalSecretKey = v);
        // ManualConnectErrorKey is looked up in L10n and shown inside the form, under the fields.
        if (!string.IsNullOrEmpty(ViewModel.ManualConnectErrorKey))
            Error(builder, L10n[ViewModel.ManualConnectErrorKey]);
        builder.CloseElement();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-footer");
        Button(builder, L10n["Cancel"], false, () =>
        {
            // Cancel only asks the view model to close the modal; the entered values are left to
            // the view model.
            ViewModel.CloseManualConnectModal();
            return Task.CompletedTask;
        });
        // Stays disabled while IsConnectingManual is true, so only one verification runs from this
        // button.
        Button(builder, L10n["ConnectAndVerify"], ViewModel.IsConnectingManual, ViewModel.ConnectStripeManualAsync);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>Opens a settings section: its label, then the column of its fields, which EndSection closes.</summary>
    private static void Section(RenderTreeBuilder builder, string title, string? description = null)
    {
        // Leaves the settings-section and settings-cards divs open; the matching EndSection closes
        // exactly these two.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        Label(builder, title, description);
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-cards");
    }

    private static void EndSection(RenderTreeBuilder builder)
    {
        // Closes settings-cards first, then settings-section, the reverse of the order in which
        // Section opened them.
        builder.CloseElement();
        builder.CloseElement();
    }

    private static void Label(RenderTreeBuilder builder, string title, string? description = null)
    {
        // The region lets the label reuse sequence numbers from 0 inside the section that Section
        // has opened.
        builder.OpenRegion(0);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-title");
        builder.AddContent(4, title);
        builder.CloseElement();
        // A null or empty description emits no description element.
        if (!string.IsNullOrEmpty(description))
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "settings-label-desc");
            builder.AddContent(7, description);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void Error(RenderTreeBuilder builder, string text)
    {
        // Every error uses the same "field-error show" classes, so the message is always visible
        // when emitted.
        builder.OpenRegion(0);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "field-error show");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void Switch(RenderTreeBuilder builder, bool value, Action<bool> changed)
    {
        // DefaultValue carries the current value on each render, and changes come back through
        // ValueChanged. Because its EventCallback names this tab as receiver, the tab re-renders
        // after the handler runs.
        builder.OpenRegion(0);
        builder.OpenComponent<SwitchSettingComponent>(0);
        builder.AddComponentParameter(1, "DefaultValue", value);
        // The on and off texts are passed as keys for the switch component, not as display text.
        builder.AddComponentParameter(2, "TextOnKey", "On");
        builder.AddComponentParameter(3, "TextOffKey", "Off");
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, changed));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>A text field; with the setting's key it shows the stored value, as the settings pages' fields do.</summary>
    private void Entry(RenderTreeBuilder builder, string label, string value, Action<string> changed, string key = "")
    {
        // Same region and callback pattern as Switch, with the label and setting key passed
        // through to EntrySettingComponent.
        builder.OpenRegion(0);
        builder.OpenComponent<EntrySettingComponent>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "DefaultValue", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, changed));
        builder.AddComponentParameter(4, "Key", key);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void Button(RenderTreeBuilder builder, string text, bool busy, Func<Task> onClick)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn btn-outline btn-md");
        // A true busy value disables the button. The async handler is wrapped in an EventCallback
        // with this tab as receiver, so the tab re-renders after the returned task completes.
        builder.AddAttribute(3, "disabled", busy);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void Choices(RenderTreeBuilder builder, string[] values, Func<string, bool> isActive,
        Action<string> select, Func<string, string> label)
    {
        builder.OpenRegion(0);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-tabs");
        foreach (var value in values)
        {
            var v = value;
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            // Inactive buttons get "settings-tab " with a trailing space, and active ones get
            // "settings-tab active".
            builder.AddAttribute(4, "class", "settings-tab " + (isActive(v) ? "active" : ""));
            // The handler captures this iteration's value and passes it to select.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => select(v)));
            builder.AddContent(6, label(v));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Property changes may be raised off the renderer's thread, so StateHasChanged is dispatched
    /// through InvokeAsync; the returned task is not awaited.
    /// </summary>
    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) => InvokeAsync(StateHasChanged);

    private void OnCultureChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // The handlers are removed first, so neither service can schedule a render for a disposed
        // tab.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // The view model is transient and held only by this tab, so its OAuth subscription ends here.
        ViewModel.Dispose();
    }
}
