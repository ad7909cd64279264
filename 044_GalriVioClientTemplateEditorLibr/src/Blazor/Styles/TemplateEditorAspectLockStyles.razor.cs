/*
 * Renders a fixed block of CSS into the page for the template editor. The canvas wrapper becomes
 * an inline-size container. Inside any element carrying te-lock-ar, the four corner resize handles
 * switch to brand colours and show a small white arrow glyph.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Styles;

// Razor component class for TemplateEditorAspectLockStyles
public class TemplateEditorAspectLockStyles : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// The glyph is turned 45 degrees one way on the nw and se handles and the other way on ne and
    /// sw. pointer-events none keeps the glyph from catching clicks or drags aimed at the handle
    /// beneath it.
    /// </summary>
    private const string StyleMarkup = """
        <style>
        /* ===== TEMPLATE EDITOR — ASPECT LOCK & CONTAINER QUERY EXTENSIONS =====
           Bu dosya TemplateEditorStyles.razor "salt-okunur" kuralı için ayrılmıştır.
           Aspect ratio lock görsel state'i ve container-query temeli burada tutulur. */

        /* Canvas wrapper'ı CSS container yap (cqw birimine geçiş için). */
        .te-canvas-wrapper {
            container-type: inline-size;
        }

        /* Aspect Ratio Lock: köşe handle'lar mor dolgu + diyagonal ok */
        .te-lock-ar .te-handle-nw,
        .te-lock-ar .te-handle-ne,
        .te-lock-ar .te-handle-sw,
        .te-lock-ar .te-handle-se {
            background: var(--brand-primary-500);
            border-color: var(--brand-primary-700);
        }
        .te-lock-ar .te-handle-nw::after,
        .te-lock-ar .te-handle-ne::after,
        .te-lock-ar .te-handle-sw::after,
        .te-lock-ar .te-handle-se::after {
            content: '↕';
            position: absolute;
            inset: 0;
            display: flex;
            align-items: center;
            justify-content: center;
            font-size: 8px;
            line-height: 1;
            color: #fff;
            pointer-events: none;
        }
        .te-lock-ar .te-handle-nw::after,
        .te-lock-ar .te-handle-se::after { transform: rotate(45deg); }
        .te-lock-ar .te-handle-ne::after,
        .te-lock-ar .te-handle-sw::after { transform: rotate(-45deg); }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Markup content is written as raw HTML rather than escaped text, which lets the style
        // element take effect; sequence 0 is the only frame this component emits.
        builder.AddMarkupContent(0, StyleMarkup);
    }
}
