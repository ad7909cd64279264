/*
 * Reports whether account deletion is available and opens it, taking a source string.
 */
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;

public interface IAccountDeletionService
{
    bool IsAvailable { get; }
    Task OpenAsync(string source);
}
