/*
 * Puts one fixed style sheet into the page by rendering a single style element. Any component
 * using the te-* classes depends on this component being rendered somewhere. The style tag is not
 * scoped: it applies to the whole document while this component is in the render tree, and stops
 * applying once it is removed. All state comes from class names set by the consuming markup:
 * selected, active, fading, locked and te-mobile. For example, .te-card-check is display:none and
 * becomes a flex badge only inside a .selected layout card. Likewise, adding fading to
 * .te-saved-badge drives its opacity to 0 through a 380ms transition.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Style sheet of the template wizard and editor (te-*): the section titles, the format/type, layout
/// and mode card grids with their selected state, the name input, and the canvas editor's toolbar,
/// add-layer menu, panels, swatches, saved badge, dialogs and mobile bottom sheets. The first commit
/// lacks the original sheet; these rules cover the classes the wizard steps and the canvas use.
/// Colours come from the --brand-* variables.
/// </summary>
public class TemplateEditorStyles : ComponentBase
{
    /// <summary>
    /// This is a raw string literal. The whitespace in front of the closing quotes is stripped from
    /// every line, and braces and quotes need no escaping because it is not interpolated. Every
    /// var(--brand-...) call carries a fallback except --brand-primary-500. Selected borders, the
    /// check badge, active buttons and filled mode indicators therefore rely on that variable being
    /// defined. Stacking runs add menu 100, mobile sheets 150, modal backdrop 300, so a dialog
    /// covers an open sheet and menu. Right-panel inputs exclude checkbox and color types, so those
    /// keep native sizing while the other fields stretch with flex:1.
    /// </summary>
    private const string StyleMarkup = """
        <style>
        /* ===== TEMPLATE WIZARD ===== */
        .te-columns { display: flex; gap: 24px; align-items: flex-start; flex-wrap: wrap; }
        .te-format-section, .te-layout-section, .te-style-section { display: flex; flex-direction: column; gap: 12px; }
        .te-section-title { margin: 0; font-size: 15px; font-weight: 600; color: var(--brand-text-primary, #fff); }

        /* Format / type cards */
        .te-type-grid { display: grid; grid-template-columns: repeat(auto-fill, minmax(140px, 1fr)); gap: 12px; }
        .te-type-card {
            position: relative; display: flex; flex-direction: column; align-items: center; gap: 8px;
            padding: 14px; border-radius: 12px; cursor: pointer; font: inherit; color: inherit;
            background: var(--brand-surface-raised, rgba(255,255,255,0.04));
            border: 1.5px solid var(--brand-border, rgba(255,255,255,0.12));
        }
        .te-type-card.selected { border-color: var(--brand-primary-500); }
        .te-type-preview { display: flex; align-items: center; justify-content: center; min-height: 72px; }
        .te-type-label { font-size: 13px; font-weight: 500; text-align: center; }

        /* Layout cards */
        .te-layout-grid { display: grid; grid-template-columns: repeat(auto-fill, minmax(120px, 1fr)); gap: 12px; }
        .te-layout-card {
            position: relative; display: flex; flex-direction: column; gap: 8px; padding: 10px;
            border-radius: 12px; cursor: pointer; font: inherit; color: inherit;
            background: var(--brand-surface-raised, rgba(255,255,255,0.04));
            border: 1.5px solid var(--brand-border, rgba(255,255,255,0.12));
        }
        .te-layout-card.selected { border-color: var(--brand-primary-500); }
        .te-card-check {
            position: absolute; top: 6px; right: 6px; width: 20px; height: 20px; border-radius: 50%;
            display: none; align-items: center; justify-content: center;
            color: #fff; background: var(--brand-primary-500);
        }
        .te-layout-card.selected .te-card-check { display: flex; }
        .te-layout-preview { aspect-ratio: 1; border-radius: 8px; overflow: hidden; background: rgba(255,255,255,0.06); }
        .te-layout-svg { width: 100%; height: 100%; display: block; }
        .te-layout-info { display: flex; justify-content: center; }
        .te-layout-name { font-size: 12px; text-align: center; }

        /* Mode cards */
        .te-mode-grid { display: grid; grid-template-columns: repeat(auto-fill, minmax(160px, 1fr)); gap: 10px; }
        .te-mode-card {
            display: flex; align-items: center; gap: 10px; padding: 10px 12px; border-radius: 10px;
            cursor: pointer; font: inherit; color: inherit; text-align: left;
            background: var(--brand-surface-raised, rgba(255,255,255,0.04));
            border: 1.5px solid var(--brand-border, rgba(255,255,255,0.12));
        }
        .te-mode-card.selected { border-color: var(--brand-primary-500); }
        .te-mode-indicator {
            flex-shrink: 0; width: 18px; height: 18px; border-radius: 5px;
            display: flex; align-items: center; justify-content: center;
            border: 1.5px solid var(--brand-border, rgba(255,255,255,0.24)); color: #fff;
        }
        .te-mode-card.selected .te-mode-indicator { background: var(--brand-primary-500); border-color: var(--brand-primary-500); }
        .te-mode-dot { width: 22px; height: 22px; border-radius: 50%; flex-shrink: 0; }
        .te-mode-name { font-size: 13px; }

        /* Name */
        .te-name-input {
            width: 100%; max-width: 420px; padding: 10px 14px; border-radius: 10px; font: inherit;
            color: inherit; background: var(--brand-surface-raised, rgba(255,255,255,0.04));
            border: 1.5px solid var(--brand-border, rgba(255,255,255,0.12)); outline: none;
        }
        .te-name-input:focus { border-color: var(--brand-primary-500); }

        /* ===== CANVAS EDITOR ===== */
        .te-toolbar { border-bottom: 1px solid var(--brand-border, rgba(255,255,255,0.12)); }
        .te-toolbar .btn.active, .te-panel-right .btn.active { background: var(--brand-primary-500); color: #fff; border-color: var(--brand-primary-500); }
        .te-template-name-input, .te-layer-name-input, .te-group-name-input { font: inherit; padding: 2px 6px; border-radius: 6px; min-width: 0; }
        .te-saved-badge { font-size: 12px; color: #12B76A; transition: opacity 380ms ease; }
        .te-saved-badge.fading { opacity: 0; }
        .te-missing-fonts { padding: 6px 12px; font-size: 12px; background: rgba(247,144,9,0.15); color: #F79009; }
        .te-panel-left, .te-panel-right { border-color: var(--brand-border, rgba(255,255,255,0.12)); border-style: solid; border-width: 0; }
        .te-panel-left { border-right-width: 1px; }
        .te-panel-right { border-left-width: 1px; }
        .te-panel-right input:not([type=checkbox]):not([type=color]), .te-panel-right select, .te-panel-right textarea {
            flex: 1; min-width: 0; padding: 4px 6px; border-radius: 6px; font: inherit; color: inherit;
            background: var(--brand-surface-raised, rgba(255,255,255,0.04)); border: 1px solid var(--brand-border, rgba(255,255,255,0.12));
        }
        .te-panel-title { font-size: 12px; font-weight: 600; opacity: 0.8; padding: 4px 8px 8px; }
        .te-icon-btn { border: none; background: none; color: inherit; cursor: pointer; padding: 2px 4px; font-size: 12px; opacity: 0.75; }
        .te-icon-btn:hover { opacity: 1; }
        .te-add-menu {
            position: absolute; top: 100%; left: 0; z-index: 100; min-width: 220px; max-height: 70vh; overflow: auto;
            display: flex; flex-direction: column; padding: 6px; border-radius: 10px;
            background: var(--brand-surface, #1d1d27); border: 1px solid var(--brand-border, rgba(255,255,255,0.12));
            box-shadow: 0 8px 24px rgba(16,24,40,0.24);
        }
        .te-add-item { display: flex; align-items: center; gap: 8px; padding: 6px 8px; border: none; border-radius: 6px; background: none; color: inherit; font: inherit; text-align: left; cursor: pointer; }
        .te-add-item:hover { background: rgba(127,86,217,0.15); }
        .te-add-item.locked { opacity: 0.6; }
        .te-add-item:disabled { opacity: 0.4; cursor: default; }
        .te-add-icon { width: 22px; height: 22px; border-radius: 6px; display: flex; align-items: center; justify-content: center; color: #fff; flex-shrink: 0; }
        .te-add-lock { margin-left: auto; }
        .te-add-copy { border-top: 1px solid var(--brand-border, rgba(255,255,255,0.12)); border-radius: 0 0 6px 6px; margin-top: 4px; }
        .te-swatch { width: 28px; height: 28px; border-radius: 8px; border: 1px solid rgba(0,0,0,0.2); cursor: pointer; flex-shrink: 0;
            background-image: linear-gradient(45deg, #ddd 25%, transparent 25%), linear-gradient(-45deg, #ddd 25%, transparent 25%); background-size: 8px 8px; }
        .te-hint { font-size: 12px; opacity: 0.6; }
        .te-panel-right .color-popover { position: static; width: 100%; box-sizing: border-box; }
        .te-modal-backdrop { position: fixed; inset: 0; z-index: 300; display: flex; align-items: center; justify-content: center; background: rgba(0,0,0,0.45); }
        .te-modal { width: min(420px, 92vw); max-height: 80vh; overflow: auto; padding: 16px; border-radius: 12px;
            background: var(--brand-surface, #1d1d27); color: var(--brand-text-primary, #fff); }
        .te-modal kbd { font-family: monospace; opacity: 0.8; }

        /* Mobile: the panels are bottom sheets, resized by their handle. */
        .te-mobile .te-panel-left, .te-mobile .te-panel-right {
            position: fixed; left: 0; right: 0; bottom: 0; width: auto !important; max-height: 45vh; z-index: 150;
            border-radius: 16px 16px 0 0; background: var(--brand-surface, #1d1d27); border-width: 1px 0 0 0;
        }
        .te-sheet-handle { height: 28px; margin: -8px 0 4px; cursor: ns-resize; touch-action: none; position: relative; }
        .te-sheet-handle::after { content: ''; position: absolute; left: 50%; top: 12px; width: 36px; height: 4px; margin-left: -18px; border-radius: 2px; background: rgba(127,127,127,0.6); }
        </style>
        """;

    /// <summary>
    /// No parameters or fields ever change. When the diff compares the same markup string at the
    /// same sequence, it finds nothing changed and leaves the style element in place.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AddMarkupContent inserts the string as raw HTML instead of encoded text, so the browser
        // parses a real style element. Under .te-mobile both side panels become fixed bottom
        // sheets at most 45vh tall, and width:auto !important overrides any width set inline on a
        // panel. The sheet handle sets touch-action:none, so the browser does not consume a drag
        // on it as scrolling or panning.
        builder.AddMarkupContent(0, StyleMarkup);
    }
}
