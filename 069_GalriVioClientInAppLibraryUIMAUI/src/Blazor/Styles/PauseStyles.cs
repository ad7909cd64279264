/*
 * Emits one fixed style block for the full-screen pause overlay, with no parameters or state.
 * Inside the overlay, layers stack by z-index: background colour 0, media 1, logo slot 3, content
 * slot 4, centred text 5. The overlay itself sits at 9000, below the operator lock at 10000.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Pause Screen overlay stilleri.
///
/// Başlık ve metin ölçüleri cqw ile kapsayıcı genişliğine orantılıdır. Renk, dolgu ve
/// kenarlıklar --booth-* CSS variable'larından gelir.
/// </summary>
public class PauseStyles : ComponentBase
{
    /// <summary>
    /// A single constant markup frame at sequence 0, so the style element is written once and
    /// re-renders leave it unchanged.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // container-type:inline-size on .pause-overlay makes cqw a percentage of the overlay's
        // width. On a 1920px-wide overlay, the title is 2.7cqw ≈ 51.8px and the text is 1.35cqw ≈
        // 25.9px. Both texts paint a fill through background-clip:text. The title falls back from
        // --booth-primary-fill to --booth-cta-gradient. The body text falls back from
        // --booth-secondary-fill to --ak-secondary, then to --booth-text-secondary.
        __builder.AddMarkupContent(0, "<style>\r\n/* ===== PAUSE RUNTIME OVERLAY ===== */\r\n.pause-overlay {\r\n  position: fixed; inset: 0; z-index: 9000;\r\n  overflow: hidden; container-type: inline-size;\r\n}\r\n.pause-overlay-bg-color { position: absolute; inset: 0; z-index: 0; }\r\n.pause-overlay-media {\r\n  position: absolute; inset: 0; width: 100%; height: 100%;\r\n  object-fit: cover; z-index: 1;\r\n}\r\n.pause-logo-slot { z-index: 3; }\r\n.pause-logo-img { object-fit: contain; }\r\n.pause-content-slot { z-index: 4; width: 41.7%; }\r\n\r\n/* ===== PAUSE SCREEN TEXT ===== */\r\n.pause-center { text-align: center; z-index: 5; position: relative; }\r\n.pause-icon {\r\n  width: 96px; height: 96px; margin: 0 auto 32px;\r\n  border-radius: 28px; background: var(--booth-card-bg);\r\n  border: 1.5px solid var(--booth-card-border);\r\n  display: flex; align-items: center; justify-content: center;\r\n  animation: breathe 4s ease-in-out infinite;\r\n}\r\n@keyframes breathe {\r\n  0%, 100% { transform: scale(1); opacity: 0.8; }\r\n  50% { transform: scale(1.06); opacity: 1; }\r\n}\r\n.pause-icon svg { width: 40px; height: 40px; color: var(--booth-text-secondary); }\r\n.pause-title {\r\n  font-size: 2.7cqw; font-weight: 800; letter-spacing: -0.02em; margin: 0 0 12px;\r\n  background: var(--booth-primary-fill, var(--booth-cta-gradient));\r\n  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;\r\n}\r\n.pause-text {\r\n  font-size: 1.35cqw; font-weight: 400;\r\n  margin: 0.8cqw 0 0; line-height: 1.5;\r\n  background: var(--booth-secondary-fill, var(--ak-secondary, var(--booth-text-secondary)));\r\n  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;\r\n}\r\n.pause-text-align-left   { margin-left: 0; margin-right: auto; }\r\n.pause-text-align-right  { margin-left: auto; margin-right: 0; }\r\n.pause-text-align-center { margin-left: auto; margin-right: auto; }\r\n</style>");
    }
}
