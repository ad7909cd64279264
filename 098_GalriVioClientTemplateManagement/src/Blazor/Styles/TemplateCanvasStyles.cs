/*
 * Emits one fixed style block for template-canvas layer objects: each layer is an absolutely
 * positioned, clipped box, and its inner shape, SVG, text, photo-slot, QR and logo elements fill
 * that box at 100% width and height.
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Has no parameters, fields or lifecycle code, so every instance renders identical markup.
/// </summary>
public class TemplateCanvasStyles : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The single markup frame uses sequence 0. The var() fallbacks such as #d4d4d4 apply only
        // when the --neutral-* properties are undefined, and the text layer's pre-wrap keeps line
        // breaks in the text visible.
        __builder.AddMarkupContent(0, "<style>\r\n    /* ── Canvas Layer Objects ────────────────────────── */\r\n    .te-layer-obj {\r\n        position: absolute;\r\n        cursor: pointer;\r\n        box-sizing: border-box;\r\n        overflow: hidden;\r\n    }\r\n\r\n    /* Shape layer */\r\n    .te-obj-shape {\r\n        width: 100%;\r\n        height: 100%;\r\n    }\r\n\r\n    /* SVG Shape Object */\r\n    .te-obj-svg {\r\n        width: 100%;\r\n        height: 100%;\r\n    }\r\n\r\n    /* Text layer */\r\n    .te-obj-text {\r\n        width: 100%;\r\n        height: 100%;\r\n        display: flex;\r\n        align-items: center;\r\n        white-space: pre-wrap;\r\n        word-break: break-word;\r\n        overflow: hidden;\r\n        font-family: -apple-system, BlinkMacSystemFont, \"Segoe UI\", Roboto, sans-serif;\r\n        line-height: 1.2;\r\n    }\r\n\r\n    /* Photo/capture slot — colored gradient */\r\n    .te-obj-photo-slot {\r\n        width: 100%;\r\n        height: 100%;\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: center;\r\n        justify-content: center;\r\n        gap: 4px;\r\n    }\r\n\r\n    .te-obj-photo-label {\r\n        font-size: 11px;\r\n        font-weight: 700;\r\n        color: rgba(255,255,255,0.8);\r\n        text-transform: uppercase;\r\n        letter-spacing: 0.04em;\r\n        text-shadow: 0 1px 2px rgba(0,0,0,0.15);\r\n    }\r\n\r\n    .te-obj-pose-label {\r\n        font-size: 9px;\r\n        font-weight: 600;\r\n        color: rgba(255,255,255,0.6);\r\n        text-transform: uppercase;\r\n        letter-spacing: 0.03em;\r\n    }\r\n\r\n    /* QR Code placeholder */\r\n    .te-obj-qr {\r\n        width: 100%;\r\n        height: 100%;\r\n        background: #fff;\r\n        border: 1px solid var(--neutral-300, #d4d4d4);\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        color: var(--neutral-400, #a3a3a3);\r\n    }\r\n\r\n    /* Logo placeholder */\r\n    .te-obj-logo {\r\n        width: 100%;\r\n        height: 100%;\r\n        background: var(--neutral-200, #e5e5e5);\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        font-size: 14px;\r\n        font-weight: 800;\r\n        color: var(--neutral-400, #a3a3a3);\r\n        letter-spacing: 0.1em;\r\n        text-transform: uppercase;\r\n    }\r\n</style>");
    }
}
