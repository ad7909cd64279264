using Microsoft.Maui.Devices;
using System;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Prevents the display from sleeping while requested — guest/kiosk experience: the
    /// preview must never go dark mid-shoot. Uses <c>DeviceDisplay.KeepScreenOn</c>, which is
    /// set back to false when sleep is allowed again.
    /// </summary>
    public sealed class ScreenAwakeService
    {
        private readonly object _syncRoot = new();
        private bool _keepAwakeRequested;

        /// <summary>
        /// Requests do not nest: one AllowSleep undoes any number of RequestAwake calls.
        /// </summary>
        public void RequestAwake()
        {
            lock (_syncRoot)
            {
                if (_keepAwakeRequested)
                {
                    return;
                }

                _keepAwakeRequested = true;
                // Apply runs under the lock, so display changes happen in the same order as flag
                // changes.
                Apply();
            }
        }

        public void AllowSleep()
        {
            lock (_syncRoot)
            {
                if (!_keepAwakeRequested)
                {
                    return;
                }

                _keepAwakeRequested = false;
                Apply();
            }
        }

        private void Apply()
        {
            try
            {
                // If this throws, the flag keeps its new value even though the display setting did
                // not change.
                DeviceDisplay.Current.KeepScreenOn = _keepAwakeRequested;
            }
            catch (Exception)
            {
            }
        }
    }
}
