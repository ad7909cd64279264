/*
 * Reports platform, OS version, model and main-screen pixel size from the MAUI device APIs.
 * Platform names become lowercase strings, and blank values or failures become null.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using Microsoft.Maui.Devices;
using System;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    public class MauiAcquisitionDeviceInfo : IAcquisitionDeviceInfo
    {
        public string Platform => MapPlatform(DeviceInfo.Current.Platform);

        public string OsVersion => NullIfEmpty(DeviceInfo.Current.VersionString);

        public string DeviceModel => NullIfEmpty(DeviceInfo.Current.Model);

        // Ana ekranin piksel olcusu, "WIDTHxHEIGHT"; olculemezse null.
        public string Screen
        {
            get
            {
                try
                {
                    var display = DeviceDisplay.Current.MainDisplayInfo;
                    // A zero or negative dimension makes the size unknown, so null is returned.
                    if (display.Width <= 0 || display.Height <= 0)
                    {
                        return null;
                    }

                    // Rounds to the nearest whole pixel. Example: 1919.6 by 1080 gives
                    // "1920x1080".
                    var width = (int)Math.Round(display.Width);
                    var height = (int)Math.Round(display.Height);
                    return $"{width}x{height}";
                }
                catch
                {
                    return null;
                }
            }
        }

        private static string MapPlatform(DevicePlatform platform)
        {
            if (platform == DevicePlatform.Android)
            {
                return "android";
            }

            if (platform == DevicePlatform.iOS)
            {
                return "ios";
            }

            if (platform == DevicePlatform.WinUI)
            {
                return "windows";
            }

            if (platform == DevicePlatform.MacCatalyst)
            {
                return "macos";
            }

            // Unmapped platforms use their lowercased name, for example tvOS gives "tvos".
            return platform.ToString().ToLowerInvariant();
        }

        private static string NullIfEmpty(string value)
        {
            // Whitespace-only strings also become null, so callers only need to check for null.
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
    }
}
