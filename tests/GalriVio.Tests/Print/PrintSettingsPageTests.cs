/*
 * Drives the print settings page through bUnit against a booth started offline, with the printer
 * output redirected by an environment variable to a fresh folder. It then checks that a test print
 * on the chosen paper lands there as a single image of the expected size.
 */
using Bunit;
using GalriVio.Client.PrintLibrary;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.PrintLibrary.UI.MAUI.Blazor.Pages;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Print;

/// <summary>The print settings page (077) with the folder printer stand-in as the machine's printer.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class PrintSettingsPageTests
{
    [Fact]
    public async Task A_test_print_on_the_chosen_paper_reaches_the_folder_printer()
    {
        var paper = ProgramServices.NewFolder();
        // The folder is set before the booth starts. It is cleared in the finally block because
        // the variable is process-wide and would otherwise reach later tests of the collection.
        Environment.SetEnvironmentVariable(PrinterService.FolderSetting, paper);
        try
        {
            var booth = Operator.Offline();
            var sp = await booth.StartAsync(ProgramServices.NewFolder());
            await booth.NewEventAsync(sp, "Prints");
            // The test pages are loaded at sign-in, before the operator opens the page.
            await Operator.Until(() => sp.GetRequiredService<PrinterServiceBase>().TestPrintFiles.Count == 4, 30, "the test print pages");
            using var web = ProgramServices.Web(sp);
            var page = web.Render<PrintSettings>();

            // The printer loop lists the folder printer, the machine's default, as the page's printer tab.
            page.WaitForAssertion(() => Assert.StartsWith("Folder printer", page.Find(".settings-tab").TextContent), TimeSpan.FromSeconds(20));
            await page.InvokeAsync(() => page.Find(".settings-tab").Click());
            await page.InvokeAsync(() => page.Find("select.form-select").Change("2"));
            page.WaitForAssertion(() => Assert.Equal("5x7", page.Find("select.form-select option[selected]").TextContent));
            await page.InvokeAsync(() => page.Find("button.btn-purple-solid").Click());

            // The folder may not exist until the first print writes to it, so checking Exists
            // first keeps GetFiles from throwing while polling.
            await Operator.Until(() => Directory.Exists(paper) && Directory.GetFiles(paper).Length > 0, 30, "the test print");
            // Assert.Single fails unless exactly one file was printed, and it returns that file's
            // path for decoding.
            using var printed = SKBitmap.Decode(Assert.Single(Directory.GetFiles(paper)));
            Assert.Equal((1500, 2100), (printed.Width, printed.Height));
        }
        finally
        {
            Environment.SetEnvironmentVariable(PrinterService.FolderSetting, null);
        }
    }
}
