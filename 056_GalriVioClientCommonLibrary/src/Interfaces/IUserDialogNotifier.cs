/*
 * Shows a typed dialog with a message, a title and a primary button, plus an optional secondary
 * button, each with an optional async callback.
 */
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.CommonLibrary.Interfaces
{

    public interface IUserDialogNotifier
    {
        Task ShowDialogMessageAsync(UserDialogNotifierType type, string message, string title, string primaryButtonText = "OK",
            Func<Task>? onPrimary = null, string? secondaryButtonText = null, Func<Task>? onSecondary = null);
    }
    public enum UserDialogNotifierType
    {
        Info,
        Warning,
        Error,
        Success,
        None
    }
}
