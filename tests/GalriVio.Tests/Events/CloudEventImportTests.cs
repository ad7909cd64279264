/*
 * Saves an event and three of its settings on one install, waits until the server has them, and
 * signs that install out. A second install, signed in as another session of the same operator,
 * then finds the event in the cloud list of the events page and imports it. The test then checks
 * the name, the colour and both booleans on the imported event.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using GalriVio.Tests.Auth;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Events;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class CloudEventImportTests
{
    [Fact]
    public async Task An_event_saved_on_one_install_is_imported_on_another_with_its_screen_design_and_session_settings()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var firstOperator = await Operator.SignInAsync(api);
        var first = await firstOperator.StartWithOwnSignInAsync(ProgramServices.NewFolder());
        var ev = await firstOperator.NewEventAsync(first, "Wedding");
        // As the screen-design page (its main tab) and the session page save them.
        var settings = first.GetRequiredService<ISettingsService>();
        await settings.SaveSettingAsync("UIColorsBackground", new ColorSettingEntry { Color1 = "#112233", FillType = ColorFillType.Solid });
        await settings.SaveSettingAsync("ShowNoInternetBadge", false);
        await settings.SaveSettingAsync("AutoTrigger", true);
        var op = await Operator.SignInAsync(api);
        // The second sign-in polls the server for the last saved setting before the first install
        // signs out.
        await op.UntilEventSettingAsync(ev.CloudId, "AutoTrigger", "true");
        // The first install signs out (its data stays in its own folder).
        await first.GetRequiredService<IAuthService>().LogoutAsync();

        var second = await op.StartAsync(ProgramServices.NewFolder());
        var events = second.GetRequiredService<EventManagementService>();
        // Before the import, the second install has no local copy of the event.
        Assert.DoesNotContain(events.Repository.GetAll(), e => e.CloudId == ev.CloudId);
        var page = second.GetRequiredService<EventsViewModel>();
        await page.InitializeAsync();
        page.OpenCloudModal();
        await Operator.Until(() => page.CloudEvents.Any(e => e.CloudId == ev.CloudId));
        var listed = page.CloudEvents.Single(e => e.CloudId == ev.CloudId);
        Assert.Equal("Wedding", listed.Title);

        var done = new TaskCompletionSource<string>();
        // The handler is attached before the import starts so that the completion is not missed.
        page.CloudImportCompleted += (_, cloudId) => done.TrySetResult(cloudId);
        await page.ImportCloudEventAsync(listed);
        Assert.Equal(ev.CloudId, await done.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        page.CloseCloudModal();

        // Rows still marked NotReadyToUse are skipped, so only the finished import is taken.
        var imported = events.Repository.GetAll().Single(e => e.CloudId == ev.CloudId && !e.NotReadyToUse);
        // The settings service reads the current event's values, so the imported event is made
        // current first.
        events.SetCurrentEvent(imported.LocalId);
        var importedSettings = second.GetRequiredService<ISettingsService>();
        Assert.Equal("Wedding", events.CurrentEvent!.EventName);
        Assert.Equal("#112233", importedSettings.GetValue<ColorSettingEntry>("UIColorsBackground")?.Color1);
        // Reading the value as bool? means a setting that never arrived would give null and fail
        // both checks.
        Assert.False(importedSettings.GetValue<bool?>("ShowNoInternetBadge"));
        Assert.True(importedSettings.GetValue<bool?>("AutoTrigger"));
    }
}
