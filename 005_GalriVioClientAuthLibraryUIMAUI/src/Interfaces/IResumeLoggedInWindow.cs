/*
 * Contract with one asynchronous method that resumes the logged-in window.
 */
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;

public interface IResumeLoggedInWindow
{
	Task ResumeLoggedInWindowAsync();
}
