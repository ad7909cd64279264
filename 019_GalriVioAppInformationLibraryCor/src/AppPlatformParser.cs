/*
 * Maps platform name strings to AppPlatformEnum. Several spellings fold into one value, and
 * anything unrecognised falls back to Windows. AppPlatformVersions.GetByPlatformType also sends
 * WindowsStore to the Windows entry.
 */
using System;

namespace GalriVio.AppInformationLibrary.Core.Models;

public enum AppPlatformEnum
{
    Windows,
    Mac,
    Ios,
    Android,
    WindowsStore
}

public static class AppPlatfomrmParser
{
    public static AppPlatformEnum ParsePlatform(string platform)
    {
        // Handle null or empty input
        if (string.IsNullOrWhiteSpace(platform))
            return AppPlatformEnum.Windows;

        // Matching is case-sensitive after trimming, so " Ios " gives Ios but "IOS" falls through
        // to Windows.
        return platform.Trim() switch
        {
            "WinUI" => AppPlatformEnum.Windows,
            "Windows" => AppPlatformEnum.Windows,
            "WindowsStore" => AppPlatformEnum.WindowsStore,
            "MacCatalyst" => AppPlatformEnum.Mac,
            "macOS" => AppPlatformEnum.Mac,
            "Mac" => AppPlatformEnum.Mac,
            "iOS" => AppPlatformEnum.Ios,
            "Ios" => AppPlatformEnum.Ios,
            "Android" => AppPlatformEnum.Android,
            // Default fallback
            _ => AppPlatformEnum.Windows
        };
    }
}
