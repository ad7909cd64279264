using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Extensions;

/// <summary>
/// TemplateEditor UI servislerini + EventSettings output tab'ını kaydeder.
/// </summary>
public static class TemplateSettingsUiExtensions
{
    /// <summary>
    /// TemplateEditor UI modülünü kaydeder: EventSettingsOutput VM,
    /// template fonts, preview loader ve EventSettings output tab'ı.
    /// </summary>
    public static IServiceCollection AddTemplateSettingsUi(this IServiceCollection services)
    {
        // Transient, so every opened output tab gets its own view model instead of sharing state.
        services.AddTransient<EventSettingsOutputViewModel>();
        services.AddTemplateFonts();
        // Singleton, so one preview loader instance is shared by every consumer for the app's
        // lifetime.
        services.AddSingleton<PreviewImageLoaderViewModel>();
        // Singletons too: the templates page, its tabs, the editor page, the canvas and the wizard
        // steps each inject these and must see one state (a tab's delete dialog, the template a
        // tab loads before navigating to the editor).
        services.AddSingleton<TemplatesViewModel>();
        services.AddSingleton<TemplatesPhotoViewModel>();
        services.AddSingleton<TemplatesVideoGifViewModel>();
        services.AddSingleton<TemplatesVideoPrintViewModel>();
        services.AddSingleton<TemplateEditorViewModel>();
        services.AddSingleton<TemplateModeSuggestionService>();

        // Template-specific settings tab — registered in EventSettings container.
        services.AddSingleton(new EventSettingsTabInfo
        {
            Id = "output",
            LabelKey = "OutputTab",
            Order = 5,
            ComponentType = typeof(EventSettingsOutput)
        });

        // Returns the same collection so further registrations can be chained.
        return services;
    }

    /// <summary>
    /// Lets the router find the /templates and /templateeditor pages of this assembly.
    /// </summary>
    public static void AddTemplateSettingsRoutes(this BlazorRoutingConfiguration routingConfig)
    {
        routingConfig.AdditionalAssemblies.Add(typeof(TemplateSettingsUiExtensions).Assembly);
    }
}
