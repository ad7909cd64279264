/*
 * Renders the settings pages' stylesheet as one global style element whose layout depends on the
 * markup class names it targets. Each section sits in two columns: a fixed 280px label column and
 * a flexible column of controls. Below 768px wide the columns stack and the preview stops
 * sticking. The tab strip sticks to the top only when the card carries sticky-tabs and the strip
 * is a direct child of the card body. Colours and radii come from custom properties such as
 * --neutral-200 and --brand-primary-600, and only some radius uses carry a fallback (12px for
 * --radius-lg).
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;

/// <summary>
/// Stylesheet of the settings pages: the page card, the tab strip, the labelled sections and their
/// rows (sliders, colour rows, position rows). Buttons, inputs, toggles and modals come from the
/// foundation's ControlStyles. It renders only a style element; its rules are global.
/// </summary>
public class SettingsStyles : ComponentBase
{
    /// <summary>
    /// Emits the whole sheet as a single markup frame with sequence number 0, so the render tree
    /// never changes between renders and diffing has nothing to update. The component has no
    /// parameters or state; placing it on a page more than once adds identical global rules.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The text is a C# verbatim string, so any double quote added inside the CSS must be
        // written as two. In the screen preview, .sp-bg declares an inline-size container with an
        // aspect ratio from --screen-ratio (16/9 when unset), and the cqw sizes below scale with
        // its width. In a 560px-wide preview, the primary text at 4.4cqw is about 24.6px and the
        // countdown ring at 9.2cqw is about 51.5px. The position grid is 3 × 24px cells plus 2 ×
        // 4px gaps, 80px wide, inside a wrapper at least 140px wide. The label's switch ends at
        // 31px (5 + 26), and the 38px padding leaves a 7px gap before the word.
        __builder.AddMarkupContent(0, @"<style>
/* ===== PAGE CARD ===== */
.settings-card {
  background: #fff;
  border: 1px solid var(--neutral-200);
  border-radius: var(--radius-lg, 12px);
  margin-bottom: 16px;
}
.settings-card-body { padding: 16px 24px 24px; }
.settings-card.sticky-tabs > .settings-card-body > .settings-tabs {
  position: sticky; top: 0; z-index: 10; background: #fff;
}

/* ===== TABS ===== */
.settings-tabs {
  display: flex; gap: 4px;
  border-bottom: 1px solid var(--neutral-200);
  margin-bottom: 16px;
}
.settings-tab {
  background: none; border: none; border-bottom: 2px solid transparent;
  padding: 10px 14px; font-size: 14px; font-weight: 600; font-family: inherit;
  color: var(--neutral-500); cursor: pointer; white-space: nowrap;
}
.settings-tab:hover { color: var(--neutral-700); }
.settings-tab.active { color: var(--brand-primary-600); border-bottom-color: var(--brand-primary-600); }

/* ===== SECTIONS ===== */
.settings-section {
  display: flex; gap: 32px; padding: 20px 0;
  border-bottom: 1px solid var(--neutral-100);
}
.settings-section:last-child { border-bottom: none; }
.settings-label { flex: 0 0 280px; max-width: 280px; }
.settings-label-title { font-size: 14px; font-weight: 600; color: var(--neutral-800); }
.settings-label-desc { font-size: 13px; color: var(--neutral-500); margin-top: 2px; line-height: 1.45; }
.settings-cards { flex: 1; min-width: 0; display: flex; flex-direction: column; gap: 12px; }
.settings-cards > .form-group { margin-bottom: 0; }
.toggle-row + .form-label { margin-top: 8px; }
.helper-text { font-size: 12px; color: var(--neutral-500); }
.input-narrow { max-width: 140px; }
.input-wide { max-width: 680px; }

/* ===== SLIDERS ===== */
.slider-row { display: flex; align-items: center; gap: 12px; max-width: 560px; }
.range-slider { flex: 1; accent-color: var(--brand-primary-500); cursor: pointer; }
.slider-value { min-width: 40px; font-size: 14px; font-weight: 600; color: var(--neutral-700); text-align: right; }
.print-slider-wrap { max-width: 560px; }

/* ===== COLOUR ROWS ===== */
.color-row-list { display: flex; flex-direction: column; gap: 8px; max-width: 560px; }
.color-row { display: flex; align-items: center; justify-content: space-between; gap: 12px; position: relative; }
.color-row-label { font-size: 14px; color: var(--neutral-700); }
.color-row-controls { display: flex; align-items: center; gap: 10px; }
.color-value-label { font-size: 12px; color: var(--neutral-500); font-variant-numeric: tabular-nums; }
.color-result-swatch {
  width: 36px; height: 36px; border-radius: 8px; cursor: pointer;
  border: 1px solid var(--neutral-300);
}
.color-result-swatch.open { box-shadow: 0 0 0 3px rgb(var(--brand-primary-500-rgb) / 0.25); }

/* ===== POSITION ROWS ===== */
.pos-row { display: flex; align-items: stretch; gap: 12px; flex-wrap: wrap; }
/* Position grid (PositionGridComponent): a card like .pos-options, the 3x3 cells above the on/off label. */
.pos-wrapper {
  display: flex; flex-direction: column; justify-content: center; gap: 8px;
  min-width: 140px; padding: 10px 0 8px;
  border: 1px solid var(--neutral-200); border-radius: var(--radius-lg); background: var(--neutral-50);
}
.settings-cards > .pos-wrapper { align-self: flex-start; }
.pos-grid { display: grid; grid-template-columns: repeat(3, 24px); grid-auto-rows: 24px; gap: 4px; justify-content: center; }
.pos-cell {
  padding: 0; border: 1px solid var(--neutral-300); border-radius: var(--radius-sm);
  background: #fff; cursor: pointer; transition: all 150ms ease;
}
.pos-cell:hover:not(:disabled) { border-color: var(--brand-primary-300); background: var(--brand-primary-50); }
.pos-cell.active, .pos-cell.active:hover { border-color: var(--brand-primary-500); background: var(--brand-primary-500); }
.pos-grid.disabled .pos-cell { border-color: var(--neutral-200); background: var(--neutral-100); }
/* The label's switch is placed at its left (5px, 26px wide); the word keeps clear of it. */
.pos-label {
  padding-left: 38px; min-height: 16px; line-height: 16px; white-space: nowrap;
  font-size: 11px; font-weight: 600; color: var(--brand-primary-600);
}
.pos-label.is-disabled { font-weight: 500; color: var(--neutral-600); }
/* Field icon: ControlStyles' .input-with-icon leaves 40px left of the field for it. */
.input-with-icon .input-icon {
  position: absolute; left: 14px; top: 50%; transform: translateY(-50%);
  display: flex; color: var(--neutral-400); pointer-events: none;
}

/* ===== DASHBOARD METRICS ===== */
.dash-metrics { display: flex; gap: 16px; flex-wrap: wrap; margin: 16px 0; }
.dash-metric { flex: 1 1 180px; padding: 16px; border: 1px solid var(--neutral-200); border-radius: var(--radius-lg, 12px); cursor: pointer; }
.dash-metric-value { font-size: 26px; font-weight: 700; color: var(--neutral-900); }

/* ===== SCREEN PREVIEW (Screens tabs: the live preview, its actions and its full-screen view) ===== */
/* Stays in view below the sticky tab strip (39px high) while the settings under it scroll. */
.preview-sticky { position: sticky; top: 39px; z-index: 5; background: #fff; }
.preview-card-group { display: flex; flex-direction: column; gap: 10px; max-width: 560px; }
.screen-preview-card { border-radius: 8px; overflow: hidden; }
.sp-bg {
  aspect-ratio: var(--screen-ratio, 16/9); container-type: inline-size;
  display: flex; align-items: center; justify-content: center;
}
.sp-body { display: flex; flex-direction: column; align-items: center; text-align: center; }
.sp-countdown {
  display: flex; align-items: center; justify-content: center;
  width: 9.2cqw; height: 9.2cqw; border: 0.6cqw solid; border-radius: 50%;
  font-size: 4.4cqw; font-weight: 700; margin-bottom: 1.5cqw;
}
.sp-text-primary { font-size: 4.4cqw; font-weight: 800; letter-spacing: -0.02em; line-height: 1.2; }
.sp-text-secondary { font-size: 2cqw; margin-top: 0.8cqw; line-height: 1.5; }
.sp-footer { display: flex; justify-content: center; gap: 2cqw; }
.sp-session-btn {
  width: 7cqw; height: 7cqw; padding: 0; border: 2px solid; border-radius: 50%;
  display: flex; align-items: center; justify-content: center; cursor: default;
}
.sp-session-btn svg { width: 2.8cqw; height: 2.8cqw; }
.preview-actions { display: flex; align-items: center; justify-content: space-between; gap: 12px; max-width: 560px; }
.preview-reset-link {
  display: inline-flex; align-items: center; gap: 6px;
  font-size: 13px; font-weight: 600; color: var(--neutral-500); cursor: pointer;
}
.preview-reset-link:hover { color: var(--neutral-700); }
.preview-fullscreen-btn {
  display: inline-flex; align-items: center; gap: 6px; padding: 8px 14px;
  border-radius: var(--radius-md); border: 1px solid var(--neutral-300); background: #fff;
  color: var(--neutral-700); font-size: 13px; font-weight: 600; font-family: inherit;
  cursor: pointer; box-shadow: var(--shadow-xs);
}
.preview-fullscreen-btn:hover { background: var(--neutral-50); border-color: var(--neutral-400); }
.preview-fs-overlay { display: none; }
.preview-fs-overlay.active {
  display: flex; align-items: center; justify-content: center;
  position: fixed; inset: 0; z-index: 1000;
  background: rgba(16, 24, 40, 0.55);
  backdrop-filter: blur(4px); -webkit-backdrop-filter: blur(4px);
}
.preview-fs-close {
  position: absolute; top: 20px; right: 20px;
  width: 36px; height: 36px; border-radius: var(--radius-md);
  border: 1px solid var(--neutral-200); background: white; color: var(--neutral-500);
  display: flex; align-items: center; justify-content: center; cursor: pointer;
}
.preview-fs-close:hover { background: var(--neutral-50); color: var(--neutral-700); border-color: var(--neutral-300); }
/* The other tabs' preview frame (Welcome, Capture, Sharing, Pause): the Main tab's frame in one box.
   Its stage (width and height 100%, styled inline) fills it. */
.capture-preview { max-width: 560px; aspect-ratio: var(--screen-ratio, 16/9); border-radius: 8px; overflow: hidden; }
/* Capture tab's live-preview slot: Medium and Small are the booth's 66% and 40% of the screen
   (Large and Fullscreen fill the stage inline). */
.pv-mockup[data-pv-size=Medium] { width: 66%; height: 66%; }
.pv-mockup[data-pv-size=Small] { width: 40%; height: 40%; }
/* Sharing tab's result photo at Medium and Small: the widths its full-screen view gives it. */
.sharing-result-preview { width: 26.25%; }
.sharing-result-preview.small { width: 20.1%; }

/* ===== NARROW SCREENS ===== */
@media (max-width: 768px) {
  .settings-section { flex-direction: column; gap: 12px; }
  .settings-label { flex: none; max-width: none; }
  .settings-card-body { padding: 12px 16px 16px; }
  .preview-sticky { position: static; }
}
</style>");
    }
}
