using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Services;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Webcam;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.EmailServiceLibrary.Repositories;
using GalriVio.Client.EmailServiceLibrary.Services;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Extensions;
using GalriVio.Client.PrintLibrary.UI.MAUI.Extensions;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.Services;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SharingLibrary.UI.MAUI.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.VideoRenderLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests;

/// <summary>The services as PhotoBoothServiceExtension joins them, stored under a fresh folder for a signed-in user.</summary>
internal static class ProgramServices
{
    /// <summary>The program's services keep process-wide state (the local database folder, the webcam
    /// stand-in's folder): the tests that build them run one at a time.</summary>
    public const string Collection = "Program services";

    internal sealed class SignedIn(string userId) : IAuthReadOnly
    {
        public bool IsLoggedIn => true;
        public string UserId => userId;
        public TenantContext TenantContext => new(userId, null);
        public event EventHandler<bool>? LoginStatusChanged { add { } remove { } }
        public event EventHandler<TenantContext>? TenantChanged { add { } remove { } }
    }

    public static ServiceProvider Build(string folder, string userId)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddAuthServices(folder, "http://127.0.0.1:9", "http://127.0.0.1:9");
        // Registered by the host in the program; sign-in is an outside service, so a signed-in user stands in.
        services.AddSingleton<IAppIdentity>(new AppIdentity("booth"));
        services.AddSingleton<IAuthReadOnly>(new SignedIn(userId));
        services.AddSettingServices(folder);
        services.AddPhotoBoothEventWizard();
        services.AddVideoProcessorServices(folder).AddVideoRenderServices();
        services.AddSessionManagementLibraryUI();
        services.AddTemplateManagementLibraryServices();
        services.AddSingleton<EmailResultRepository>();
        services.AddSingleton<IEventStatistics, EventStatistics>();
        services.AddPaymentLibraryUI();
        services.AddEmailServiceLibrary();
        services.AddSingleton<IPaymentSession>(sp => sp.GetRequiredService<SessionManagerService>());
        services.AddPrintLibraryUI();
        services.AddSingleton<CaptureDeviceRepository>().AddSingleton<CaptureResultRepository>();
        services.AddSingleton<ICameraPermissionService, CameraPermissionService>();
        services.AddSingleton<ICameraProviderFactory, CameraProviderFactory>();
        services.AddSingleton<ICameraProvider, WebcamProvider>();
        services.AddSingleton<ICaptureService, CaptureService>();
        services.AddSingleton<IVideoMotionTimingSource>(sp => (RoboticsService)sp.GetRequiredService<IRoboticsService>());
        services.AddRoboticsLibrary<RoboticsService>();
        return services.BuildServiceProvider();
    }

    public static string NewFolder() => Path.Combine(Path.GetTempPath(), "galrivio-tests", Guid.NewGuid().ToString("N"));
}
