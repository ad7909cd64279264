using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.SessionManagementLibrary.Services;

/// <summary>
/// Shows nothing. Used for sessions resumed in the background (after a restart or by the
/// never-started watchdog), where no one is at the screen to answer a dialog.
/// </summary>
internal sealed class SilentUserDialogNotifier : IUserDialogNotifier
{
	internal static readonly SilentUserDialogNotifier Instance = new();

	public Task ShowDialogMessageAsync(UserDialogNotifierType type, string message, string title, string primaryButtonText = "OK",
		Func<Task>? onPrimary = null, string? secondaryButtonText = null, Func<Task>? onSecondary = null)
	{
		System.Diagnostics.Trace.WriteLine($"[SESSIONRESUME] dialog gosterilmedi ({type}): {title} - {message}");
		return Task.CompletedTask;
	}
}
