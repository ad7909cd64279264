/*
 * Covers three e-mail sharing behaviours. A guest's e-mail request made with no ApiStandInServer
 * running must be kept as a pending result across a rebuilt program. A test mail through custom
 * SMTP must be reported as sent and reach the ApiStandInServer outbox. A Gmail connection attempt
 * must not authorize, and the test send must report the missing token.
 */
using GalriVio.Client.EmailServiceLibrary.Models.Entities;
using GalriVio.Client.EmailServiceLibrary.Repositories;
using GalriVio.Client.EmailServiceLibrary.Services;
using GalriVio.Client.EmailServiceLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.EmailServiceLibrary.Core.Models.Api;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Sharing;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class EmailSharingTests
{
    [Fact]
    public async Task A_session_result_asked_for_by_email_offline_is_kept_pending_also_after_a_restart()
    {
        // Folder and user are kept so that a second provider can later be built over the same
        // data, acting as a restart.
        var (folder, user) = (ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var sp = ProgramServices.Build(folder, user);
        var events = sp.GetRequiredService<EventManagementService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Mail" } }, "")!.LocalId);
        var settings = sp.GetRequiredService<ISettingsService>();
        // Saves the settings an SMTP send needs. This test starts no ApiStandInServer, unlike the
        // test mail test.
        foreach (var (key, value) in new[] { ("EmailProvider", "Smtp"), ("SenderEmailAddress", "booth@example.com"), ("SenderEmailHost", "127.0.0.1"), ("SmtpPassword", "secret") })
            await settings.SaveSettingAsync(key, value);
        // A bare session result is inserted directly; its LocalId is what the stored e-mail result
        // must point to.
        var session = sp.GetRequiredService<SessionRepository>().Insert(new SessionResultEntity()).ResponseObject;

        // As the sharing page's e-mail button does.
        var email = sp.GetRequiredService<EmailService>();
        // The request is built from the guest's address and recorded against the session, as the
        // sharing page's button does.
        email.GenerateEmailResult(await email.BuildEmailRequestAsync("guest@example.com"), session, null);

        // A new provider over the same folder and user reads records back from storage.
        // Assert.Single shows exactly one e-mail result survived.
        var kept = Assert.Single(ProgramServices.Build(folder, user).GetRequiredService<EmailResultRepository>().GetAll());
        // Status stays Initialized, and the kept request still carries the guest's address.
        Assert.Equal((session.LocalId, EmailResultLocalStatus.Initialized, "guest@example.com"), (kept.SessionResultLocalId, kept.Status, kept.Request?.ToEmailAddress));
    }

    [Fact]
    public async Task A_test_mail_through_custom_smtp_reaches_the_outbox_and_the_operator_is_told_it_was_sent()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var sp = await op.StartWithOwnSignInAsync(ProgramServices.NewFolder());
        await op.NewEventAsync(sp, "Mail");
        // The tab's view model is resolved from a scope that is disposed when the test ends.
        using var scope = sp.CreateScope();
        var tab = scope.ServiceProvider.GetRequiredService<SharingEmailViewModel>();
        tab.LoadSettings();
        (tab.EmailEnabled, tab.EmailProvider) = (true, "Custom SMTP");
        var settings = sp.GetRequiredService<ISettingsService>();
        foreach (var (key, value) in new[] { ("SenderEmailAddress", "booth@example.com"), ("SenderEmailHost", "127.0.0.1"), ("SmtpPassword", "secret"), ("EmailTestAddress", "guest@example.com") })
            await settings.SaveSettingAsync(key, value);
        var results = sp.GetRequiredService<EmailResultRepository>();

        // The send completes in the background, so completion is awaited by polling below.
        await tab.SendTestEmailAsync();

        // Completed with the answer's code: 027 EmailService's completion dialog and the tab's status line both say sent.
        await Operator.Until(() => results.GetAll().Any(r => r.Status == EmailResultLocalStatus.Completed) && !tab.IsSendingTest);
        // Single also shows the test send created exactly one e-mail result.
        Assert.Equal(EmailResultCode.EmailSuccessfullyQueued, results.GetAll().Single().ResultCode);
        Assert.Equal((true, "TestEmailSent"), (tab.TestSuccess, tab.TestMessage));
        Assert.Single(Directory.GetFiles(Path.Combine(api.Folder, "outbox"), "*-mail-guestexamplecom*"));
    }

    [Fact]
    public async Task Gmail_sign_in_never_authorizes_here_and_the_e_mail_tab_s_test_send_says_the_token_is_missing()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Mail" } }, "")!.LocalId);
        await sp.GetRequiredService<ISettingsService>().SaveSettingAsync("EmailTestAddress", "guest@example.com");
        using var scope = sp.CreateScope();
        var tab = scope.ServiceProvider.GetRequiredService<SharingEmailViewModel>();
        tab.LoadSettings();
        // With no provider saved, the tab is expected to show Gmail.
        Assert.Equal("Gmail", tab.EmailProvider);

        // Connecting is expected to leave the tab unauthorized, which the next assertion checks.
        await tab.ConnectGmailAsync();
        Assert.False(tab.IsGmailOAuthConnected);
        await tab.SendTestEmailAsync();

        // The send fails with the message key for a missing OAuth access token rather than trying
        // to deliver.
        Assert.Equal((false, "OAuthAccessTokenMissing"), (tab.TestSuccess, tab.TestMessage));
    }
}
