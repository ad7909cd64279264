/*
 * Reports locally stored crash log entities, either one at a time or as a list.
 */
using GalriVio.Client.UserDataLibrary.Models.Entities;

namespace GalriVio.Client.UserDataLibrary.Interfaces.ErrorReporting;

public interface IErrorReporter
{
    Task ReportExceptionAsync(AppCrashLogLocalEntity exceptionEntity);

    Task ReportExceptionAsync(List<AppCrashLogLocalEntity> exceptionEntities);
}
