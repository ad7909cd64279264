using GalriVio.Client.PaymentLibrary.Enums;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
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
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Paid" } }, "")!.LocalId);
        var settings = sp.GetRequiredService<ISettingsService>();
        await settings.SaveSettingAsync("QrPaymentActive", QrPaymentOption.Enabled);
        await settings.SaveSettingAsync("PricingTimingOption", PageTimingOption.AtStartScreen);
        await settings.SaveSettingAsync<double?>("DownloadPrice", 8);
        var session = sp.GetRequiredService<SessionManagerService>();

        session.StartNewSession(SessionStartModeFormat.Gif);

        Assert.Equal(8, session.CurrentResult?.PaymentOptions.SessionPrice);
        Assert.True(session.IsStartScreenPaymentNeeded, "the capture flow would skip the payment page");
    }
}
