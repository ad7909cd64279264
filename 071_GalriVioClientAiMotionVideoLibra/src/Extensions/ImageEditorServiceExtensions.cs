using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Extensions;

public static class ImageEditorServiceExtensions
{
    /// <summary>
    /// Registers the app's image editor: <typeparamref name="TImageProcessor"/> (kept if already
    /// registered) and the two app-owned runners the motion video test uses on its test image,
    /// the generative pre-transform and the source AI effect.
    /// </summary>
    public static IServiceCollection AddImageEditorService<TImageProcessor>(this IServiceCollection services,
        Func<string, ImageLocalEntity, InteractivePromptParameters, Task<(ImageLocalEntity? PostImage, string PostPrompt, string Parameters)>> generativePreTransformRunner,
        Func<string, ImageLocalEntity, InteractivePromptParameters, Task<(ImageLocalEntity? PostImage, string PostPrompt, string Parameters)>> aiEffectSourceRunner)
        where TImageProcessor : class
    {
        services.TryAddSingleton<TImageProcessor>();
        AiVideoViewModel.GenerativePreTransformRunner = generativePreTransformRunner;
        AiVideoViewModel.AiEffectSourceRunner = aiEffectSourceRunner;
        return services;
    }
}
