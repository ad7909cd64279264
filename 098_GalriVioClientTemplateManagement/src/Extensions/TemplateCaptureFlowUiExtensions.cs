using System.Diagnostics;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Extensions;

/// <summary>
/// Şablon seçimi adımını yakalama akışına ekler: fontlar, arka plan ayarı, sayfa ViewModel'i,
/// akış adımı ve misafir metin grubu. <see cref="ITemplateSelectionSession"/> kaydı burada yapılmaz;
/// başka bir yerde kaydedilmiş olmalıdır.
/// </summary>
public static class TemplateCaptureFlowUiExtensions
{
    // Eksik session uyarısının yalnız bir kez yazılması için bayrak.
    private static int _selectionMissingWarned;

    private static void WarnSelectionSessionMissing()
    {
        // Exchange returns the old value, so only the first caller on any thread sees 0 and writes
        // the warning.
        if (Interlocked.Exchange(ref _selectionMissingWarned, 1) == 1) return;
        Trace.WriteLine("[TEMPLATESTEP] ITemplateSelectionSession kayitli degil - sablon sec adimi HIC acilmaz. Session motorunu kaydeden yere ekleyin: services.AddSingleton<ITemplateSelectionSession>(sp => sp.GetRequiredService<SessionManagerService>())");
    }
    public static IServiceCollection AddTemplateCaptureFlowUi(this IServiceCollection services)
    {
        // Safe to call from several places; the initializer is added only once.
        services.AddTemplateFonts();                  // gömülü şablon fontları.

        // ── Şablon seçimi ekranı arka plan ayarı.
        services.AddSingleton(new ScreenBackgroundInfo
        {
            SettingKey = "TemplateScreenBackground",
            TitleKey = "TemplateSelection",
            DescriptionKey = "TemplateSelectionBgDesc",
            Order = 60,
        });
        // Transient, so each resolve gets its own view model.
        services.AddTransient<TemplatePageBlazorViewModel>();

        // The lambda captures the provider, and the session is looked up each time IsNeeded runs.
        // It therefore works no matter when the session is registered.
        services.AddSingleton<TemplateFlowStep>(sp => new TemplateFlowStep
        {
            Id = "template",
            Order = 60,
            ComponentType = typeof(TemplatePage),
            IsNeeded = () =>
            {
                // GetService returns null when nothing is registered, and the step is then skipped
                // with a single warning instead of throwing.
                var session = sp.GetService<ITemplateSelectionSession>();
                if (session is null)
                {
                    WarnSelectionSessionMissing(); // session motoru kayıtlı değil — akış açılamaz.
                    return false;
                }
                return session.IsSelectionNeeded;
            },
        });

        services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "template",
            LabelKey = "TemplatePage",
            DescriptionKey = "TemplatePageDesc",
            Order = 75,
            Texts = [GuestContentText.Of("TemplatePageTitle", "TemplateTitle", "SelectTemplate", true, true, true)],
        });

        return services;
    }
}
