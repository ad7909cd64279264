/*
 * Covers a photo session shared from the sharing page against an ApiStandInServer, where the
 * server writes each message as a file in its outbox folder. Each test signs an operator in,
 * starts a booth and runs a photo session. It then drives the sharing page view model, resolved
 * from a scope, and reads the result back from the outbox or the server. The e-mail test submits
 * the address at once, while the SMS tests first wait for the media's cloud id, since the page
 * only texts an uploaded result. The last test also checks the QR code's link and makes the event
 * gallery list a second session created straight on the server.
 */
using Color = System.Drawing.Color;
using GalriVio.Client.BarcodeLibrary.Services;
using GalriVio.Client.EmailServiceLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.InAppLibrary.Enums;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SmsServiceLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Tests.Auth;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Sharing;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class SessionSharingTests
{
    [Fact]
    public async Task A_guest_s_email_reaches_the_outbox_with_the_session_s_media_link()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var booth = await op.StartBoothAsync();
        // The tab and page view models are resolved from this one scope.
        using var scope = booth.CreateScope();
        // As the operator fills the e-mail tab: its provider list, then the SMTP fields.
        var emailTab = scope.ServiceProvider.GetRequiredService<SharingEmailViewModel>();
        emailTab.LoadSettings();
        (emailTab.EmailEnabled, emailTab.EmailProvider) = (true, "Custom SMTP");
        var settings = booth.GetRequiredService<ISettingsService>();
        foreach (var (key, value) in new[] { ("SenderEmailAddress", "booth@example.com"), ("SenderEmailHost", "127.0.0.1"), ("SmtpPassword", "secret") })
            await settings.SaveSettingAsync(key, value);
        var sessions = booth.GetRequiredService<SessionRepository>();
        // The session's LocalId is kept to read back its cloud ids once it has synced.
        int localId = (await Operator.RunSessionAsync(booth, SessionStartModeFormat.Photo)).LocalId;
        var page = scope.ServiceProvider.GetRequiredService<SharingPageBlazorViewModel>();
        page.Initialize();
        // Checks that the e-mail settings saved above leave the e-mail option shown on the page.
        Assert.True(page.IsEmailVisible);

        // Asked for at once: the mail goes once the session and its media are in the cloud.
        page.SubmitInput(FormInputType.Email, null, null, "guest@example.com", 0);

        string outbox = Path.Combine(api.Folder, "outbox");
        // Polls until a mail file for the guest appears; the file name holds the address without
        // punctuation.
        await Operator.Until(() => Directory.GetFiles(outbox, "*-mail-guestexamplecom*").Length > 0);
        string mail = File.ReadAllText(Directory.GetFiles(outbox, "*-mail-guestexamplecom*").Single());
        // The mail body must contain an img tag whose src is api.Url, then "media/", then the
        // first result media's cloud id.
        Assert.Contains($"<img src=\"{api.Url}media/{sessions.GetById(localId).ResultMedias[0].CloudId}\">", mail);
    }

    [Fact]
    public async Task A_guest_s_text_message_reaches_the_outbox_with_the_session_s_media_link()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var booth = await op.StartBoothAsync();
        using var scope = booth.CreateScope();
        var smsTab = scope.ServiceProvider.GetRequiredService<SharingSmsViewModel>();
        smsTab.LoadSettings();
        // As the operator fills the SMS tab; its provider stays the one it shows, Twilio.
        (smsTab.SmsEnabled, smsTab.AccountId, smsTab.AuthKey, smsTab.SenderPhone) = (true, "AC0123", "secret", "+15550100");
        // The {{cloud_link}} placeholder is expected to become the media link checked at the end.
        smsTab.MessageTemplate = "Your photo: {{cloud_link}}";
        var sessions = booth.GetRequiredService<SessionRepository>();
        int localId = (await Operator.RunSessionAsync(booth, SessionStartModeFormat.Photo)).LocalId;
        var page = scope.ServiceProvider.GetRequiredService<SharingPageBlazorViewModel>();
        page.Initialize();
        Assert.True(page.IsSmsVisible);
        // The page sends a text only once the result's media is in the cloud (before, it says the share failed).
        await Operator.Until(() => sessions.GetById(localId).ResultMedias[0].CloudId is { Length: > 0 });

        // A national number "555 0123" with country code "+1". The outbox file name carries the
        // digits only, 15550123.
        page.SubmitInput(FormInputType.PhoneNumber, "555 0123", "+1", null, 0);

        string outbox = Path.Combine(api.Folder, "outbox");
        await Operator.Until(() => Directory.GetFiles(outbox, "*-sms-15550123*").Length > 0);
        // The text is the template with the placeholder replaced: "Your photo: " followed by the
        // media link.
        Assert.Contains($"Your photo: {api.Url}media/{sessions.GetById(localId).ResultMedias[0].CloudId}", File.ReadAllText(Directory.GetFiles(outbox, "*-sms-15550123*").Single()));
    }

    [Fact]
    public async Task A_twilio_account_connected_on_the_sms_tab_sends_the_guest_s_text_and_a_wrong_token_is_refused()
    {
        await using var api = await ApiStandInServer.StartAsync();
        // The account as the README adds one to the stand-in.
        Directory.CreateDirectory(Path.Combine(api.Folder, "twilio"));
        // The account file gives AC0123 the token "secret" and one number. Any other token is
        // expected to be refused.
        File.WriteAllText(Path.Combine(api.Folder, "twilio", "AC0123.json"), """{"authToken": "secret", "phoneNumbers": ["+15550100"]}""");
        var op = await Operator.SignInAsync(api);
        var booth = await op.StartBoothAsync();
        using var scope = booth.CreateScope();
        var smsTab = scope.ServiceProvider.GetRequiredService<SharingSmsViewModel>();
        smsTab.LoadSettings();
        smsTab.SmsEnabled = true;
        // As the tab's "Manual Entry" dialog connects: first with a wrong token, then with the right one.
        smsTab.OpenConnectModal();
        (smsTab.ModalAccountSid, smsTab.ModalAuthToken, smsTab.ModalFromPhone) = ("AC0123", "wrong", "+1 555 0100");
        // A wrong token returns false and sets the failure flag, so the modal stays open for a
        // retry.
        Assert.False(await smsTab.ConnectTwilioAsync());
        Assert.True(smsTab.TwilioConnectFailed);
        smsTab.ModalAuthToken = "secret";
        // The same modal, now with the right token, connects.
        Assert.True(await smsTab.ConnectTwilioAsync());
        Assert.Equal("+15550100", smsTab.ConnectedPhoneNumber);

        var sessions = booth.GetRequiredService<SessionRepository>();
        int localId = (await Operator.RunSessionAsync(booth, SessionStartModeFormat.Photo)).LocalId;
        var page = scope.ServiceProvider.GetRequiredService<SharingPageBlazorViewModel>();
        page.Initialize();
        await Operator.Until(() => sessions.GetById(localId).ResultMedias[0].CloudId is { Length: > 0 });
        page.SubmitInput(FormInputType.PhoneNumber, "555 0123", "+1", null, 0);

        string outbox = Path.Combine(api.Folder, "outbox");
        await Operator.Until(() => Directory.GetFiles(outbox, "*-sms-15550123*").Length > 0);
        // The outbox text names the connected number and account as sender, showing the connected
        // account was used.
        Assert.Contains("From: +15550100 (account AC0123)", File.ReadAllText(Directory.GetFiles(outbox, "*-sms-15550123*").Single()));
    }

    [Fact]
    public async Task The_qr_names_the_synced_session_s_link_and_the_gallery_lists_the_event_s_sessions()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var op = await Operator.SignInAsync(api);
        var booth = await op.StartBoothAsync();
        var sessions = booth.GetRequiredService<SessionRepository>();
        using var scope = booth.CreateScope();
        var page = scope.ServiceProvider.GetRequiredService<SharingPageBlazorViewModel>();
        int localId = (await Operator.RunSessionAsync(booth, SessionStartModeFormat.Photo)).LocalId;
        // Initialized after the session has run, so the page shows that session's result.
        page.Initialize();

        // Waits until the session exists on the server and the page has produced a QR image.
        await Operator.Until(() => sessions.GetById(localId).IsCloudObjectExist && page.ResultQrImageSrc.Length > 0);
        // The expected QR is generated again from the same link and colours. Comparing data URLs
        // fails on any change to the link, the colours or the encoding.
        string link = SessionShareUrl.Current + "m/" + sessions.GetById(localId).CloudId;
        Assert.Equal("data:image/png;base64," + Convert.ToBase64String(BarcodeGenerator.GenerateQrPng(link, Color.Black, Color.White)), page.ResultQrImageSrc);

        // Another install's session of the event, with its picture uploaded as the booth uploads one.
        await Operator.Until(() => sessions.GetById(localId).ResultMedias[0].CloudId is { Length: > 0 });
        // Pulls the booth's uploaded picture metadata, then downloads its bytes through the
        // returned stream URL.
        var picture = (await op.PostAsync("userdata/pullimage", new { cloudId = sessions.GetById(localId).ResultMedias[0].CloudId }))["image"]!.AsObject();
        var bytes = await new HttpClient().GetByteArrayAsync((string)picture["streamUrl"]!);
        // Drops the server-assigned fields so the metadata can be posted again as a new image.
        foreach (var own in new[] { "cloudId", "streamUrl", "variants" }) picture.Remove(own);
        // Chunked upload in three steps. Start declares the byte count and returns an upload id.
        // Chunk 0 carries every byte. Complete returns the new image's cloud id.
        string upload = (string)(await op.PostAsync("userdata/imageupload/start", new { imageData = picture, uploadFileSizeBytes = bytes.Length }))["uploadId"]!;
        await op.PostAsync("userdata/upload/chunk", new MultipartFormDataContent { { new StringContent(upload), "uploadid" }, { new StringContent("0"), "chunkindex" }, { new ByteArrayContent(bytes), "chunk", "chunk.bin" } });
        string theirs = (string)(await op.PostAsync("userdata/imageupload/complete", new { uploadId = upload }))["image"]!["cloudId"]!;
        // A completed, successful session of the booth's current event, whose one result is the
        // uploaded image.
        var other = new
        {
            eventCloudId = booth.GetRequiredService<EventManagementService>().CurrentEvent!.CloudId,
            processStatus = SessionProcessStatus.Completed,
            resultCode = SessionResultCode.Success,
            resultMedias = new[] { new { cloudId = theirs, mediaType = MediaType.Image } },
        };
        string otherCloudId = (string)(await op.PostAsync("session/createsession", new { session = other }))["session"]!["cloudId"]!;

        var gallery = booth.GetRequiredService<EventGalleryPageViewModel>();
        gallery.Initialize();
        // The booth finds it among the event's sessions on the stand-in and pulls its picture; the gallery is told.
        await Operator.Until(() => gallery.Galleries.Count == 2);
        // Both sides are sorted, since the gallery's order is not fixed.
        Assert.Equal(new[] { otherCloudId, sessions.GetById(localId).CloudId }.Order(), gallery.Galleries.Select(g => g.Session.CloudId).Order());
    }
}
