using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Style sheet of the templates page's tab lists (tpl-*): the list, one row per template with
/// its name and action buttons, and the empty hint. The tabs and confirm dialogs take their
/// rules from the settings and control sheets.
/// </summary>
public class TemplatesStyles : ComponentBase
{
    private const string StyleMarkup = """
        <style>
        /* ===== TEMPLATES PAGE ===== */
        .tpl-list { display: flex; flex-direction: column; gap: 8px; margin-top: 16px; }
        .tpl-row {
            display: flex; align-items: center; gap: 12px; padding: 10px 14px; border-radius: 10px;
            background: var(--brand-surface-raised, rgba(255,255,255,0.04));
            border: 1px solid var(--brand-border, rgba(255,255,255,0.12));
        }
        .tpl-name { flex: 1; min-width: 0; font-size: 14px; font-weight: 500; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }
        .tpl-actions { display: flex; gap: 6px; flex-shrink: 0; }
        .tpl-empty { margin-top: 24px; text-align: center; font-size: 14px; color: var(--neutral-500); }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, StyleMarkup);
    }
}
