/*
 * Wires the sketch video feature into dependency injection and starts it. AddSketchVideoUi
 * registers the base sketch video services, the stage and the coordinator, plus an "sketchvideo"
 * session settings tab. StartSketchVideo must run on the built provider after that registration.
 * It resolves the coordinator and calls Start, and writes any failure only to Trace, so a broken
 * setup never stops the host from starting.
 */
using System;
using System.Diagnostics;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SketchVideoLibrary.Extensions;
using GalriVio.Client.SketchVideoLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.SketchVideoLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Extensions
{
    public static class SketchVideoUiExtensions
    {
        public static IServiceCollection AddSketchVideoUi(this IServiceCollection services)
        {
            services.AddSketchVideoServices();
            // TryAddSingleton keeps any registration made earlier, so the stage and the
            // coordinator each stay a single shared instance per provider.
            services.TryAddSingleton<SketchRevealStage>();
            services.TryAddSingleton<SketchVideoSessionCoordinator>();

            // Oturum ayarlarina "Eskiz Video" sekmesi.
            services.AddSingleton(new SessionSettingsTabInfo
            {
                Id = "sketchvideo",
                LabelKey = "SketchVideoTab",
                Resource = "SketchVideo",
                Order = 45,
                ComponentType = typeof(SessionSettingsSketchVideoTab),
            });

            return services;
        }

        /// <summary>
        /// Koordinatoru cozer ve baslatir. Cozulemezse ya da baslatma hata verirse yalniz Trace'e yazar.
        /// </summary>
        public static IServiceProvider StartSketchVideo(this IServiceProvider services)
        {
            try
            {
                var coordinator = services.GetService<SketchVideoSessionCoordinator>();
                // A null coordinator means AddSketchVideoUi never ran on this provider; the
                // feature then stays off with only this trace line.
                Trace.WriteLine($"[SketchVideo] StartSketchVideo: koordinator={(coordinator is null ? "YOK — AddSketchVideoUi cagrilmamis" : "var")}");
                coordinator?.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[SketchVideo] StartSketchVideo HATA — eskiz videosu BAGLANMADI: {ex}");
            }

            return services;
        }
    }
}
