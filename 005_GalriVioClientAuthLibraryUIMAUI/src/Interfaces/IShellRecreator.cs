/*
 * Contract with one asynchronous method that recreates the current shell.
 */
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;

public interface IShellRecreator
{
	Task RecreateCurrentShellAsync();
}
