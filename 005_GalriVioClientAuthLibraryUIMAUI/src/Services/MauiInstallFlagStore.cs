using GalriVio.Client.AuthLibrary.Interfaces;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    // Kurulum bayraklarini yerel tercihlerde tutar.
    public class MauiInstallFlagStore : IInstallFlagStore
    {
        /// <summary>
        /// Values persist in Preferences across launches. A key that was never set yields
        /// defaultValue.
        /// </summary>
        public bool Get(string key, bool defaultValue = false)
        {
            // Preferences üzerinden tek seferlik bir bayrak okuma
            return Preferences.Default.Get(key, defaultValue);
        }

        public void Set(string key, bool value)
        {
            // Preferences üzerinden tek seferlik bir bayrak yazma
            Preferences.Default.Set(key, value);
        }
    }
}
