/*
 * Holds a flag and an initializer that starts an IRevenueCatService with a key, logs the outcome
 * with the given prefix, and clears the flag back to 0 on a false result or an exception.
 */
using GalriVio.Client.AuthLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    internal static class RevenueCatStartup
    {
        /// <summary>
        /// Changed only through Interlocked; InitAsync puts it back to 0 after a failed start.
        /// </summary>
        private static int _started;

        public static void Start()
        {
        }

        private static async Task InitAsync(IRevenueCatService revenueCat, string key, string prefix)
        {
            try
            {
                bool ok = await revenueCat.InitializeAsync(key).ConfigureAwait(false);
                System.Diagnostics.Trace.WriteLine($"[REVENUECAT] paket baslatti ({prefix}…): {(ok ? "OK" : "BASARISIZ")}");
                if (!ok)
                {
                    _ = Interlocked.Exchange(ref _started, 0);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[REVENUECAT] baslatma hatasi: {ex.GetType().Name}: {ex.Message}");
                _ = Interlocked.Exchange(ref _started, 0);
            }
        }
    }
}
