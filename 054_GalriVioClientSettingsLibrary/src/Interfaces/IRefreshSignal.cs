/*
 * Refresh signal: a Refreshed event and a Raise method to trigger it.
 */
namespace GalriVio.Client.SettingsLibrary.Interfaces
{
    public interface IRefreshSignal
    {
        event EventHandler Refreshed;
        void Raise();
    }
}
