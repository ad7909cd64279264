/*
 * Puts the event gallery's stylesheet on the page as one static style block whenever this
 * component renders, so any page that includes it gets the gallery classes. The rules give the
 * screen a sticky header with a blurred background. Below it sits a four-column grid of 3:4
 * thumbnails that lift on hover. Each thumbnail can carry a time caption along its bottom edge, a
 * centred play icon and a round count badge in its top-right corner. Colours and gradients come
 * from --booth-* custom properties, so changing those variables restyles the gallery without
 * editing this markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Has no parameters or state, so every render emits identical markup.
/// </summary>
public class EventGalleryStyles : ComponentBase
{
    /// <summary>
    /// Writes the render tree by hand, with no Razor template, and produces a single markup frame.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence number 0 is enough because this is the only frame. The second min-height using
        // dvh overrides the first, and browsers that do not support dvh ignore it and keep 100vh.
        // The header's negative margin (-32px -40px) cancels the screen's padding (32px 40px). The
        // header therefore spans the full width, and then adds the same padding back inside. The
        // play overlay sets pointer-events to none so that clicks reach the gallery item
        // underneath.
        builder.AddMarkupContent(0, """
        <style>
        /* ===== GALLERY SCREEN ===== */
        .gallery-screen { width: 100%; min-height: 100vh; min-height: 100dvh; z-index: 5; position: relative; padding: 32px 40px 0; }
        .gallery-header {
          display: flex; align-items: center; justify-content: flex-end;
          position: sticky; top: 0; z-index: 10;
          margin: -32px -40px 0; padding: 32px 40px 24px;
          background: transparent; backdrop-filter: blur(20px);
        }
        .gallery-header-info { text-align: right; }
        .gallery-title {
          font-size: 28px; font-weight: 800;
          background: var(--booth-cta-gradient);
          -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;
        }
        .gallery-count-label { font-size: 14px; color: var(--booth-text-secondary); }
        .gallery-back {
          padding: 10px 20px; border-radius: 12px; font-size: 14px; font-weight: 600;
          border: 1.5px solid var(--booth-card-border); background: var(--booth-glass);
          color: var(--booth-text-secondary); cursor: pointer; transition: all 0.2s;
        }
        .gallery-back:hover { background: var(--booth-glass-strong); color: var(--booth-text-primary); }
        .gallery-grid {
          display: grid; grid-template-columns: repeat(4, 1fr); gap: 20px;
          margin-top: 8px; padding-bottom: 110px; align-content: start;
        }
        .gallery-grid::-webkit-scrollbar { width: 4px; }
        .gallery-grid::-webkit-scrollbar-track { background: transparent; }
        .gallery-grid::-webkit-scrollbar-thumb { background: var(--booth-glass-strong); border-radius: 2px; }
        .gallery-item {
          aspect-ratio: 3/4; border-radius: 14px; overflow: hidden;
          position: relative; cursor: pointer;
          border: 2px solid transparent; transition: all 0.3s;
          animation: fadeSlideUp 0.4s ease both;
        }
        .gallery-item:hover { transform: translateY(-4px); box-shadow: 0 8px 24px rgba(0,0,0,0.3); border-color: var(--booth-card-border-hover); }
        .gallery-item img { width: 100%; height: 100%; object-fit: cover; }
        .gallery-item .gallery-item-time {
          position: absolute; bottom: 0; left: 0; right: 0;
          padding: 8px 12px; font-size: 11px; color: var(--booth-text-secondary);
          background: linear-gradient(transparent, rgba(0,0,0,0.7)); text-align: center;
        }
        .gallery-item .gallery-item-play {
          position: absolute; inset: 0;
          display: flex; align-items: center; justify-content: center;
          pointer-events: none;
        }
        .gallery-item .gallery-item-play svg {
          width: 48px; height: 48px; color: #fff;
          background: var(--booth-accent-gradient); border-radius: 50%;
          padding: 12px; backdrop-filter: blur(6px);
          border: 1.5px solid rgba(255,255,255,0.35);
          box-shadow: 0 6px 20px rgba(var(--booth-accent-alt-rgb), 0.45);
        }
        .gallery-item .gallery-item-count {
          position: absolute; top: 8px; right: 8px;
          background: var(--booth-accent); color: #fff;
          font-size: 11px; font-weight: 700; min-width: 22px; height: 22px;
          border-radius: 11px; display: flex; align-items: center; justify-content: center;
          padding: 0 6px;
        }
        </style>
        """);
    }
}
