#pragma warning disable 1591

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement
{
    #nullable restore
    public partial class EventSettingsKiosk : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<style>\r\n    .pin-code-card .helper-text { margin-top: 7px; }\r\n</style>\r\n\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "settings-section");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "settings-label");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "settings-label-title");
            __builder.AddContent(7, 
                 L10n["DashboardPIN"]
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n        ");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "settings-label-desc");
            __builder.AddContent(11, 
                 L10n["DashboardPINDesc"]
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n    ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "settings-cards pin-code-card");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.EntrySettingComponent>(15);
            __builder.AddComponentParameter(16, "Key", 
         "PinCode"
            );
            __builder.AddComponentParameter(17, "ShowLabel", 
                                             false
            );
            __builder.AddComponentParameter(18, "Placeholder", 
                                                              L10n["PinCodePlaceholder"]
            );
            __builder.AddComponentParameter(19, "InputMode", "numeric");
            __builder.AddComponentParameter(20, "MaxLength", 
                                                                                                     4
            );
            __builder.AddComponentParameter(21, "InputWidth", "narrow");
            __builder.AddComponentParameter(22, "HasError", 
                                                                                                                  ViewModel.PinHasError
            );
            __builder.AddComponentParameter(23, "HelperText", 
                                                                                                                                                 GetPinHelperText()
            );
            __builder.AddComponentParameter(24, "HelperCssClass", 
                                                                                                                                                                                      ViewModel.PinHelperCssClass
            );
            __builder.AddComponentParameter(25, "OnValidate", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, 
                                                                                                                                                                                                                    OnPinValidate
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
     if (SupportsRunOnStartup)
    {
            __builder.OpenElement(26, "div");
            __builder.AddAttribute(27, "class", "settings-section");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "settings-label");
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "settings-label-title");
            __builder.AddContent(32, 
                     L10n["RunOnStartup"]
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n            ");
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "settings-label-desc");
            __builder.AddContent(36, 
                     RunOnStartupDesc()
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n        ");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "settings-cards");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.SwitchSettingComponent>(40);
            __builder.AddComponentParameter(41, "Key", 
                  "RunOnStartup"
            );
            __builder.AddComponentParameter(42, "DefaultValue", 
                                          false
            );
            __builder.AddComponentParameter(43, "TextOnKey", "On");
            __builder.AddComponentParameter(44, "TextOffKey", "Off");
            __builder.AddComponentParameter(45, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, 
                                                                      OnRunOnStartupToggled
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
    }
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "settings-section");
            __builder.OpenElement(48, "div");
            __builder.AddAttribute(49, "class", "settings-label");
            __builder.OpenElement(50, "div");
            __builder.AddAttribute(51, "class", "settings-label-title");
            __builder.AddContent(52, 
                 L10n["SyncChangesWhileRunning"]
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(53, "\r\n        ");
            __builder.OpenElement(54, "div");
            __builder.AddAttribute(55, "class", "settings-label-desc");
            __builder.AddContent(56, 
                 L10n.Text(SyncChangesDescTextKey, TextResource)
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(57, "\r\n    ");
            __builder.OpenElement(58, "div");
            __builder.AddAttribute(59, "class", "settings-cards");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.SwitchSettingComponent>(60);
            __builder.AddComponentParameter(61, "Key", 
         "SyncChangesWhileRunning"
            );
            __builder.AddComponentParameter(62, "DefaultValue", 
                                                              false
            );
            __builder.AddComponentParameter(63, "TextOnKey", "On");
            __builder.AddComponentParameter(64, "TextOffKey", "Off");
            __builder.AddComponentParameter(65, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, 
                                                                                                           OnSyncWhileRunningToggled
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\r\n\r\n\r\n\r\n");
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "settings-section");
            __builder.OpenElement(69, "div");
            __builder.AddAttribute(70, "class", "settings-label");
            __builder.OpenElement(71, "div");
            __builder.AddAttribute(72, "class", "settings-label-title");
            __builder.AddContent(73, 
                 L10n["SessionTimeoutTitle"]
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(74, "\r\n        ");
            __builder.OpenElement(75, "div");
            __builder.AddAttribute(76, "class", "settings-label-desc");
            __builder.AddContent(77, 
                 L10n["SessionTimeoutDesc"]
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(78, "\r\n    ");
            __builder.OpenElement(79, "div");
            __builder.AddAttribute(80, "class", "settings-cards");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.SwitchSettingComponent>(81);
            __builder.AddComponentParameter(82, "Key", 
                  "SessionTimeoutEnabled"
            );
            __builder.AddComponentParameter(83, "DefaultValue", 
                                                             ViewModel.SessionTimeoutEnabled
            );
            __builder.AddComponentParameter(84, "TextOnKey", "On");
            __builder.AddComponentParameter(85, "TextOffKey", "Off");
            __builder.AddComponentParameter(86, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, 
                                                                                                                              OnSessionTimeoutToggled
            ));
            __builder.CloseComponent();
     if (ViewModel.SessionTimeoutEnabled)
    {
            __builder.OpenElement(87, "div");
            __builder.OpenElement(88, "input");
            __builder.AddAttribute(89, "type", "number");
            __builder.AddAttribute(90, "class", "form-input input-narrow");
            __builder.AddAttribute(91, "min", "0");
            __builder.AddAttribute(92, "value", ViewModel.SessionTimeoutSeconds);
            __builder.AddAttribute(93, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
                                                                                                 OnTimeoutSecondsChanged
            ));
            __builder.CloseElement();
            __builder.AddMarkupContent(94, "\r\n                ");
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "helper-text");
            __builder.AddAttribute(97, "style", "margin-top: 12px;");
            __builder.AddContent(98, 
                                                                                                       L10n["TimeInSeconds"]
            );
            __builder.CloseElement();
            __builder.CloseElement();
    }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(99, "\r\n\r\n\r\n");
            __builder.OpenComponent<GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components.TouchToStartSetting>(100);
            __builder.CloseComponent();
     if (ShowEventCreditLimit)
    {
            __builder.OpenElement(101, "div");
            __builder.AddAttribute(102, "class", "settings-section");
            __builder.OpenElement(103, "div");
            __builder.AddAttribute(104, "class", "settings-label");
            __builder.OpenElement(105, "div");
            __builder.AddAttribute(106, "class", "settings-label-title");
            __builder.AddContent(107, 
                 L10n["EventCreditLimit"]
            );
            __builder.CloseElement();
            __builder.AddMarkupContent(108, "\r\n        ");
            __builder.OpenElement(109, "div");
            __builder.AddAttribute(110, "class", "settings-label-desc");
            __builder.AddContent(111, 
                 L10n["EventCreditLimitDesc"]
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(112, "\r\n    ");
            __builder.OpenElement(113, "div");
            __builder.AddAttribute(114, "class", "settings-cards");
            __builder.OpenElement(115, "input");
            __builder.AddAttribute(116, "type", "number");
            __builder.AddAttribute(117, "class", "form-input input-narrow");
            __builder.AddAttribute(118, "min", "0");
            __builder.AddAttribute(119, "step", "1");
            __builder.AddAttribute(120, "placeholder", "0");
            __builder.AddAttribute(121, "value", 
                     ViewModel.MaxCreditsLimit
            );
            __builder.AddAttribute(122, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
                                                                                                                       OnCreditChanged
            ));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
    }
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
