/*
 * Builds the root Blazor component in code: a Router searches this assembly and the extra
 * assemblies supplied by the injected routing configuration for routable pages. A matched route is
 * rendered through RouteView, and any unmatched address falls back to the Dashboard page. Both
 * paths use SettingsLayout, so every screen shares one layout. RoutingConfig has to be injected
 * before the first render, because the Router reads it while building.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main;
using GalriVio.Client.UserDataLibrary.Models;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor;

#pragma warning disable
public class App : ComponentBase
{
    /// <summary>
    /// Each integer passed with a frame is a fixed sequence number the renderer uses to diff render
    /// trees, so frames added later need new, unused numbers rather than renumbered ones.
    /// </summary>
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(0);
        // This assembly is searched for routes, so pages declared here with route templates are
        // matched without extra setup.
        __builder.AddComponentParameter(1, "AppAssembly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Reflection.Assembly>(typeof(global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.App).Assembly));
        // Pages from other libraries become routable only if their assemblies appear in this
        // configured collection.
        __builder.AddComponentParameter(2, "AdditionalAssemblies", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Reflection.Assembly>>(RoutingConfig.AdditionalAssemblies));
        __builder.AddAttribute(3, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((global::Microsoft.AspNetCore.Components.RouteData routeData) => (__builder2) =>
        {
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.RouteView>(4);
            __builder2.AddComponentParameter(5, "RouteData", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
            // Pages that declare no layout of their own are wrapped in SettingsLayout.
            __builder2.AddComponentParameter(6, "DefaultLayout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout.SettingsLayout)));
            __builder2.CloseComponent();
        }));
        // An unknown address shows the Dashboard inside the same layout, not an error page.
        __builder.AddAttribute(7, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.LayoutView>(8);
            __builder2.AddComponentParameter(9, "Layout", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Type>(typeof(global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout.SettingsLayout)));
            __builder2.AddAttribute(10, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main.Dashboard>(11);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
    #pragma warning restore

    /// <summary>
    /// Blazor's dependency injection fills this before rendering, and rendering fails if the type
    /// is not registered as a service.
    /// </summary>
    [Inject]
    private global::GalriVio.Client.SettingsLibrary.Models.BlazorRoutingConfiguration RoutingConfig { get; set; } = default!;
}
