/*
 * Checks the paid-session path in two ways. Through the services, saved QR payment settings give a
 * new session its price and make it stop for payment before capture. Through the rendered payments
 * tab, a typed print price is still there when the tab is closed and opened again. Each test
 * builds its own program services over a fresh folder, so settings saved in one test never reach
 * the other.
 */
using Bunit;
using GalriVio.Client.PaymentLibrary.Enums;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Payment;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class SessionPaymentTests
{
    [Fact]
    public async Task With_a_price_set_a_new_session_waits_for_payment_before_capture()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        // The event is made current before the payment settings are saved and the session starts.
        // A null from CreateNewEvent throws here, not further down.
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Paid" } }, "")!.LocalId);
        var settings = sp.GetRequiredService<ISettingsService>();
        await settings.SaveSettingAsync("QrPaymentActive", QrPaymentOption.Enabled);
        await settings.SaveSettingAsync("PricingTimingOption", PageTimingOption.AtStartScreen);
        // The double? type argument sets the type the price is stored as. This 8 is what
        // SessionPrice must read back below.
        await settings.SaveSettingAsync<double?>("DownloadPrice", 8);
        var session = sp.GetRequiredService<SessionManagerService>();

        session.StartNewSession(SessionStartModeFormat.Gif);

        Assert.Equal(8, session.CurrentResult?.PaymentOptions.SessionPrice);
        Assert.True(session.IsStartScreenPaymentNeeded, "the capture flow would skip the payment page");
    }

    /// <summary>The session settings' QR payments tab: QR payments switched on and a print price typed there; the tab
    /// opened again shows the price it saved.</summary>
    [Fact]
    public async Task A_price_typed_on_the_payments_tab_is_shown_when_the_tab_opens_again()
    {
        var op = Operator.Offline();
        var sp = await op.StartWithOwnSignInAsync(ProgramServices.NewFolder());
        await op.NewEventAsync(sp, "Paid");
        var printPrice = sp.GetRequiredService<SettingsL10n>()["PrintPrice"];
        using var web = ProgramServices.Web(sp);
        var tab = web.Render<SessionSettingsPaymentsTab>();
        // Switching QR payments on is what makes the price form groups render, so the test waits
        // for .form-group before typing.
        await tab.InvokeAsync(() => tab.Find(".toggle-switch input").Change(true));
        tab.WaitForElement(".form-group");
        // The print price input is found by the localized PrintPrice label at the start of its
        // group, so the test works in any UI language. Single fails if no group matches, or more
        // than one does.
        await tab.InvokeAsync(() => tab.FindAll(".form-group").Single(g => g.TextContent.StartsWith(printPrice)).QuerySelector("input")!.Input("2.50"));
        // Disposing the components closes the tab. The second render below then reads the price
        // back instead of reusing the first component's state.
        await web.DisposeComponentsAsync();

        var again = web.Render<SessionSettingsPaymentsTab>();
        Assert.Equal("2.50", again.FindAll(".form-group").Single(g => g.TextContent.StartsWith(printPrice)).QuerySelector("input")!.GetAttribute("value"));
    }
}
