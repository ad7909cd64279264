/*
 * Registers the booth capture flow in dependency injection. It adds the booth ICaptureFlowPolicy
 * only if none is registered, then the shared flow engine and the screen backgrounds. It then
 * registers a series of steps, each pairing an id and an Order with a page component and an
 * optional need predicate. Negative orders put the sharing-station and Glambot screens ahead of
 * the normal welcome screen at 0. The predicates read SessionManagerService and settings from the
 * provider each time they are evaluated, so a single registration follows the current session
 * state.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// Booth capture-flow için DI kaydı: booth ICaptureFlowPolicy, generic engine + shell
/// arka plan kaydı ve booth step'leri (Order ile sıralı).
/// </summary>
public static class PhotoBoothCaptureFlowExtensions
{
    /// <summary>
    /// The policy is added with TryAddSingleton, so an ICaptureFlowPolicy registered earlier stays
    /// in effect, and the step registrations below still run.
    /// </summary>
    public static IServiceCollection AddPhotoBoothCaptureFlow(this IServiceCollection services)
    {
        // ── Booth capture-flow politikası ──
        services.TryAddSingleton<ICaptureFlowPolicy, PhotoBoothCaptureFlowPolicy>();

        // ── Generic engine + shell arka plan kaydı ──
        services.AddPhotoCaptureFlow();

        // ── Galeri ve lead form ekran arka planları ──
        services.AddGalleryScreenBackground();
        services.AddPhotoLeadFormScreenBackground();

        // Paylaşım istasyonu: henüz sonuç yokken galeri
        Step(services, "gallery.station", -20, typeof(EventGalleryPage),
            sp => () => sp.GetRequiredService<PhotoBoothSettings>().SharingStationMode
                        && sp.GetRequiredService<SessionManagerService>().CurrentResult == null);

        // Paylaşım istasyonu: paylaşım ekranı
        Step(services, "sharing.station", -10, typeof(SharingPage),
            sp => () => sp.GetRequiredService<PhotoBoothSettings>().SharingStationMode);

        // ── Ana karşılama: Glambot modunda Glambot ekranı, değilse normal karşılama ──
        Step(services, "welcomescreen.glambot", -1, typeof(GlambotScreen),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsHomeScreen
                        && IsGlambotMode(sp));

        // The Glambot (-1) and welcome (0) predicates are complements under IsHomeScreen. For
        // example, with IsHomeScreen true and Glambot mode off, only this step is needed.
        Step(services, "welcomescreen", 0, typeof(WelcomeScreen),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsHomeScreen
                        && !IsGlambotMode(sp));

        // Tamamlanmış oturum → paylaşım ekranı
        Step(services, "sharing.completed", +5, typeof(SharingPage),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsSessionCompleted);

        // The disclaimer is skipped when the start-screen lead form is needed. In that case the
        // PhotoLeadFormPage step at order 20 applies instead.
        Step(services, "disclaimer", 10, typeof(DisclaimerPage),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsDisclaimerNeeded
                        && !sp.GetRequiredService<SessionManagerService>().IsStartScreenLeadFormNeeded);

        // PhotoLeadFormPage backs three ids (this one, photoleadform.share and survey), and their
        // ids and orders keep them apart.
        Step(services, "photoleadform", 20, typeof(PhotoLeadFormPage),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsStartScreenLeadFormNeeded);

        // İnteraktif prompt seçimi — çekimden önce.
        Step(services, "interactivepromptform", 70, typeof(InteractivePromptFormPage),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsInteractivePromptSelectionNeeded);

        // This is the capture step. Interactive prompt selection at order 70 comes before it.
        Step(services, "shooting", 90, typeof(ShootingPage),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsCaptureNeeded);

        // Paylaşım öncesi lead form
        Step(services, "photoleadform.share", 95, typeof(PhotoLeadFormPage),
            sp => () => sp.GetRequiredService<SessionManagerService>().IsShareScreenLeadFormNeeded);

        // Sharing, gallery, survey and drawing pass no predicate, so their IsNeeded stays null.
        Step(services, "sharing", 100, typeof(SharingPage));

        Step(services, "gallery", 101, typeof(EventGalleryPage));

        // Survey step, hosted by the lead form page.
        Step(services, "survey", 103, typeof(PhotoLeadFormPage));

        // Drawing canvas: modal, refreshed on re-entry.
        Step(services, "drawing", 104, typeof(DrawingPage), refreshOnReentry: true, isModal: true);

        return services;
    }

    private static SessionManagerService Session(IServiceProvider sp) => sp.GetRequiredService<SessionManagerService>();

    /// <summary>
    /// Glambot mode is decided by the policy's static check over ISettingsService, which runs again
    /// on each predicate call.
    /// </summary>
    private static bool IsGlambotMode(IServiceProvider sp) =>
        PhotoBoothCaptureFlowPolicy.IsGlambotMode(sp.GetRequiredService<ISettingsService>());

    private static PhotoBoothSettings BoothSettings(IServiceProvider sp) =>
        sp.GetRequiredService<PhotoBoothSettings>();

    /// <summary>
    /// isNeeded is a factory: it receives the provider when the step info is built and returns the
    /// Func&lt;bool&gt; that is evaluated later. Each call adds its own registration through
    /// AddCaptureFlowStep.
    /// </summary>
    private static void Step(IServiceCollection services, string id, int order, Type componentType,
                             Func<IServiceProvider, Func<bool>>? isNeeded = null,
                             bool refreshOnReentry = false, bool isModal = false)
        => services.AddCaptureFlowStep(sp => new CaptureFlowStepInfo
        {
            Id = id,
            Order = order,
            ComponentType = componentType,
            IsNeeded = isNeeded?.Invoke(sp),
            RefreshOnReentry = refreshOnReentry,
            IsModal = isModal
        });
}
