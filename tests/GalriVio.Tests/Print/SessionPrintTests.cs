/*
 * Tests PrinterServiceBase on session results. With no printer selected, a job fails at once. With
 * the folder printer named by PrinterService.FolderSetting, a job either fails because its image
 * file is gone or copies the image into that folder. Only successful prints are counted, per
 * session and per event, and a per-session limit then stops the sharing page's print button. The
 * folder setting is an environment variable: it is set before the services are built and cleared
 * in finally, because it is process-wide and later tests must not see it.
 */
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.PrintLibrary;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SharingLibrary.UI.MAUI.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.PrintLibrary.Core.Constants;
using GalriVio.PrintLibrary.Core.Models.Dto;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Print;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class SessionPrintTests
{
    [Fact]
    public void Printing_a_session_result_with_no_printer_fails_and_is_not_counted()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        // A session result is inserted straight into the repository. The print call only takes its
        // local and cloud ids.
        var session = sp.GetRequiredService<SessionRepository>().Insert(new SessionResultEntity()).ResponseObject;
        var printer = sp.GetRequiredService<PrinterServiceBase>();

        // As the sharing page's print button does.
        var job = printer.GeneratePrintJob(new ImageLocalEntity(), new EntityDbInfo(session.LocalId, session.CloudId));

        // Comparing status and result code as one tuple reports both values in a single failure.
        Assert.Equal((PrintJobStatus.Failed, PrintResultCode.NoPrinterSelected), (job.JobStatus, job.ResultCode));
        // The failed job leaves the session's print count at zero.
        Assert.Equal(0, printer.CountSessionPrint(session.LocalId));
    }

    [Fact]
    public async Task A_print_that_fails_on_the_folder_printer_is_not_counted_for_the_event()
    {
        var paper = ProgramServices.NewFolder();
        Environment.SetEnvironmentVariable(PrinterService.FolderSetting, paper);
        try
        {
            var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
            var events = sp.GetRequiredService<EventManagementService>();
            events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Prints" } }, "")!.LocalId);
            var printer = sp.GetRequiredService<PrinterServiceBase>();
            // Polls every 100 ms, up to 200 times (about 20 seconds), until the printer loop has
            // selected a printer. On timeout the loop just ends, and a later step fails instead.
            for (var waited = 0; printer.SelectedPrinters.Count == 0 && waited < 200; waited++) await Task.Delay(100);
            var session = sp.GetRequiredService<SessionManagerService>();
            session.StartNewSession(SessionStartModeFormat.Photo);
            var current = session.CurrentResult!;
            using var picture = new SKBitmap(60, 90);
            picture.Erase(SKColors.Gold);
            var image = sp.GetRequiredService<ImageProcessorLocalService>().ImportImageFromData(picture.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray(), "result.jpg").Image!;
            // The result's file is gone before it prints: the folder printer gets no image and the job fails.
            File.Delete(image.LocalPath);

            // The job is created here but fails later, so the test polls the stored job below
            // rather than checking the returned one.
            var job = printer.GeneratePrintJob(image, new EntityDbInfo(current.LocalId, current.CloudId));

            // The job is read back from the repository by LocalId on each check, so the status
            // seen is the stored one.
            await Operator.Until(() => printer.Repository.GetById(job.LocalId)?.JobStatus == PrintJobStatus.Failed, 30, "the print to fail");
            // Counting by event shows the failed job was not added to the event's total either.
            Assert.Equal(0, printer.CountEventPrint(events.CurrentEvent!.LocalId));
        }
        finally
        {
            Environment.SetEnvironmentVariable(PrinterService.FolderSetting, null);
        }
    }

    [Fact]
    public async Task A_session_result_printed_to_the_folder_printer_is_written_and_counted_and_the_session_limit_stops_the_next_print()
    {
        var paper = ProgramServices.NewFolder();
        Environment.SetEnvironmentVariable(PrinterService.FolderSetting, paper);
        try
        {
            var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
            var events = sp.GetRequiredService<EventManagementService>();
            events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Prints" } }, "")!.LocalId);
            // A limit of 1 per session means the one successful print below uses it up.
            await sp.GetRequiredService<ISettingsService>().SaveSettingAsync<int?>(PrintSettingsKeys.PrinterLimitPerSession, 1);
            var printer = sp.GetRequiredService<PrinterServiceBase>();
            // The printer loop lists the folder printer, the machine's default, and selects it.
            for (var waited = 0; printer.SelectedPrinters.Count == 0 && waited < 200; waited++) await Task.Delay(100);
            var session = sp.GetRequiredService<SessionManagerService>();
            session.StartNewSession(SessionStartModeFormat.Photo);
            var current = session.CurrentResult!;
            using var picture = new SKBitmap(60, 90);
            picture.Erase(SKColors.Gold);
            var image = sp.GetRequiredService<ImageProcessorLocalService>().ImportImageFromData(picture.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray(), "result.jpg").Image!;
            // RunContinuationsAsynchronously keeps the awaiting test from running inline on the
            // thread that raises PrintJobFinished.
            var finished = new TaskCompletionSource<PrinterServiceBase.PrintJobFinishedArg>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The handler is attached before GeneratePrintJob, so a fast job cannot finish unseen.
            // TrySetResult ignores any later event.
            printer.PrintJobFinished += (_, e) => finished.TrySetResult(e);

            // As the sharing page's print button does.
            printer.GeneratePrintJob(image, new EntityDbInfo(current.LocalId, current.CloudId));

            Assert.Equal("success", (await finished.Task.WaitAsync(TimeSpan.FromSeconds(30))).Status);
            // Exactly one file lands in the paper folder, and it must match the imported image
            // byte for byte.
            var printed = Assert.Single(Directory.GetFiles(paper));
            Assert.Equal(File.ReadAllBytes(image.LocalPath), File.ReadAllBytes(printed));
            Assert.Equal(1, printer.CountSessionPrint(current.LocalId));
            // The session's one print is used: the print button stops at the limit and offers no quantity.
            var sharing = sp.CreateScope().ServiceProvider.GetRequiredService<SharingPageBlazorViewModel>();
            ShowAlertEventArgs? alert = null;
            var offered = false;
            // Both handlers only record what was raised. ShowPrint must raise an alert and must
            // never ask for a quantity.
            sharing.ShowAlertRequested += (_, e) => alert = e;
            sharing.ShowInputRequested += (_, _) => offered = true;
            sharing.ShowPrint();
            Assert.False(offered, "the print button offered another print");
            Assert.NotNull(alert);
        }
        finally
        {
            Environment.SetEnvironmentVariable(PrinterService.FolderSetting, null);
        }
    }
}
