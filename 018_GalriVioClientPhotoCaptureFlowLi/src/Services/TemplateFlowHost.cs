/*
 * Gives template management two capture-flow actions, going home and playing the selection voice
 * prompt, resolving the needed services from the service provider at each call.
 */
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

internal sealed class TemplateFlowHost : ITemplateFlowHost
{
    private readonly IServiceProvider _services;

    public TemplateFlowHost(IServiceProvider services)
    {
        _services = services;
    }

    public void NavigateToHome()
    {
        // GetService returns null for an unregistered navigator, and the call is then skipped.
        _services.GetService<ICaptureFlowNavigator>()?.NavigateToHome();
    }

    public void PlaySelectionVoice()
    {
        // The `as` casts pass null to the helper when a service is not registered.
        GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio.VoiceGuidanceHelper.PlayVoiceIfEnabled(
            _services.GetService(typeof(GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService)) as GalriVio.Client.SettingsLibrary.Interfaces.ISettingsService,
            _services.GetService(typeof(AudioProcessorLocalService)) as AudioProcessorLocalService,
            "VoiceSelectEffect");
    }
}
