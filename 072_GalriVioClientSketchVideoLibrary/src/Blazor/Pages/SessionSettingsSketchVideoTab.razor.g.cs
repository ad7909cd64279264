#pragma warning disable 1591
namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Blazor.Pages
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using GalriVio.Client.SketchVideoLibrary.UI.MAUI.Blazor.Pages;
    using global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
    using global::GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
    using global::GalriVio.Client.SettingsLibrary.Interfaces;
    using __Blazor = global::Microsoft.AspNetCore.Components.Web;
    public class SessionSettingsSketchVideoTab : global::Microsoft.AspNetCore.Components.ComponentBase, global::System.IDisposable
    {
        bool _shareVideo;

        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "settings-section");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "settings-label");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "settings-label-title");
            __builder.AddContent(6, 
L10n.Text("ShareSketchVideoTitle", "SketchVideo")
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n        ");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "settings-label-desc");
            __builder.AddContent(10, 
L10n.Text("ShareSketchVideoSub", "SketchVideo")
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n    ");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "settings-cards");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.SwitchSettingComponent>(14);
            __builder.AddComponentParameter(15, "Key", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
"sketchvideo.share"
            ));
            __builder.AddComponentParameter(16, "DefaultValue", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
false
            ));
            __builder.AddComponentParameter(17, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(
                                                        this, 
OnShareChanged
            )));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
if (_shareVideo)
{
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "settings-section");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "settings-label");
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "settings-label-title");
            __builder.AddContent(24, 
L10n.Text("PlaySketchVideoTitle", "SketchVideo")
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n            ");
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "settings-label-desc");
            __builder.AddContent(28, 
L10n.Text("PlaySketchVideoSub", "SketchVideo")
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(29, "\r\n        ");
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "settings-cards");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.SwitchSettingComponent>(32);
            __builder.AddComponentParameter(33, "Key", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
"sketchvideo.playFullscreen"
            ));
            __builder.AddComponentParameter(34, "DefaultValue", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
true
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
}
        }
        #pragma warning restore 1998

        protected override void OnInitialized()
        {
            _shareVideo = Settings.GetValue<bool?>("sketchvideo.share") ?? false;
            L10n.CultureChanged += OnCultureChanged;
        }

        void OnShareChanged(bool value) => _shareVideo = value;

        void OnCultureChanged() => InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            L10n.CultureChanged -= OnCultureChanged;
        }

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ISettingsService Settings { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private SettingsL10n L10n { get; set; } = default!;
    }
}
#pragma warning restore 1591
