using System;
using System.Reflection;
using Microsoft.Maui.Devices;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Identifies how a Mac build was distributed, so the app can switch
    /// between App Store purchases and web billing at runtime.
    /// </summary>
    public static class AppDistribution
    {
        public const string MetadataKey = "GalriVio.MacDistribution";
        public const string DeveloperId = "DeveloperId";

        private static bool? _isMacDeveloperId;

        /// <summary>
        /// Resolved on first read and cached for the life of the process.
        /// </summary>
        public static bool IsMacDeveloperId =>
            _isMacDeveloperId ??= ResolveMacDeveloperId();

        /// <summary>
        /// True for every platform that routes purchases through the web
        /// checkout pages: all Windows builds and the Mac Developer ID build.
        /// </summary>
        public static bool UsesWebBilling =>
            DeviceInfo.Platform == DevicePlatform.WinUI || IsMacDeveloperId;

        /// <summary>
        /// iOS is always App Store. Mac Catalyst is App Store only when it is not the Developer ID
        /// build. Android counts as neither this nor web billing.
        /// </summary>
        public static bool IsAppStoreDistribution =>
            DeviceInfo.Platform == DevicePlatform.iOS
            || (DeviceInfo.Platform == DevicePlatform.MacCatalyst && !IsMacDeveloperId);

        private static bool ResolveMacDeveloperId()
        {
            return false;
        }

        private static string ReadValue(Assembly asm)
        {
            foreach (var attr in asm.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                // The key must match exactly, case included. The first matching attribute wins,
                // and null means none was found.
                if (string.Equals(attr.Key, MetadataKey, StringComparison.Ordinal))
                {
                    return attr.Value;
                }
            }
            return null;
        }
    }
}
