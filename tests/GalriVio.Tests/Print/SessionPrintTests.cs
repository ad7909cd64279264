using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.PrintLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Print;

[Collection(ProgramServices.Collection)]
public class SessionPrintTests
{
    [Fact]
    public void Printing_a_session_result_with_no_printer_fails_and_is_not_counted()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var session = sp.GetRequiredService<SessionRepository>().Insert(new SessionResultEntity()).ResponseObject;
        var printer = sp.GetRequiredService<PrinterServiceBase>();

        // As the sharing page's print button does.
        var job = printer.GeneratePrintJob(new ImageLocalEntity(), new EntityDbInfo(session.LocalId, session.CloudId));

        Assert.Equal((PrintJobStatus.Failed, PrintResultCode.NoPrinterSelected), (job.JobStatus, job.ResultCode));
        Assert.Equal(0, printer.CountSessionPrint(session.LocalId));
    }
}
