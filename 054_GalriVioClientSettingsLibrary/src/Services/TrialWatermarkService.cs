using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;

namespace GalriVio.Client.SettingsLibrary.Services;

/// <summary>Options controlling trial watermarking. Output stamping defaults ON, on-screen display
/// defaults OFF; hosts can override them via Dependency Injection container registrations.</summary>
public sealed class TrialWatermarkOptions
{
    /// <summary>Stamp produced media (photos/videos) while on a trial.</summary>
    public bool StampOutput { get; init; } = true;
    /// <summary>Show the watermark on screen (live preview, guest view) while on a trial.</summary>
    public bool ShowOnScreen { get; init; } = false;
}

/// <summary>
/// Single source of truth for the trial watermark. While the device license is a trial, produced
/// media is stamped and (optionally) the watermark is offered to the UI for on-screen display.
/// </summary>
public sealed class TrialWatermarkService
{
    public const string Text = "TRIAL GALRIVIO TRIAL";
    public const string FontFamily = "Inter";
    // Brand constants: accent colour and pure white light.
    public const string AccentColor = "#7F56D9";
    public const string LightColor = "#FFFFFF";

    private readonly IDeviceLicenseInfoManager? _license;
    private readonly IServiceProvider _services;
    private readonly TrialWatermarkOptions _options;

    public TrialWatermarkService(IServiceProvider services, IDeviceLicenseInfoManager? license = null, TrialWatermarkOptions? options = null)
    {
        _services = services;
        _license = license;
        _options = options ?? new TrialWatermarkOptions();
    }

    /// <summary>
    /// False when there is no license manager, no current license or no license data.
    /// </summary>
    public bool IsTrial => _license?.Current?.LicenseData?.IsTrialSubscription() == true;

    /// <summary>Effective stamp gate: DI option AND trial.</summary>
    public bool ShouldStampOutput => _options.StampOutput && IsTrial;

    public bool ShowOnScreen => _options.ShowOnScreen && IsTrial;

    /// <summary>
    /// Stamps the trial watermark into produced media. Returns the input untouched unless
    /// <see cref="ShouldStampOutput"/>. Physical video results replace the source they were derived from.
    /// </summary>
    public MediaData? StampOutput(MediaData? media, int width, int height)
    {
        // Null media or no stamping returns the input object unchanged.
        if (media == null || !ShouldStampOutput) return media;

        if (media.Type == MediaType.Image && media.Data != null)
        {
            // Resolved per call; if no image processor is registered, the media goes out
            // unstamped.
            var image = _services.GetService<ImageProcessorLocalService>();
            if (image == null) return media;
            // An accent stripe flanked by two light stripes keeps the watermark visible on any photo.
            var result = image.OverlayText(media.Data, Text, 0, height/2 - 100, width, 200,
                FontFamily, 60, FontWeightType.Bold, AccentColor, TextAlignType.Center, false, 100, null, 0, false, 1);
            // Each pass stamps the result of the previous one.
            result = image.OverlayText(result.Data, Text, 0, height/2 - 200, width, 200,
                FontFamily, 60, FontWeightType.Bold, LightColor, TextAlignType.Center, false, 100, null, 0, false, 1);
            result = image.OverlayText(result.Data, Text, 0, height/2, width, 200,
                FontFamily, 60, FontWeightType.Bold, LightColor, TextAlignType.Center, false, 100, null, 0, false, 1);
            return result;
        }

        if (media.Type == MediaType.Video && !string.IsNullOrEmpty(media.FilePath))
        {
            var video = _services.GetService<IVideoProcessorService>();
            if (video == null) return media;
            // The output gets a unique name in the video repository's storage folder, so it never
            // overwrites the source.
            var outputPath = Path.Combine(video.Repository.LocalStoragePath, Guid.NewGuid().ToString() + ".mp4");
            var result = video.OverlayText(media.FilePath, outputPath, Text, 0, height/2 - 100, width, 200,
                FontFamily, 60, FontWeightType.Bold, AccentColor, TextAlignType.Center);
            // If the overlay fails, the original is returned and its file kept.
            if (!result.Success) return media;

            // Replace the source it was derived from (physical only — never delete a virtual asset).
            var source = media.FilePath;
            // The source is deleted only after a successful overlay.
            if (!video.IsVirtualPath(source) && FileHelper.Exists(source))
            {
                try { FileHelper.Delete(source); } catch { /* source cleanup is best-effort */ }
            }
            return result;
        }

        return media;
    }
}
