using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Style sheet of the template wizard (te-*): the section titles, the format/type, layout and
/// mode card grids with their selected state, and the name input. The first commit lacks the
/// original sheet; these rules cover the classes the wizard steps use. Colours come from the
/// --brand-* variables.
/// </summary>
public class TemplateEditorStyles : ComponentBase
{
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
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, StyleMarkup);
    }
}
