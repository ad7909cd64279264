/*
 * Registers the built-in session-settings tabs as SessionSettingsTabInfo singletons, each carrying
 * an id, a label key, an Order value and the component to show. Optional arguments become a
 * Parameters dictionary handed to the tab component, and a tab left at its defaults gets null
 * Parameters. The video tab is not defined here: it is found by reflection in a separate assembly
 * and registered only when that assembly loads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Run.Session;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

public static class SessionTabsServiceExtensions
{
    /// <summary>
    /// Chains the four built-in registrations; the disclaimer tab gets a warning key and a
    /// placeholder key, so its Parameters holds two entries.
    /// </summary>
    public static IServiceCollection AddBuiltInSessionTabs(this IServiceCollection services)
    {
        return services
            .AddSessionMainTab()
            .AddSessionVideo360Tab()
            .AddSessionSurveyTab()
            .AddSessionDisclaimerTab("DisclaimerWarning", "DisclaimerTextPlaceholder");
    }

    /// <param name="showCaptureModes">false ise sekmeye ShowCaptureModes=false parametresi geçilir.</param>
    public static IServiceCollection AddSessionMainTab(this IServiceCollection services, bool showCaptureModes = true)
    {
        var tab = new SessionSettingsTabInfo
        {
            Id = "main",
            LabelKey = "MainTab",
            Order = 10,
            ComponentType = typeof(SessionSettingsMainTab),
            Parameters = showCaptureModes ? null : new System.Collections.Generic.Dictionary<string, object> { ["ShowCaptureModes"] = false }
        };

        return services.AddSingleton(tab);
    }

    /// <summary>
    /// Video sekmesinin giris noktasi runtime'da bulunur: Video sadece hedef
    /// uygulamaya <c>GalriVio.Client.VideoRenderLibrary.UI.MAUI</c>
    /// eklenmisse, onun <c>AddSessionVideoTab</c> metoduyla kaydedilir.
    /// </summary>
    [Obsolete("Video sekmesi VideoRenderLibrary.UI.MAUI'ye tasindi: services.AddSessionVideoTab() kullanin (GalriVio.Client.VideoRenderLibrary.UI.MAUI.Extensions).")]
    public static IServiceCollection AddSessionVideo360Tab(this IServiceCollection services)
    {
        Type? extensionType = null;
        // Only FileNotFoundException from Assembly.Load is caught, meaning the assembly is absent;
        // other load failures still propagate to the caller.
        try
        {
            extensionType = Assembly
                .Load("GalriVio.Client.VideoRenderLibrary.UI.MAUI")
                .GetType("GalriVio.Client.VideoRenderLibrary.UI.MAUI.Extensions.SessionVideoTabServiceExtensions");
        }
        catch (FileNotFoundException)
        {
            // VRL.UI.MAUI bu uygulamaya eklenmemis -> Video sekmesi kaydedilmez
        }

        // The exact (IServiceCollection) signature is required; a missing type, a missing method
        // or a different signature all leave addMethod null and skip the tab.
        var addMethod = extensionType?.GetMethod("AddSessionVideoTab", new[] { typeof(IServiceCollection) });
        if (addMethod == null)
        {
            Trace.WriteLine("[SESSIONTABS] AddSessionVideo360Tab: GalriVio.Client.VideoRenderLibrary.UI.MAUI uygulamada yok, Video sekmesi kaydedilmedi.");
            return services;
        }

        // The method is static, so the target is null; its returned collection is passed back so
        // chaining continues.
        return (IServiceCollection)addMethod.Invoke(null, new object[] { services })!;
    }

    public static IServiceCollection AddSessionSurveyTab(
        this IServiceCollection services,
        string? afterCaptureLabelKey = null,
        string? afterCaptureLabelResource = null)
    {
        var tab = new SessionSettingsTabInfo
        {
            Id = "survey",
            LabelKey = "SurveyTab",
            Order = 30,
            ComponentType = typeof(SessionSettingsSurveyTab),
            Parameters = afterCaptureLabelKey is null && afterCaptureLabelResource is null
                ? null
                : new System.Collections.Generic.Dictionary<string, object?>
                  {
                      ["AfterCaptureLabelKey"] = afterCaptureLabelKey,
                      ["AfterCaptureLabelResource"] = afterCaptureLabelResource
                  }
        };

        return services.AddSingleton(tab);
    }

    public static IServiceCollection AddSessionDisclaimerTab(
        this IServiceCollection services,
        string? warningTextKey = null,
        string? textPlaceholderKey = null,
        string? textResource = null)
    {
        // Unlike the survey tab, only non-null arguments get a key, so the component sees only
        // what the caller supplied.
        var parameters = new Dictionary<string, object?>();
        if (warningTextKey is not null)   parameters["WarningTextKey"]   = warningTextKey;
        if (textPlaceholderKey is not null) parameters["TextPlaceholderKey"] = textPlaceholderKey;
        if (textResource is not null)       parameters["TextResource"]       = textResource;

        var tab = new SessionSettingsTabInfo
        {
            Id = "disclaimer",
            LabelKey = "DisclaimerTab",
            Order = 40,
            ComponentType = typeof(SessionSettingsDisclaimerTab),
            Parameters = parameters.Count > 0 ? parameters : null
        };

        return services.AddSingleton(tab);
    }
}
