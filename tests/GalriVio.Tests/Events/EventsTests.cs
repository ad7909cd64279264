/*
 * Tests of event management through the program's own services and view models. An event made in
 * the creation wizard stays current after the services are rebuilt on the same folder. A printed
 * guest session counts in the event's figures, and its image is the lone entry of the export zip.
 * The create dialog renders its header, body and footer. A changed setting reaches the stored
 * event only together with a new key saved before it. A PeriodicRunner restarted mid-run keeps one
 * loop. The print test redirects the printer and documents folders through environment variables
 * and clears them in finally.
 */
using System.IO.Compression;
using Bunit;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.PrintLibrary;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Tests.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using EventsPage = GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement.Events;

namespace GalriVio.Tests.Events;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class EventsTests
{
    [Fact]
    public async Task An_event_created_in_the_wizard_is_the_current_one_also_after_a_restart()
    {
        // Folder and user are kept so that a second provider can be built on the same install
        // below.
        var (folder, user) = (ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var sp = ProgramServices.Build(folder, user);
        var page = sp.GetRequiredService<EventsViewModel>();
        await page.InitializeAsync();
        page.OpenCreateModal(source: "button");
        // The name is padded with spaces, and the checks below expect the trimmed "Summer party".
        page.NewEventName = " Summer party ";
        // As the booth-modes step ticks a mode.
        page.EventTypeSelection.ClassicPhoto = true;
        page.NotifyEventTypeSelectionChanged();
        // WizardNext returns true once the wizard is done; after ten false answers the assert
        // fails and names the step it stopped at.
        for (var steps = 0; !await page.WizardNext(); steps++) Assert.True(steps < 10, "wizard stuck at step " + page.WizardStep);

        // First the same provider, then a new one built on the same folder and user, standing in
        // for a restart.
        foreach (var services in new[] { sp, ProgramServices.Build(folder, user) })
        {
            await services.GetRequiredService<EventsViewModel>().InitializeAsync();
            Assert.True(services.GetRequiredService<ISettingsService>().IsEventSelected());
            Assert.Equal("Summer party", services.GetRequiredService<EventManagementService>().CurrentEvent?.EventName);
        }
    }

    [Fact]
    public async Task A_printed_guest_session_is_counted_in_the_events_figures_and_its_result_is_in_the_events_export()
    {
        var (paper, documents) = (ProgramServices.NewFolder(), Directory.CreateDirectory(ProgramServices.NewFolder()).FullName);
        // The folder printer takes its folder from this variable, and the XDG variable sends the
        // export download into the documents folder.
        Environment.SetEnvironmentVariable(PrinterService.FolderSetting, paper);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documents);
        try
        {
            var (sp, session) = await GuestSessionTests.RunSession(new EventTypeSelection { ClassicPhoto = true }, SessionStartModeFormat.Photo);
            var image = sp.GetRequiredService<ImageProcessorLocalService>().GetImage(Assert.Single(session.ResultMedias).LocalId);
            var printer = sp.GetRequiredService<PrinterServiceBase>();
            await Operator.Until(() => printer.SelectedPrinters.Count > 0, 20, "the folder printer");
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
            // printer's event handler.
            var finished = new TaskCompletionSource<PrinterServiceBase.PrintJobFinishedArg>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult ignores any later PrintJobFinished instead of throwing.
            printer.PrintJobFinished += (_, e) => finished.TrySetResult(e);
            // As the sharing page's print button does.
            printer.GeneratePrintJob(image, new EntityDbInfo(session.LocalId, session.CloudId));
            Assert.Equal("success", (await finished.Task.WaitAsync(TimeSpan.FromSeconds(30))).Status);

            var page = sp.GetRequiredService<EventsViewModel>();
            await page.InitializeAsync();
            // One media and one print: the session's single result and the print job above.
            Assert.Equal((1, 1), (page.SelectedEvent!.MediaCount, page.SelectedEvent.PrintCount));
            // The export dialog: create the package, then download it.
            page.OpenExportModal(page.SelectedEvent.LocalId);
            await page.StartExportAsync();
            await page.DownloadExportAsync();
            // Exactly one zip must sit in the documents folder, with exactly one entry, whose
            // bytes must equal the printed image's file.
            using var zip = ZipFile.OpenRead(Assert.Single(Directory.GetFiles(documents, "*.zip")));
            using var entry = new MemoryStream();
            using (var stream = Assert.Single(zip.Entries).Open()) stream.CopyTo(entry);
            Assert.Equal(File.ReadAllBytes(image.LocalPath), entry.ToArray());
        }
        finally
        {
            // Cleared even when an assert fails, so later tests in the collection run without the
            // redirects.
            Environment.SetEnvironmentVariable(PrinterService.FolderSetting, null);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        }
    }

    [Fact]
    public async Task The_create_event_dialog_holds_its_body_and_footer()
    {
        var sp = await Operator.Offline().StartAsync(ProgramServices.NewFolder());
        using var web = ProgramServices.Web(sp);

        // The create=true query is what the page is expected to answer by opening its create
        // dialog on first render.
        web.Services.GetRequiredService<NavigationManager>().NavigateTo("/events?create=true");
        var page = web.Render<EventsPage>();

        var dialog = page.WaitForElement(".modal-overlay > .modal");
        // Compares the class names of the dialog's direct children, in order.
        Assert.Equal(new[] { "modal-header", "modal-body wizard-modal-body", "modal-footer" }, dialog.Children.Select(c => c.ClassName!));
    }

    [Fact]
    public async Task A_changed_setting_reaches_the_stored_event_only_with_a_setting_saved_before_it()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        // The event is made current before any setting is saved, since the checks below read
        // CurrentEvent's settings.
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Wedding" } }, "")!.LocalId);
        var settings = sp.GetRequiredService<ISettingsService>();
        await settings.SaveSettingAsync("AutoTrigger", false);
        // Forces the first value to be stored, so the saves below start from a stored AutoTrigger
        // of false.
        await settings.ForceSaveAsync();

        // A new key, then a change, as the screen-design and session pages save them.
        await settings.SaveSettingAsync("ShowNoInternetBadge", false);
        await settings.SaveSettingAsync("AutoTrigger", true);

        // The stored event is what its sync sends: never the change without the key saved before it.
        var stored = events.CurrentEvent!.Settings;
        // Holds whenever it runs: both or neither, so the key missing with "true", or present with
        // "false", fails.
        Assert.Equal(stored.Any(s => s.Key == "ShowNoInternetBadge"), stored.Single(s => s.Key == "AutoTrigger").Value == "true");
        // Waits, up to 120 s by default, for the new key, after which the change must be there as
        // well.
        await Operator.Until(() => events.CurrentEvent!.Settings.Any(s => s.Key == "ShowNoInternetBadge"));
        Assert.Equal("true", events.CurrentEvent!.Settings.Single(s => s.Key == "AutoTrigger").Value);
    }

    [Fact]
    public async Task A_periodic_runner_stopped_and_started_during_a_run_keeps_one_loop()
    {
        var runs = 0;
        var firstRun = new TaskCompletionSource();
        var finishFirst = new TaskCompletionSource();
        // An hour's period means the runs seen here come from starting loops, not from the period
        // passing.
        using var runner = new PeriodicRunner(TimeSpan.FromHours(1), async _ =>
        {
            // Only the first run blocks on finishFirst, keeping the first loop busy across the
            // Stop and Start below.
            if (Interlocked.Increment(ref runs) == 1)
            {
                firstRun.SetResult();
                await finishFirst.Task;
            }
        });

        // As the events page does on leaving and coming back while a poll is still running.
        runner.Start();
        await firstRun.Task;
        runner.Stop();
        runner.Start();
        // The second run comes from the loop started after Stop, while the first run is still
        // blocked.
        await Operator.Until(() => Volatile.Read(ref runs) == 2, 30, "the new loop's first run");
        finishFirst.SetResult();
        // Lets the released first run end before the last Start.
        await Task.Delay(500);

        // The loop is still running, so this Start must not launch another one.
        runner.Start();
        await Task.Delay(500);
        // Still two runs: the last Start launched no further loop.
        Assert.Equal(2, Volatile.Read(ref runs));
    }
}
