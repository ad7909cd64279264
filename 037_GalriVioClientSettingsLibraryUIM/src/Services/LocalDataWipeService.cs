/*
 * Implements the wipe service on top of the static LocalDataWipe. It marks a wipe as requested,
 * then calls the registered restart handler and maps the outcome to a request result. Support
 * depends only on a restart handler being set.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services
{
    public sealed class LocalDataWipeService : ILocalDataWipeService
    {
        #region Implementation Details of ILocalDataWipeService

        public bool IsSupported => LocalDataWipe.RestartHandler is not null;

        /// <summary>
        /// Each path finishes synchronously and returns an already completed task.
        /// </summary>
        public Task<LocalDataWipeRequestResult> RequestWipeAndRestartAsync()
        {
            // If RequestWipe returns false, the result is AlreadyPending and the restart handler
            // is not called.
            if (!LocalDataWipe.RequestWipe())
                return Task.FromResult(LocalDataWipeRequestResult.AlreadyPending);

            // A throwing restart handler is logged and reported as MarkedNoRestart instead of
            // reaching the caller.
            try
            {
                LocalDataWipe.RestartHandler?.Invoke();
                // If the handler is null when invoked, the null-conditional call does nothing and
                // Restarting is still returned.
                return Task.FromResult(LocalDataWipeRequestResult.Restarting);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[WIPE] yeniden baslatma BASARISIZ: {ex.Message}");
                return Task.FromResult(LocalDataWipeRequestResult.MarkedNoRestart);
            }
        }

        #endregion
    }
}
