using System;

namespace GalriVio.AppInformationLibrary.Core.Models
{
    public class AppPlatformVersions
    {
        /// <summary>
        /// Any value without its own property here, including WindowsStore, falls back to the
        /// Windows entry.
        /// </summary>
        public AppPlatformVersion GetByPlatformType(AppPlatformEnum platform)
        {
            // Return the corresponding platform version
            return platform switch
            {
                AppPlatformEnum.Windows => this.Windows,
                AppPlatformEnum.Mac => this.Mac,
                AppPlatformEnum.Ios => this.Ios,
                AppPlatformEnum.Android => this.Android,
                _ => this.Windows
            }; // default fallback to Windows version
        }
        /// <summary>
        /// Each property gets its own instance at "1.0.0". Windows and Mac start with IsAutoManaged
        /// true, while Ios and Android start with it false.
        /// </summary>
        public AppPlatformVersion Windows { get; set; } = new AppPlatformVersion { LatestVersion = "1.0.0", IsAutoManaged = true };
        public AppPlatformVersion Mac { get; set; } = new AppPlatformVersion { LatestVersion = "1.0.0", IsAutoManaged = true };
        public AppPlatformVersion Ios { get; set; } = new AppPlatformVersion { LatestVersion = "1.0.0", IsAutoManaged = false };
        public AppPlatformVersion Android { get; set; } = new AppPlatformVersion { LatestVersion = "1.0.0", IsAutoManaged = false };
    }
    public class AppPlatformVersion
    {
        /// <summary>
        /// Defaults to "1.0.0" so a missing value never reads as null.
        /// </summary>
        public string LatestVersion { get; set; } = "1.0.0";
        public string? LatestTestVersion { get; set; }
        public bool IsAutoManaged { get; set; }
        /// <summary>
        /// Store URL for the store-specific app
        /// </summary>
        public string? StoreLink { get; set; }
        /// <summary>
        /// Build number for tracking purposes
        /// </summary>
        public string? BuildNumber { get; set; }
        /// <summary>
        /// Last update timestamp for version tracking
        /// </summary>
        public DateTime? LastUpdatedUtc { get; set; }
    }
}
