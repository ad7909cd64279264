/*
 * Registers the booth's event wizard. It adds an orientation step, an event-mode step whose Next
 * needs at least one selected mode, the Glambot plan gate, and one default template descriptor per
 * selectable event type. Each descriptor pairs a predicate over EventTypeSelection with a label,
 * template type, layer type, layer name and pose count. Each descriptor is a separate singleton,
 * so the container holds one entry per event type. The step orders 100 and 110 match the summary
 * row orders used in the event setup registration.
 */
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventWizard;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;

/// <summary>
/// Booth event-wizard catalog: Orientation and event-mode (multi-select) steps,
/// plus the default template registered for each selectable event type.
/// </summary>
public static class PhotoBoothEventWizardExtensions
{
    /// <summary>
    /// The canGoNext predicate receives the EventsViewModel and stops the wizard from advancing
    /// while HasAnySelected returns false.
    /// </summary>
    public static IServiceCollection AddPhotoBoothEventWizard(this IServiceCollection services)
    {
        // Orientation
        services.AddSingleton(EventWizardStep.Create<EventWizardOrientationStep>(
            id: "orientation",
            titleKey: "TemplateFormatStep",
            order: 100));

        // Event mode selection (multi); at least one mode must be selected to continue.
        services.AddSingleton(EventWizardStep.Create<EventWizardBoothModesStep>(
            id: "boothmodes",
            titleKey: "SelectEventTypeStep",
            order: 110,
            canGoNext: (EventsViewModel vm) => BoothModeCatalog.HasAnySelected(vm.EventTypeSelection)));

        // Glambot plan gate
        services.TryAddSingleton<GlambotPlanGate>();

        // Default template per event type: each entry maps a selection flag to
        // one template (type + layer type/name + pose count).
        AddEventTypeTemplate(services, s => s.ClassicPhoto,   "Classic Photo",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo, "Capture", "Capture");
        // Classic Photo and Mirror share the same Photo template with the Capture layer; only the
        // predicate and the label differ.
        AddEventTypeTemplate(services, s => s.Mirror,         "Mirror",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo, "Capture", "Capture");
        // AI modes use a layer type that names the effect, with the display text as the layer
        // name.
        AddEventTypeTemplate(services, s => s.AiEffect,       "AI Effect",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo, "Effect", "AI Effect");
        AddEventTypeTemplate(services, s => s.AiFaceSwap,     "AI Face Swap",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo, "FaceSwap", "Face Swap");
        AddEventTypeTemplate(services, s => s.AiBgRemoval,    "AI BG Removal",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo, "BgRemoval", "AI BG Removal");
        AddEventTypeTemplate(services, s => s.GreenScreen,    "Green Screen",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo, "GreenScreen", "Green Screen");
        // GIF is the only entry with poseCount 4; every other entry keeps the default of 1.
        AddEventTypeTemplate(services, s => s.Gif,            "GIF",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.GifVideo, "Capture", "Capture", poseCount: 4);
        AddEventTypeTemplate(services, s => s.Video,          "Video",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.GifVideo, "Capture", "Capture");
        AddEventTypeTemplate(services, s => s.AiVideo,        "AI Video",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.Photo, "AiVideo", "AI Video");
        // Video to AI Video uses a GifVideo template, while AI Video uses a Photo one.
        AddEventTypeTemplate(services, s => s.VideoToAiVideo, "Video AI Video",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.GifVideo, "VideoToAiVideo", "Video to AI Video");
        // 360 Video uses the same plain GifVideo Capture setup as Video and Glambot.
        AddEventTypeTemplate(services, s => s.Video360,       "360 Video",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.GifVideo, "Capture", "Capture");
        // Glambot uses a GifVideo template with the plain Capture layer.
        AddEventTypeTemplate(services, s => s.Glambot,        "Glambot",
            GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType.GifVideo, "Capture", "Capture");

        return services;
    }

    /// <summary>
    /// Each call adds one more singleton of the same service type. Because the mode step is
    /// multi-select, several of these predicates can be true for one selection.
    /// </summary>
    private static void AddEventTypeTemplate(
        IServiceCollection services,
        Func<GalriVio.Client.SettingsLibrary.Models.EventTypeSelection, bool> isSelected,
        string label,
        GalriVio.TemplateManagementLibrary.Core.Enums.TemplateType type,
        string layerType,
        string layerName,
        int poseCount = 1)
        => services.AddSingleton(new GalriVio.Client.TemplateManagementLibrary.Models.EventTypeDefaultTemplateInfo
        {
            IsSelected = isSelected,
            Label = label,
            TemplateType = type,
            LayerType = layerType,
            LayerName = layerName,
            PoseCount = poseCount
        });

}
