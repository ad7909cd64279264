using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Repositories;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using CommunityToolkit.Maui;
using Microsoft.AspNetCore.Components.WebView.Maui;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Plugin.Maui.Audio;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Extensions;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.Repositories;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.UI.MAUI.Services;
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Models;
using GalriVio.Client.AuthLibrary.Repositories;
using GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Helpers;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Models;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Webcam;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services.GoPro;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.EmailServiceLibrary.Interfaces;
using GalriVio.Client.EmailServiceLibrary.Repositories;
using GalriVio.Client.EmailServiceLibrary.Services;
using GalriVio.Client.EmailServiceLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.LeadCaptureBadgeLibrary.Models;
using GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Extensions;
using GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Services;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Extensions;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.MediaTransformersBaseLibrary;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models;
using GalriVio.Client.NotificationLibrary.Interfaces;
using GalriVio.Client.NotificationLibrary.Models;
using GalriVio.Client.NotificationLibrary.UI.MAUI.Extensions;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Extensions;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PrintLibrary;
using GalriVio.Client.PrintLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Repositories;
using GalriVio.Client.PrintLibrary.UI.MAUI.Extensions;
using GalriVio.Client.PrintLibrary.UI.MAUI.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Extensions;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Enums;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.Models;
using GalriVio.Client.RoboticsLibrary.Services;
using GalriVio.Client.RoboticsLibrary.UI.MAUI;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SessionManagementLibrary.Data.Extensions;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Data.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Client.SharingLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SharingLibrary.UI.MAUI.Services;
using GalriVio.Client.SmsServiceLibrary.Interfaces;
using GalriVio.Client.SmsServiceLibrary.Services;
using GalriVio.Client.SmsServiceLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.UserDataLibrary.Interfaces.ErrorReporting;
using GalriVio.Client.UserDataLibrary.Services.ErrorReporting;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Extensions;
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.AiEffectLibrary.Extensions;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Extensions;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Extensions;
using GalriVio.Client.PaymentLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

public static class PhotoBoothServiceExtension
{
    // The settings GALRIVIO_API_HOST and GALRIVIO_API_BACKUP_HOST point the program at another API (the
    // stand-in on this machine); unset, the product's own hosts are used.
    private static string ApiHost => Environment.GetEnvironmentVariable("GALRIVIO_API_HOST") ?? "https://v3-2.api.booth-vendor.example";

    private static string ApiBackupHost => Environment.GetEnvironmentVariable("GALRIVIO_API_BACKUP_HOST") ?? "https://v3-2-backup.api.booth-vendor.example";

    private const string GlambotIconSvg =
        "<svg viewBox='0 0 24 24' fill='none' stroke='currentColor' stroke-width='1.8' " +
        "stroke-linecap='round' stroke-linejoin='round'>" +
        "<path d='M3 21h9'/><path d='M7.5 21v-2.5'/>" +
        "<circle cx='7.5' cy='17' r='1.5'/>" +
        "<path d='M6.9 15.6 5.1 10.9'/>" +
        "<circle cx='4.5' cy='9.5' r='1.5'/>" +
        "<path d='M6 9.25 10.5 8.5'/>" +
        "<path d='M10.5 6.8A1.8 1.8 0 0 1 12.3 5H14l1-2h3l1 2h.7a1.8 1.8 0 0 1 1.8 1.8v3.4a1.8 1.8 0 0 1-1.8 1.8h-7.4a1.8 1.8 0 0 1-1.8-1.8z'/>" +
        "<circle cx='16' cy='8.5' r='2'/>" +
        "</svg>";

    private const string DobotStudioDownloadUrl = "https://cdn.booth-vendor.example/tool/DobotStudioPro-2.8.3-x86-64-stable.202411051509.exe";

    private static IServiceProvider? Services { get; set; }

    internal static void TryCreateDesktopShortcut()
    {
        try
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string lnk = Path.Combine(desktop, "AI Photo Booth Pro.lnk");
            string icoPath = Path.Combine(FileSystem.AppDataDirectory, "app.ico");

            try
            {
                using var icoStream = FileSystem.OpenAppPackageFileAsync("app.ico").GetAwaiter().GetResult();
                using var icoMs = new MemoryStream();
                icoStream.CopyTo(icoMs);
                GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.WriteAllBytes(icoPath, icoMs.ToArray());
            }
            catch { }

            bool hasIco = GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(icoPath);

            string aumid = Windows.ApplicationModel.AppInfo.Current.AppUserModelId;

            var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(
                System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))!)!;
            var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(lnk);
            shortcut.TargetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
            shortcut.Arguments = $@"shell:AppsFolder\{aumid}";
            shortcut.WorkingDirectory = desktop;
            shortcut.Description = "AI Photo Booth Pro";
            if (hasIco) shortcut.IconLocation = icoPath + ",0";
            shortcut.Save();
        }
        catch
        {
        }
    }

    static void ApplyWinUiFont(
        Microsoft.Maui.Handlers.ILabelHandler handler,
        Microsoft.Maui.Controls.Label element)
    {
        var tb = handler.PlatformView as Microsoft.UI.Xaml.Controls.TextBlock;
        if (tb is null) return;

        var fam = element.FontFamily;
        var fontPath = GetFontPathFromAlias(fam);
        tb.FontFamily = new Microsoft.UI.Xaml.Media.FontFamily(fontPath);

        int w = FontWeightEx.GetWeight(element);
        if (w == 400 && !string.IsNullOrWhiteSpace(fam))
        {
            w = GetWeight(fam, w);
        }

        tb.FontWeight = w switch
        {
            >= 900 => Microsoft.UI.Text.FontWeights.Black,
            >= 800 => Microsoft.UI.Text.FontWeights.ExtraBold,
            >= 700 => Microsoft.UI.Text.FontWeights.Bold,
            >= 600 => Microsoft.UI.Text.FontWeights.SemiBold,
            >= 500 => Microsoft.UI.Text.FontWeights.Medium,
            >= 400 => Microsoft.UI.Text.FontWeights.Normal,
            >= 300 => Microsoft.UI.Text.FontWeights.Light,
            >= 200 => Microsoft.UI.Text.FontWeights.ExtraLight,
            >= 100 => Microsoft.UI.Text.FontWeights.Thin,
            _ => Microsoft.UI.Text.FontWeights.Normal,
        };
    }

    static void ApplyWinUiButton(
        Microsoft.Maui.Handlers.IButtonHandler handler,
        Microsoft.Maui.Controls.Button element)
    {
        var px = handler.PlatformView as Microsoft.UI.Xaml.Controls.Control;
        if (px is null) return;

        var fam = element.FontFamily;
        if (!string.IsNullOrWhiteSpace(fam) && fam.ToLowerInvariant().StartsWith("inter"))
        {
            px.FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("ms-appx:///Resources/Fonts/Inter_18pt-Regular.ttf#Inter");
        }
        else if (string.IsNullOrWhiteSpace(fam))
        {
            px.FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("ms-appx:///Resources/Fonts/Inter_18pt-Regular.ttf#Inter");
        }

        int w = FontWeightEx.GetWeight(element);
        if (w == 400 && !string.IsNullOrWhiteSpace(fam))
        {
            w = GetWeight(fam, w);
        }

        px.FontWeight = w switch
        {
            >= 900 => Microsoft.UI.Text.FontWeights.Black,
            >= 800 => Microsoft.UI.Text.FontWeights.ExtraBold,
            >= 700 => Microsoft.UI.Text.FontWeights.Bold,
            >= 600 => Microsoft.UI.Text.FontWeights.SemiBold,
            >= 500 => Microsoft.UI.Text.FontWeights.Medium,
            >= 400 => Microsoft.UI.Text.FontWeights.Normal,
            >= 300 => Microsoft.UI.Text.FontWeights.Light,
            >= 200 => Microsoft.UI.Text.FontWeights.ExtraLight,
            >= 100 => Microsoft.UI.Text.FontWeights.Thin,
            _ => Microsoft.UI.Text.FontWeights.Normal,
        };
    }

    /// <summary>
    /// Maps a font alias (FontRegular, SegoeUIBold, ...) to its packaged ttf path.
    /// </summary>
    private static string GetFontPathFromAlias(string? fam)
    {
        if (string.IsNullOrWhiteSpace(fam))
        {
            return "ms-appx:///Resources/Fonts/Inter_18pt-Regular.ttf#Inter";
        }

        if (fam.StartsWith("SegoeUI", StringComparison.OrdinalIgnoreCase))
        {
            return fam switch
            {
                "SegoeUIThin" => "ms-appx:///Resources/Fonts/segoeui.ttf#Segoe UI",
                "SegoeUIExtraLight" => "ms-appx:///Resources/Fonts/segoeui.ttf#Segoe UI",
                "SegoeUILight" => "ms-appx:///Resources/Fonts/segoeuil.ttf#Segoe UI",
                "SegoeUIRegular" => "ms-appx:///Resources/Fonts/segoeui.ttf#Segoe UI",
                "SegoeUIMedium" => "ms-appx:///Resources/Fonts/segoeuisl.ttf#Segoe UI",
                "SegoeUISemiBold" => "ms-appx:///Resources/Fonts/seguisb.ttf#Segoe UI",
                "SegoeUIBold" => "ms-appx:///Resources/Fonts/segoeuib.ttf#Segoe UI",
                "SegoeUIBlack" => "ms-appx:///Resources/Fonts/seguibl.ttf#Segoe UI",
                _ => "ms-appx:///Resources/Fonts/segoeui.ttf#Segoe UI",
            };
        }

        return fam switch
        {
            "FontThin" => "ms-appx:///Resources/Fonts/Inter_18pt-Thin.ttf#Inter",
            "FontExtraLight" => "ms-appx:///Resources/Fonts/Inter_18pt-ExtraLight.ttf#Inter",
            "FontLight" => "ms-appx:///Resources/Fonts/Inter_18pt-Light.ttf#Inter",
            "FontRegular" => "ms-appx:///Resources/Fonts/Inter_18pt-Regular.ttf#Inter",
            "FontMedium" => "ms-appx:///Resources/Fonts/Inter_18pt-Medium.ttf#Inter",
            "FontSemiBold" => "ms-appx:///Resources/Fonts/Inter_18pt-SemiBold.ttf#Inter",
            "FontBold" => "ms-appx:///Resources/Fonts/Inter_18pt-Bold.ttf#Inter",
            "FontExtraBold" => "ms-appx:///Resources/Fonts/Inter_18pt-ExtraBold.ttf#Inter",
            "FontBlack" => "ms-appx:///Resources/Fonts/Inter_18pt-Black.ttf#Inter",

            _ => "ms-appx:///Resources/Fonts/Inter_18pt-Regular.ttf#Inter",
        };
    }

    /// <summary>
    /// Resolves the numeric weight encoded in a font alias; unknown aliases keep the given weight.
    /// </summary>
    private static int GetWeight(string? fam, int w)
    {
        if (fam is not null)
        {
            switch (fam)
            {
                case "FontThin": w = 100; break;
                case "FontExtraLight": w = 200; break;
                case "FontLight": w = 300; break;
                case "FontRegular": w = 400; break;
                case "FontMedium": w = 500; break;
                case "FontSemiBold": w = 600; break;
                case "FontBold": w = 700; break;
                case "FontExtraBold": w = 800; break;
                case "FontBlack": w = 900; break;

                case "SegoeUIThin": w = 100; break;
                case "SegoeUIExtraLight": w = 200; break;
                case "SegoeUILight": w = 300; break;
                case "SegoeUIRegular": w = 400; break;
                case "SegoeUIMedium": w = 500; break;
                case "SegoeUISemiBold": w = 600; break;
                case "SegoeUIBold": w = 700; break;
                case "SegoeUIBlack": w = 900; break;
            }
        }

        return w;
    }

    private static void RegisterSubPagesWithDynamicLocalization(IServiceProvider services)
    {
        // Whitelabeling (Admin feature only)
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "whitelabeling",
                IconSource = "sidebar_tag.png",
                SelectedIconSource = "sidebar_tag_white.png",
                ViewModelType = null,
                RequiredFeatures = [LicenseFeature.WhitelabelingManagement],
                SectionGroup = ""
            },
            "WhiteLabeling", "WhiteLabelingDescription", "WhiteLabeling", "App");

        // Event management
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "events",
                IconSource = "sidebar_calendar.png",
                SelectedIconSource = "sidebar_calendar_white.png",
                ViewModelType = null,
                SectionGroup = "Manage"
            },
            "Events", "EventManagementDescription", "Events", "App");

        // Event settings
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "eventsettings",
                IconSource = "sidebar_settings.png",
                SelectedIconSource = "sidebar_settings_white.png",
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                SectionGroup = "Manage"
            },
            "EventSettings", "EventSettingsDescription", "EventSettings", "App");

        // Advanced Template
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "templates",
                IconSource = "sidebar_grid.png",
                SelectedIconSource = "sidebar_grid_white.png",
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                SectionGroup = "Design"
            },
            "Templates", "TemplatesDescription", "Templates", "App");

        // Glambot - only visible when the selected event runs in Glambot booth mode
        var glambotSettingsService = services.GetService<ISettingsService>();
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "glambot",
                SvgIcon = GlambotIconSvg,
                SubPageType = null,
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                IsVisibleCondition = () =>
                    glambotSettingsService is not null
                    && glambotSettingsService.IsEventSelected()
                    && (glambotSettingsService.GetValue<BoothMode?>("BoothMode") ?? BoothMode.Classic)
                        == BoothMode.Glambot
            },
            "Glambot", "GlambotDescription", "Glambot", "App");

        // Screen design
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "screenDesign",
                IconSource = "sidebar_screen.png",
                SelectedIconSource = "sidebar_screen_white.png",
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                SectionGroup = "Design"
            },
            "Screens", "ScreenDesignDescription", "Screens", "App");

        // AI Assets
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "aiassets",
                IconSource = "sidebar_star.png",
                SelectedIconSource = "sidebar_star_white.png",
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                IsDependendOnInternetSelected = true,
                RequiredFeatures = [LicenseFeature.AiBackgroundCreator],
                SectionGroup = "Design"
            },
            "AIAssets", "AIAssetsDescription", "AIAssets", "App");

        // Session management
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "session",
                IconSource = "sidebar_camera.png",
                SelectedIconSource = "sidebar_camera_white.png",
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                SectionGroup = "Run"
            },
            "Session", "SessionSettingsDescription", "Session", "App");

        // Sharing
        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "sharing",
                IconSource = "sidebar_share.png",
                SelectedIconSource = "sidebar_share_white.png",
                IsDependendOnInternetSelected = true,
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                SectionGroup = "Run"
            },
            "Sharing", "SharingSettingsDescription", "Sharing", "App");

        SettingsServiceExtensions.RegisterDynamicSubPage(services,
            new SettingsSubPageInfo
            {
                Id = "printsettings",
                IconSource = "sidebar_printer.png",
                SelectedIconSource = "sidebar_printer_white.png",
                ViewModelType = null,
                IsDependendOnEventSelected = true,
                SectionGroup = "Run",
            },
            "Print", "PrintSettingsDescription", "Print", "App");

        // Lead Capture Badge
        services.RegisterBadgeScanningPage("Run");

        // Remote Control
        RemoteControlUiExtensions.RegisterRemoteControlPage(services, "Run");
    }

    static void WireSyncConflictNotifications(MauiApp app)
    {
        var notificationService = app.Services.GetService<INotificationService>();
        if (notificationService is null)
        {
            System.Diagnostics.Trace.WriteLine("[SYNCCONFLICT] INotificationService cozulemedi -> cakisma bildirimleri KURULMADI");
            return;
        }
        var l10n = app.Services.GetService<SettingsL10n>();

        void Wire<TEntity, TDtoModel, TResultCode>(
            BaseVersionControlCloudSyncService<TEntity, TDtoModel, TResultCode>? service)
            where TEntity : CloudSyncableVersionControlObject<TDtoModel>, new()
            where TDtoModel : class, GalriVio.UserDataLibrary.Core.Interfaces.IVersionControlDtoModel
            where TResultCode : struct
        {
            if (service is null)
                return;
            service.ConflictResolved += async (_, args) =>
            {
                if (!args.ServerWon)
                    return;
                try
                {
                    var raw = System.Text.Json.JsonSerializer.Serialize(new
                    {
                        args.EntityType,
                        args.LocalId,
                        args.CloudId,
                        args.LocalModifiedAtUtc,
                        args.ServerUpdatedAtUtc,
                        DeltaMs = (long)args.Delta.TotalMilliseconds,
                        LocalVersion = args.LocalExpectedVersion,
                        ServerVersion = args.ServerVersion,
                        DiscardedLocalContentHash = args.DiscardedLocalContentHash,
                        DiscardedLocalSnapshotJson = args.DiscardedLocalSnapshotJson,
                    });

                    var title = l10n?["SyncConflictDiscardedTitle"]
                                ?? "Local change was discarded";
                    var body = l10n?["SyncConflictDiscardedBody"]
                               ?? "A newer version from the server replaced a change made on this device.";

                    await notificationService.AddLocalAsync(
                        kind: "sync-conflict",
                        title: title,
                        body: body,
                        severity: "warning",
                        iconKey: "",
                        deepLinkUri: "",
                        metadataJson: raw);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"[SYNCCONFLICT] bildirim yazilamadi type={args.EntityType} localId={args.LocalId} ex={ex.GetType().Name}: {ex.Message}");
                }
            };
        }

        Wire(app.Services.GetService<SessionCloudSyncService>());
        Wire(app.Services.GetService<EventCloudSyncService>());
        Wire(app.Services.GetService<TemplateCloudSyncService>());
        Wire(app.Services.GetService<AiEffectCloudSyncService>());
        Wire(app.Services.GetService<AiMotionVideoCloudSyncService>());
        Wire(app.Services.GetService<VideoToAiVideoCloudSyncService>());
        Wire(app.Services.GetService<FaceSwapGalleryCloudSyncService>());

        // The syncs that move media, AI jobs, event junctions, mail, SMS, print, capture and
        // white-label records: created here as the ones above, each starts at the sign-in.
        app.Services.GetService<ImageCloudSyncService>();
        app.Services.GetService<GalriVio.Client.VideoProcessorLibrary.Services.VideoCloudSyncService>();
        app.Services.GetService<AudioCloudSyncService>();
        app.Services.GetService<AiEffectResultCloudSyncService>();
        app.Services.GetService<FaceSwapResultCloudSyncService>();
        app.Services.GetService<GalriVio.Client.BackgroundRemoverLibrary.Services.BackgroundRemoverResultCloudSyncService>();
        app.Services.GetService<AiMotionVideoResultCloudSyncService>();
        app.Services.GetService<VideoToAiVideoResultCloudSyncService>();
        app.Services.GetService<TemplateEventJunctionCloudSyncService>();
        app.Services.GetService<AiEffectEventJunctionCloudSyncService>();
        app.Services.GetService<AiMotionVideoEventJunctionCloudSyncService>();
        app.Services.GetService<VideoToAiVideoEventJunctionCloudSyncService>();
        app.Services.GetService<FaceSwapGalleryEventJunctionCloudSyncService>();
        app.Services.GetService<FaceSwapTargetCloudSyncService>();
        app.Services.GetService<FaceSwapTargetGalleryJunctionCloudSyncService>();
        app.Services.GetService<EmailResultCloudSyncService>();
        app.Services.GetService<SmsResultCloudSyncService>();
        app.Services.GetService<GalriVio.Client.PrintLibrary.Services.PrintCloudSyncService>();
        app.Services.GetService<CaptureResultCloudSyncService>();
        app.Services.GetService<CaptureDeviceCloudSyncService>();
        app.Services.GetService<GalriVio.Client.WhiteLabelingLibrary.Services.WhiteLabelCloudSyncService>();
    }

    internal static bool IsExpectedMauiDisposalException(Exception? x) =>
        x is OperationCanceledException
        || x is System.Threading.ThreadAbortException
        || (x is System.Runtime.InteropServices.COMException com &&
            com.HResult == unchecked((int)0x800704C7));

    internal static bool IsExpectedFirstChanceMauiException(Exception? ix)
    {
        if (ix is null) return false;
        if (ix.Message?.Contains("I/O operation has been aborted") == true) return true;
        if (ix.Message?.Contains("Cannot receive IPC messages when no page is attached") == true) return true;
        if (ix is NullReferenceException
            && ix.TargetSite?.DeclaringType?.FullName?.StartsWith(
                "Microsoft.AspNetCore.Components.WebView.Ipc",
                StringComparison.Ordinal) == true)
        {
            return true;
        }
        return false;
    }

    public static MauiApp AddPhotoBoothServices(this MauiAppBuilder builder)
    {
        AppDomain.CurrentDomain.FirstChanceException += (sender, e) =>
        {
            Exception ex = e.Exception;
            if (IsExpectedMauiDisposalException(ex)
                || IsExpectedMauiDisposalException(ex?.InnerException)
                || (ex is AggregateException aggregate
                    && aggregate.InnerExceptions.Count > 0
                    && aggregate.InnerExceptions.All(IsExpectedMauiDisposalException)))
            {
                return;
            }

            if (ex is InvalidOperationException
                && ex.Message != null
                && ex.Message.Contains("VirtualView cannot be null", StringComparison.Ordinal))
            {
                return;
            }

            if (ex is System.Net.NetworkInformation.PingException)
            {
                return;
            }

            string stackTrace = ex.StackTrace ?? string.Empty;
            if ((ex is IOException || ex is System.Net.Sockets.SocketException)
                && stackTrace.Contains("BlazorMediaHelper", StringComparison.Ordinal))
            {
                return;
            }

            if ((ex is DirectoryNotFoundException || ex is FileNotFoundException)
                && stackTrace.Contains("EmbeddedFontRegistry", StringComparison.Ordinal))
            {
                return;
            }

            bool isAppCode = stackTrace.Contains("GalriVio.PhotoBoothPro.", StringComparison.Ordinal)
                             || stackTrace.Contains("GalriVio.", StringComparison.Ordinal);
            bool isMauiFault = stackTrace.Contains("Microsoft.Maui", StringComparison.Ordinal)
                               && (ex is ArgumentException || ex is NullReferenceException || ex is InvalidOperationException);
            if (isAppCode | isMauiFault)
            {
                try
                {
                    if (Services != null)
                    {
                        Services.GetService<CrashHandlerService>()?.HandleGlobalException(ex, "FirstChance Trap");
                    }
                }
                catch { }
            }
        };

        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddAuthFonts();
            })
            .UseMauiCommunityToolkitMediaElement(options =>
            {
            });

        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            Exception ex = e.ExceptionObject as Exception
                           ?? new Exception(e.ExceptionObject?.ToString() ?? "Unknown unhandled exception");
            Console.Error.WriteLine("[AppDomain.Unhandled] Type: " + ex.GetType().FullName);
            Console.Error.WriteLine("[AppDomain.Unhandled] Message: " + ex.Message);
            Console.Error.WriteLine("[AppDomain.Unhandled] StackTrace:\n" + ex.StackTrace);
            if (ex.InnerException != null)
            {
                Console.Error.WriteLine("[AppDomain.Unhandled] InnerException: " + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace);
            }
            Console.Error.Flush();
            try
            {
                Services!.GetService<IAppTelemetry>()?.Event("error:unhandled:" + ex.GetType().Name);
            }
            catch { }
            Services!.GetService<CrashHandlerService>()!.HandleGlobalException(ex, "AppDomain");
        };

        TaskScheduler.UnobservedTaskException += (sender, e) =>
        {
            AggregateException flattened = e.Exception.Flatten();
            bool allExpected = flattened.InnerExceptions.Count > 0
                               && flattened.InnerExceptions.All(IsExpectedFirstChanceMauiException);
            if (allExpected)
            {
                e.SetObserved();
                return;
            }

            try
            {
                Exception? baseException = e.Exception?.GetBaseException();
                Services!.GetService<IAppTelemetry>()?.Event("error:unobserved:" + (baseException?.GetType().Name ?? "Unknown"));
            }
            catch { }
            Services!.GetService<CrashHandlerService>()!.HandleGlobalException(e.Exception, "TaskScheduler");
            e.SetObserved();
        };

        builder.Services.AddSingleton<IScreenRouteNotifier>(sp => sp.GetRequiredService<AppNavigationManager>());
        builder.Services.AddSingleton<IAudioManager>(provider => AudioManager.Current);

        builder.Services.AddMauiBlazorWebView();
#if DEBUG
        builder.Services.AddBlazorWebViewDeveloperTools();
#endif
        builder.Services.AddHttpClient();

        // Register RevenueCatSetupOptions before AddPaymentAuthLibrary so the payment library can resolve it
        builder.Services.Configure<RevenueCatSetupOptions>(o =>
        {
            o.AppleKey = "appl_YOUR_REVENUECAT_APPLE_KEY";
            o.AndroidKey = "goog_YOUR_REVENUECAT_GOOGLE_KEY";
        });

        string exeDir = AppContext.BaseDirectory;
        string basePath = exeDir.ToLowerInvariant().Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}")
            ? Path.GetFullPath(Path.Combine(exeDir, "..", "..", ".."))
            : exeDir;

        string appIdentifier = AppInfo.PackageName;

        // A full path: the video pipeline hands these paths to ffmpeg, and a host that has no drive letters reads a
        // relative "C:..." as a protocol name (on Windows the path is already full and stays as it is).
        string localFileStoragePath = Path.GetFullPath(@"C:\ProgramData\GalriVio\AiPhotoBoothPro");

        builder.Services.AddScoped<IAppIdentity, AppIdentity>(provider =>
        {
            return new AppIdentity(appIdentifier);
        });

        builder.Services.AddScoped<AudioFileRepository>(provider =>
        {
            var repoLogger = provider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<AudioFileRepository>>();
            var accountInfo = provider.GetRequiredService<IAuthReadOnly>();
            return new AudioFileRepository(repoLogger, localFileStoragePath, accountInfo);
        });

        builder.Services.AddSingleton<IAudioBus, AudioBus>();
        builder.Services.AddAudioSettingsUi();

        builder.Services.AddSingleton<AppCrashLogLocalRepository>();
        builder.Services.AddSingleton<IErrorReporter>(new SendGridErrorReporter(new ErrorReportingOptions()));
        builder.Services.AddSingleton<CrashHandlerService>();
        builder.Services.AddSingleton<AppCleanupService>(new AppCleanupService(new AppCleanupOptions(Path.Combine(localFileStoragePath, "Logs"), TimeSpan.FromDays(120))));

        builder.Services.AddSingleton<PaywallPageContainer>(provider =>
            new PaywallPageContainer(typeof(ContentPage)));
        builder.Services.AddSingleton<ITemplateLayerLookup>(sp => sp.GetRequiredService<TemplateService>());
        builder.Services.AddSingleton<AuthShell>(provider => new AuthShell());
        builder.Services.AddSingleton<SettingsShell>(provider => new SettingsShell());
        builder.Services.AddSingleton<AppShell>(provider =>
        {
            return new AppShell();
        });
        builder.Services.AddAuthServices(localFileStoragePath, ApiHost, ApiBackupHost);
        // The router finds the pages of these libraries besides the settings library's own.
        var routing = new BlazorRoutingConfiguration();
        routing.AddTemplateSettingsRoutes();
        routing.AddPrintSettingsRoutes();
        routing.AddRemoteControlRoutes();
        routing.AddLeadCaptureBadgeRoutes();
        routing.AdditionalAssemblies.Add(typeof(SharingLibraryUiExtensions).Assembly);
        routing.AdditionalAssemblies.Add(typeof(RoboticsLibraryExtensions).Assembly);
        builder.Services.AddSingleton(routing);
        builder.Services.AddSettingServices(localFileStoragePath);
        builder.Services.AddLocalDataWipe(localFileStoragePath);
        builder.Services.AddPhotoBoothLibraryUI();
        builder.Services.AddMediaTransformersBaseLibraryUI();
        builder.Services.AddAppInfoServices(new() { Name = AppInfo.Name });

        builder.Services.AddScoped<SharingEmailViewModel>(sp => new SharingEmailViewModel(
            sp.GetRequiredService<ISettingsService>(),
            sp.GetRequiredService<EmailService>(),
            sp.GetService<IGmailOAuthService>(),
            sp.GetService<IOutlookOAuthService>()));
        builder.Services.AddScoped<SharingSmsViewModel>(sp => new SharingSmsViewModel(
            sp.GetRequiredService<ISettingsService>(),
            sp.GetRequiredService<SmsService>(),
            sp.GetService<ITwilioSmsService>(),
            sp.GetService<IModalManager>()));
        builder.Services.AddSharingLibraryUI();
        builder.Services.AddSingleton<EventStatistics>(provider => new EventStatistics(
            provider.GetRequiredService<SessionRepository>(),
            provider.GetRequiredService<PrintResultRepository>(),
            provider.GetRequiredService<EmailResultRepository>(),
            provider.GetRequiredService<IApiClientService>()));
        // The events page's figures and export read the program's statistics; the settings library's no-op stays for other hosts.
        builder.Services.AddSingleton<IEventStatistics>(provider => provider.GetRequiredService<EventStatistics>());
        builder.Services.AddSingleton<IVideoMotionTimingSource>(sp => (RoboticsService)sp.GetRequiredService<IRoboticsService>());

        builder.Services.AddImageProcessorServices(localFileStoragePath);
        builder.Services.TryAddSingleton<AudioProcessorLocalService>();
        builder.Services.AddVideoProcessorServices(localFileStoragePath).AddVideoRenderServices();

        builder.Services.AddPaymentLibraryUI();

        builder.Services.AddSmsServiceLibrary();

        builder.Services.AddEmailServiceLibrary();

        // Robotics Library
        builder.Services.AddRoboticsLibrary<RoboticsService>();
        builder.Services.AddSingleton<ICaptureCountdownObserver, RoboticsCaptureCountdownObserver>();

        // GoPro camera support
        builder.Services.AddGoProCameraUI();

        builder.Services.TryAddScoped<FilePickerService>();
        builder.Services.AddFileManagementServices(localFileStoragePath);
        builder.Services.AddNotificationLibraryUI();
        builder.Services.AddSessionManagementLibraryUI();
        builder.Services.AddTemplateManagementLibraryServices();
        builder.Services.AddAiEffectServices();

        // Lead Capture Badge
        builder.Services.AddLeadCaptureBadgeUi();

        builder.Services.AddSingleton<LoginUIPageService>(provider =>
        {
            var authService = provider.GetRequiredService<IAuthService>();
            var appInfoService = provider.GetRequiredService<ApplicationInformationService>();
            var secureNav = provider.GetRequiredService<ISecureNavigationService>();
            var appIdentity = provider.GetRequiredService<IAppIdentity>();
            return new LoginUIPageService(authService, appInfoService, secureNav, appIdentity);
        });

        builder.Services.AddSingleton<UserDataService>(provider =>
        {
            var apiClient = provider.GetRequiredService<IApiClientService>();
            var accountInfo = provider.GetRequiredService<IAccountInfoManager>();
            var authRead = provider.GetRequiredService<IAuthReadOnly>();
            var local = provider.GetRequiredService<UserDataLocalRepository>();
            return new UserDataService(apiClient, accountInfo, local, authRead);
        });

        builder.Services.AddImageEditorService<ImageProcessorLocalService>(async (prompt, inputImage, interactivePromptParameters) =>
        {
            var effectsVm = ServiceHelper.GetService<AiEffectsViewModel>();
            try { return await effectsVm.RunGenerativePreTransformAsync(prompt, inputImage, interactivePromptParameters); }
            finally { effectsVm.Dispose(); }
        }, async (effectCloudId, inputImage, interactivePromptParameters) =>
        {
            var effectsVm = ServiceHelper.GetService<AiEffectsViewModel>();
            try { return await effectsVm.RunAiEffectSourceAsync(effectCloudId, inputImage, interactivePromptParameters); }
            finally { effectsVm.Dispose(); }
        });
        builder.Services.AddScoped<ImageProcessorLocalService>();
        builder.Services.AddSingleton<IMediaProcessorService>(sp => sp.GetRequiredService<ImageProcessorLocalService>());
        builder.Services.AddSingleton<IFileProcessorService>(sp => sp.GetRequiredService<ImageProcessorLocalService>());
        builder.Services.AddSingleton<FileTypeMauiMapper>(provider => new FileTypeMauiMapper(
            provider.GetRequiredService<ImageProcessorLocalService>(),
            provider.GetRequiredService<IVideoProcessorService>(),
            provider.GetRequiredService<AudioProcessorLocalService>(),
            provider.GetServices<AdditionalFileProcessor>()));

        // Print Library Service
        builder.Services.AddPrintLibraryUI();

        builder.Services.AddSingleton<CaptureDeviceRepository>();
        builder.Services.AddSingleton<CaptureResultRepository>();
        builder.Services.AddSingleton<CaptureResultCloudSyncService>();
        builder.Services.AddSingleton<CaptureDeviceCloudSyncService>();
        builder.Services.AddSingleton<ICameraPermissionService, CameraPermissionService>();
        builder.Services.AddSingleton<ICameraProviderFactory, CameraProviderFactory>();
        builder.Services.AddSingleton<ICameraProvider, DslrProvider>();
        builder.Services.AddSingleton<ICameraProvider, WebcamProvider>();
        builder.Services.AddSingleton<ICaptureService, CaptureService>();
        builder.Services.AddSingleton<ICameraProvider, GoProCameraProvider>(provider => provider.GetRequiredService<GoProCameraProvider>());

        builder.Services.AddSingleton<IGoProConnectionService>(provider => provider.GetRequiredService<GoProCameraProvider>());

        builder.Services.AddAiPhotoBoothProClassLibraryUI();
        builder.Services.AddSingleton<IGoProDiagnosticDialog>(
            provider => provider.GetRequiredService<GoProDiagnosticDialogService>());
        builder.Services.AddSingleton<IPrintService, PrinterService>(provider => provider.GetRequiredService<PrinterService>());

#if WINDOWS
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<Entry, Platforms.Windows.BorderlessEntryHandler>();
            handlers.AddHandler<Picker, Platforms.Windows.BorderlessPickerHandler>();
        });
#endif

        Microsoft.Maui.Handlers.WindowHandler.Mapper.AppendToMapping("RootKeyboardFocus", (handler, view) =>
        {
            if ((handler.PlatformView as Microsoft.UI.Xaml.Window)?.Content is Microsoft.UI.Xaml.FrameworkElement root)
            {
                root.IsTabStop = true;
                root.Loaded += (_, __) => root.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
            }
        });

        builder.Services.AddSingleton<IInAppNavigator>(sp => sp.GetRequiredService<AppNavigationManager>());
        builder.Services.AddSingleton<IGuestTexts>(sp => sp.GetRequiredService<IGuestContentTexts>());
        builder.Services.AddSingleton<ISessionJobBoard>(sp => sp.GetRequiredService<SessionManagerService>());
        builder.Services.AddSingleton<ITemplateSelectionSession>(sp => sp.GetRequiredService<SessionManagerService>());
        builder.Services.AddSingleton<ISessionSyncHost>(sp => sp.GetRequiredService<SessionManagerService>());
        builder.Services.AddSingleton<IGmailOAuthService>(sp => sp.GetRequiredService<GmailOAuthService>());
        builder.Services.AddSingleton<IOutlookOAuthService>(sp => sp.GetRequiredService<OutlookOAuthService>());
        builder.Services.AddSingleton<ITwilioSmsService>(sp => sp.GetRequiredService<TwilioSmsService>());
        builder.Services.AddSingleton<IPaymentSession>(sp => sp.GetRequiredService<SessionManagerService>());

        MauiApp app = builder.Build();
        Services = app.Services;

        app.Services.InitSettingServices();
        // The booth's own texts (the PIN panel's), under the set name its pages ask for.
        LocalizationService.Register("App", GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Localization.InAppResource.ResourceManager);
        RegisterSubPagesWithDynamicLocalization(app.Services);
        WireSyncConflictNotifications(app);

        DevicePlatformHelper.CreateMediaFolders(app.Services);

        // Callback functions register
        FaceSwapTargetService? faceSwapTargetService = app.Services.GetService<FaceSwapTargetService>();
        FaceSwapGalleryService? faceSwapGalleryService = app.Services.GetService<FaceSwapGalleryService>();
        AiEffectService? aiEffectService = app.Services.GetService<AiEffectService>();
        AiMotionVideoService? aiMotionVideoService = app.Services.GetService<AiMotionVideoService>();
        VideoToAiVideoService? videoToAiVideoService = app.Services.GetService<VideoToAiVideoService>();
        TemplateService? templateService = app.Services.GetService<TemplateService>();
        SessionManagerService? sessionManagerService = app.Services.GetService<SessionManagerService>();
        EmailService? emailService = app.Services.GetService<EmailService>();
        SmsService? smsService = app.Services.GetService<SmsService>();
        IRoboticsService? roboticsService = app.Services.GetService<IRoboticsService>();
        ISettingsService? roboticsSettingsService = app.Services.GetService<ISettingsService>();

        Action<FaceSwapGalleryLocalEntity> onFaceSwapGalleryReadyEvent = async (gallery) =>
        {
            try
            {
                await faceSwapTargetService!.SeedDefaultGalleryTargetsAsync(gallery.LocalId, gallery.CloudId, "AddPhotoBoothServices");
                faceSwapGalleryService!.MarkDefaultGallerySeeded(gallery.LocalId);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[FaceSwapGallery] default targets seeding failed localId={gallery.LocalId} ex={ex.GetType().Name}: {ex.Message}");
            }
        };

        Action<EventLocalEntity?> onActiveEventChanged = (eventEntity) =>
        {
            if (eventEntity != null)
            {
                faceSwapGalleryService?.SetCurrentParent(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                aiEffectService?.SetCurrentEvent(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                aiMotionVideoService?.SetCurrentEvent(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                videoToAiVideoService?.SetCurrentEvent(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                templateService?.SetCurrentEvent(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                sessionManagerService?.SetCurrentEvent(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
            }
            else
            {
                faceSwapGalleryService?.SetCurrentParent(null);
                aiEffectService?.SetCurrentEvent(null);
                aiMotionVideoService?.SetCurrentEvent(null);
                videoToAiVideoService?.SetCurrentEvent(null);
                templateService?.SetCurrentEvent(null);
                sessionManagerService?.SetCurrentEvent(null);
            }
        };

        Action<EventLocalEntity> onEventCreatedEvent = (eventEntity) =>
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            templateService?.InitializeNewEvent(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime), eventEntity.EventTypeSelection, eventEntity.OutputOrientation);
            sw.Stop();
            System.Diagnostics.Debug.WriteLine($"[CreateFlow] InitializeNewEvent took {sw.ElapsedMilliseconds}ms (Counts=0 optimizasyon sonrası)");

            var galleryLocalId = eventEntity.LocalId;
            var galleryCloudId = eventEntity.CloudId;
            var galleryGeneratedTime = eventEntity.GeneratedTime;
            System.Diagnostics.Stopwatch sw2 = System.Diagnostics.Stopwatch.StartNew();
            _ = System.Threading.Tasks.Task.Run(() => faceSwapGalleryService?.InitializeNewEventAsync(new EntityDbInfo(galleryLocalId, galleryCloudId, galleryGeneratedTime)));
            _ = System.Threading.Tasks.Task.Run(() => aiEffectService?.InitializeNewEventAsync(new EntityDbInfo(galleryLocalId, galleryCloudId, galleryGeneratedTime)));
            _ = System.Threading.Tasks.Task.Run(() => aiMotionVideoService?.InitializeNewEventAsync(new EntityDbInfo(galleryLocalId, galleryCloudId, galleryGeneratedTime)));
            _ = System.Threading.Tasks.Task.Run(() => videoToAiVideoService?.InitializeNewEventAsync(new EntityDbInfo(galleryLocalId, galleryCloudId, galleryGeneratedTime)));
            sw2.Stop();
            System.Diagnostics.Debug.WriteLine($"[CreateFlow] Background binding tasks dispatch took {sw2.ElapsedMilliseconds}ms");

            CapturePermissions.PrimeMicrophone();
        };

        Action<EventLocalEntity> onEventOpenedEvent = (eventEntity) =>
        {
            aiMotionVideoService?.GetEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
            videoToAiVideoService?.GetEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
            aiEffectService?.GetEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
            templateService?.GetEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
            faceSwapGalleryService?.GetEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
            faceSwapTargetService?.RequestGetOwnTargets();
            faceSwapTargetService?.RequestGetOwnTargetGalleryJuncs();
        };

        Action<EventCopyArgs> onEventCopiedEvent = args =>
        {
            aiMotionVideoService?.CopyEventJuncs(new EntityDbInfo(args.FromEvent.LocalId, args.FromEvent.CloudId, args.FromEvent.GeneratedTime), new EntityDbInfo(args.ToEvent.LocalId, args.ToEvent.CloudId, args.ToEvent.GeneratedTime));
            videoToAiVideoService?.CopyEventJuncs(new EntityDbInfo(args.FromEvent.LocalId, args.FromEvent.CloudId, args.FromEvent.GeneratedTime), new EntityDbInfo(args.ToEvent.LocalId, args.ToEvent.CloudId, args.ToEvent.GeneratedTime));
            aiEffectService?.CopyEventJuncs(new EntityDbInfo(args.FromEvent.LocalId, args.FromEvent.CloudId, args.FromEvent.GeneratedTime), new EntityDbInfo(args.ToEvent.LocalId, args.ToEvent.CloudId, args.ToEvent.GeneratedTime));
            templateService?.CopyEventJuncs(new EntityDbInfo(args.FromEvent.LocalId, args.FromEvent.CloudId, args.FromEvent.GeneratedTime), new EntityDbInfo(args.ToEvent.LocalId, args.ToEvent.CloudId, args.ToEvent.GeneratedTime));
            faceSwapGalleryService?.CopyEventJuncs(new EntityDbInfo(args.FromEvent.LocalId, args.FromEvent.CloudId, args.FromEvent.GeneratedTime), new EntityDbInfo(args.ToEvent.LocalId, args.ToEvent.CloudId, args.ToEvent.GeneratedTime));

            var efRepo = app.Services.GetService<AiPhotoBoothProClassLibrary.UI.MAUI.Repositories.AdvancedTemplateRepository>();
            efRepo?.CopyTemplateForEvent(args.FromEvent.LocalId, args.ToEvent.LocalId);
        };

        Action<EventLocalEntity?> onEventDeletedEvent = (eventEntity) =>
        {
            if (eventEntity != null)
            {
                faceSwapGalleryService?.DeleteEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                aiEffectService?.DeleteEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                aiMotionVideoService?.DeleteEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                templateService?.DeleteEventJuncs(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                sessionManagerService?.DeleteEventData(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                emailService?.DeleteEventData(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));
                smsService?.DeleteEventData(new EntityDbInfo(eventEntity.LocalId, eventEntity.CloudId, eventEntity.GeneratedTime));

                var efRepo = app.Services.GetService<AiPhotoBoothProClassLibrary.UI.MAUI.Repositories.AdvancedTemplateRepository>();
                var efTemplate = efRepo?.GetByEventLocalId(eventEntity.LocalId);
                if (efTemplate != null)
                {
                    efRepo?.DeleteRequest(efTemplate);
                }
            }
        };

        Action onRoboticsStateChangingEvent = () =>
        {
            if (roboticsService == null || roboticsSettingsService == null) return;

            var useOnTJ = roboticsSettingsService.IsEventSelected();
            var useTJ = false;
            if (useOnTJ)
            {
                var mode = roboticsSettingsService.GetValue<BoothMode?>("BoothMode") ?? BoothMode.Classic;
                useTJ = mode == BoothMode.Glambot;
            }

            roboticsService.SetActive(useTJ);
            // Rebuild the sidebar so the Glambot entry follows the booth mode.
            var settingsLayoutViewModel = app.Services.GetService<SettingsLayoutViewModel>();
            if (settingsLayoutViewModel != null)
            {
                if (MainThread.IsMainThread)
                    settingsLayoutViewModel.BuildGroupedNavItems();
                else
                    MainThread.BeginInvokeOnMainThread(settingsLayoutViewModel.BuildGroupedNavItems);
            }
        };

        Action<EventLocalEntity?> onCreatedEvent = (dt) =>
        {
            onRoboticsStateChangingEvent();
        };

        if (faceSwapGalleryService != null)
            faceSwapGalleryService.DefaultGalleryCreated += (target, gallery) => onFaceSwapGalleryReadyEvent(gallery);

        EventManagementService eventService = app.Services.GetRequiredService<EventManagementService>();
        SettingsShell settingsPage = app.Services.GetRequiredService<SettingsShell>();

        Action onRoboticsStateChangingEvent2 = () => onRoboticsStateChangingEvent();

        eventService.CurrentEventChanged += (target, entity) => onActiveEventChanged(entity);
        eventService.NewEventCreated += (target, entity) => onEventCreatedEvent(entity);
        eventService.OnEventOpened += (target, entity) => onEventOpenedEvent(entity);
        eventService.EventCopied += (target, args) => onEventCopiedEvent(args);
        eventService.EventDeleteRequested += (target, entity) => onEventDeletedEvent(entity);
        eventService.EventImportCompleted += (target, entity) => onCreatedEvent(entity);

        settingsPage.OnPageShowing += onRoboticsStateChangingEvent2;

        bool robotPromptShowing = false;
        string? lastPromptedIp = null;
        Action<RoboticsDiscoveredRobot?> onRobotDiscovered = (RoboticsDiscoveredRobot? discovered) =>
        {
            if (discovered is null || string.IsNullOrWhiteSpace(discovered.IpAddress)) return;
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (robotPromptShowing) return;
                if (string.Equals(lastPromptedIp, discovered.IpAddress, StringComparison.OrdinalIgnoreCase)) return;

                IUserDialogNotifier? notifier = app.Services.GetService<IUserDialogNotifier>();
                if (notifier is null) return;

                robotPromptShowing = true;
                lastPromptedIp = discovered.IpAddress;
                try
                {
                    string model = string.IsNullOrWhiteSpace(discovered.Model) ? "Dobot" : discovered.Model;
                    string title = LocalizationService.GetValue("RobotDiscoveredConfirmTitle", "Settings");
                    string message = string.Format(LocalizationService.GetValue("RobotDiscoveredConfirmMessage", "Settings"), model, discovered.IpAddress);
                    string okText = LocalizationService.GetValue("Yes", "Settings");
                    string noText = LocalizationService.GetValue("No", "Settings");

                    await notifier.ShowDialogMessageAsync(
                        UserDialogNotifierType.Info, message, title, okText,
                        async () => await roboticsService!.ApplyDiscoveredRobotAsync(discovered.IpAddress),
                        noText, null).ConfigureAwait(true);
                }
                catch
                {
                }
                finally
                {
                    robotPromptShowing = false;
                }
            });
        };
        if (roboticsService != null)
            roboticsService.RobotDiscovered += (_, discovered) => onRobotDiscovered(discovered);

        bool faultPromptShowing = false;
        Action<RoboticsRobotFault?> onRobotFault = (RoboticsRobotFault? fault) =>
        {
            if (fault is null) return;
            try
            {
                app.Services.GetService<IAppTelemetry>()?.Log(
                    "robot_fault",
                    ("kind", fault.Kind.ToString()),
                    ("error_id", fault.ErrorId),
                    ("command", fault.Command ?? ""));
            }
            catch { }
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (faultPromptShowing) return;
                IUserDialogNotifier? notifier = app.Services.GetService<IUserDialogNotifier>();
                if (notifier is null) return;

                faultPromptShowing = true;
                try
                {
                    string title = LocalizationService.GetValue("RobotFaultTitle", "Settings");
                    string message;
                    if (fault.Kind == RobotFaultKind.CommandRejected
                        && roboticsService!.SelectedRobot?.SetupGuide == RobotSetupGuide.KukaIiwa)
                    {
                        message = LocalizationService.GetValue("KukaSmartPadDesc", "Settings");
                    }
                    else if (fault.Command == "lookat_unreachable")
                    {
                        message = LocalizationService.GetValue("FairinoLookAtUnreachable", "Robotics");
                    }
                    else if (fault.ErrorId == 172
                        && roboticsService!.SelectedRobot?.SetupGuide == RobotSetupGuide.FairinoFR5)
                    {
                        message = LocalizationService.GetValue("FairinoGlobalSpeedZero", "Robotics");
                    }
                    else if (fault.ErrorId == 123
                        && roboticsService!.SelectedRobot?.SetupGuide == RobotSetupGuide.FairinoFR5)
                    {
                        message = LocalizationService.GetValue("FairinoDragMode", "Robotics");
                    }
                    else if (fault.Kind == RobotFaultKind.NotTcpMode)
                    {
                        message = LocalizationService.GetValue("RobotFaultNotTcpMode", "Settings");
                    }
                    else if (fault.Kind == RobotFaultKind.ControllerAlarm)
                    {
                        message = LocalizationService.GetValue("RobotFaultControllerAlarm", "Settings");
                    }
                    else if (fault.Kind == RobotFaultKind.CommandRejected
                        && fault.ErrorId > 0
                        && roboticsService!.SelectedRobot?.SetupGuide == RobotSetupGuide.FairinoFR5)
                    {
                        message = string.Format(LocalizationService.GetValue("FairinoCommandRejected", "Robotics"), fault.ErrorId);
                    }
                    else
                    {
                        message = string.IsNullOrWhiteSpace(fault.Message) ? LocalizationService.GetValue("RobotFaultGeneric", "Settings") : fault.Message;
                    }
                    string okText = LocalizationService.GetValue("OK", "Settings");
                    if (fault.Kind == RobotFaultKind.NotTcpMode)
                    {
                        string downloadText = LocalizationService.GetValue("Download", "Settings");
                        await notifier.ShowDialogMessageAsync(
                            UserDialogNotifierType.Warning, message, title, okText, null,
                            downloadText, async () =>
                            {
                                try { await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(DobotStudioDownloadUrl); }
                                catch { }
                            }).ConfigureAwait(true);
                    }
                    else
                    {
                        await notifier.ShowDialogMessageAsync(
                            UserDialogNotifierType.Warning, message, title, okText, null, null, null).ConfigureAwait(true);
                    }
                }
                catch { }
                finally
                {
                    faultPromptShowing = false;
                }
            });
        };
        if (roboticsService != null)
            roboticsService.RobotFault += (_, fault) => onRobotFault(fault);

        return app;
    }

    private static readonly Dictionary<string, List<Client.LocalizationLibrary.UI.MAUI.Extensions.TranslateExtension>> TranslationStorage = [];
}
