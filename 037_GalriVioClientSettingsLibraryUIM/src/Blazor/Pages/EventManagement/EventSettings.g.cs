#pragma warning disable 1591
using System.Linq;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement
{
    #nullable restore
    [Microsoft.AspNetCore.Components.RouteAttribute("/eventsettings")]
    public partial class EventSettings : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages.SettingsStyles>(0);
            __builder.CloseComponent();
            __builder.AddMarkupContent(1, "\r\n\r\n");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "style", "display: flex; flex-direction: column; flex: 1;");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "settings-card");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "settings-card-body");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "settings-tabs");
            __builder.OpenElement(10, "button");
            __builder.AddAttribute(11, "class", "settings-tab " + (
                             ViewModel.ActiveTab == "main" ? "active" : ""
            ));
            __builder.AddAttribute(12, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                                                     () => ViewModel.SetTab("main")
            ));
            __builder.AddContent(13, 
           L10n["MainTab"]
            );
            __builder.CloseElement();
             foreach (var tab in _extraTabs)
            {
                string tabId = tab.Id;
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "class", "settings-tab " + (
                                 ViewModel.ActiveTab == tabId ? "active" : ""
            ));
            __builder.AddAttribute(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                                                     () => ViewModel.SetTab(tabId)
            ));
            __builder.AddContent(17, 
           L10n.Tab(tab.LabelKey, tab.Resource)
            );
            __builder.CloseElement();
            }
            __builder.OpenElement(18, "button");
            __builder.AddAttribute(19, "class", "settings-tab " + (
                             ViewModel.ActiveTab == "kiosk" ? "active" : ""
            ));
            __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                                                                                                     () => ViewModel.SetTab("kiosk")
            ));
            __builder.AddContent(21, 
           L10n["KioskTab"]
            );
            __builder.CloseElement();
            __builder.CloseElement();
         if (ViewModel.ActiveTab == "main")
        {
            __builder.OpenComponent<EventSettingsMain>(22);
            __builder.CloseComponent();
        }
        else if (ViewModel.ActiveTab == "kiosk")
        {
            __builder.OpenComponent<EventSettingsKiosk>(23);
            __builder.AddComponentParameter(24, "ShowEventCreditLimit", 
                                           KioskOptions.ShowEventCreditLimit
            );
            __builder.AddComponentParameter(25, "RunOnStartupDescTextKey", 
                                          KioskOptions.RunOnStartupDescTextKey
            );
            __builder.AddComponentParameter(26, "SyncChangesDescTextKey", 
                                         KioskOptions.SyncChangesDescTextKey
            );
            __builder.AddComponentParameter(27, "TouchToStartDescTextKey", 
                                          KioskOptions.TouchToStartDescTextKey
            );
            __builder.AddComponentParameter(28, "TextResource", 
                            KioskOptions.TextResource
            );
            __builder.CloseComponent();
        }
        else
        {
            var extraTab = _extraTabs.FirstOrDefault(t => t.Id == ViewModel.ActiveTab);
            if (extraTab?.ComponentType != null)
            {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.DynamicComponent>(29);
            __builder.AddComponentParameter(30, "Type", 
                               extraTab.ComponentType
            );
            __builder.AddComponentParameter(31, "Parameters", 
                                                            extraTab.DynamicParameters
            );
            __builder.CloseComponent();
            }
        }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
