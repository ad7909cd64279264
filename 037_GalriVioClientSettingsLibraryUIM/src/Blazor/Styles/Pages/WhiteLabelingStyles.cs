/*
 * Emits one fixed style element as raw markup. Every page containing this component therefore gets
 * the same global CSS rules for record groups, DNS rows, monospaced record inputs, the copy button
 * and the verification states.
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;

/// <summary>
/// Stylesheet of the white-labeling page: the DNS record rows of the domain tab and its
/// verification states. It renders only a style element; its rules are global.
/// </summary>
public class WhiteLabelingStyles : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The markup is a constant at sequence 0, so it is identical on every render. Colours come
        // mostly from the --neutral-* custom properties, and the radius variables fall back to
        // 12px and 8px when they are undefined.
        __builder.AddMarkupContent(0, @"<style>
.record-group { border: 1px solid var(--neutral-200); border-radius: var(--radius-lg, 12px); padding: 14px 16px; background: var(--neutral-50); max-width: 680px; }
.dns-row { display: flex; align-items: center; gap: 10px; padding: 4px 0; }
.dns-label { flex: 0 0 56px; font-size: 13px; font-weight: 600; color: var(--neutral-600); }
.dns-value { font-size: 13px; color: var(--neutral-800); font-family: ui-monospace, Consolas, monospace; }
.record-input-row { display: flex; align-items: center; gap: 10px; }
.record-input { flex: 1; min-width: 0; padding: 7px 10px; border: 1px solid var(--neutral-300); border-radius: var(--radius-md, 8px); font-size: 13px; font-family: ui-monospace, Consolas, monospace; background: #fff; color: var(--neutral-800); }
.btn-copy { padding: 7px 12px; border: 1px solid var(--neutral-300); border-radius: var(--radius-md, 8px); background: #fff; color: var(--neutral-700); font-size: 13px; font-weight: 600; cursor: pointer; }
.btn-copy:hover { background: var(--neutral-50); }
.verify-states { display: flex; flex-direction: column; gap: 8px; }
.verify-loading { font-size: 13px; color: var(--neutral-500); }
.verify-success { font-size: 13px; font-weight: 600; color: #027A48; }
</style>");
    }
}
