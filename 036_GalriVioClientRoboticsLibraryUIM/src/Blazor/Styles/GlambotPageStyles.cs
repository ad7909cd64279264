/*
 * Supplies the CSS for the Glambot robot page and its movement editor by rendering one fixed
 * <style> block as a Blazor component. The rules cover the page layout, the IP entry row, the
 * status row with its spinner and colored badges, the hint box, the slider and test-button groups,
 * and the movement editor's point cards, chips, field grid and accordions. Placing the component
 * in a page injects the rules, and they are not scoped, so they apply to every matching element in
 * the document. Colors come from CSS custom properties such as --neutral-200 and
 * --brand-primary-500, so the palette follows whatever values the page defines.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Inherits ComponentBase only to override rendering. With no parameters or state, each render
/// produces the same single markup frame, so Blazor's diff finds nothing to change after the first
/// render. The class names are global, so a rule added here also affects elements outside this
/// component that use the same class. Interactive states come from class and attribute toggles.
/// Adding open to .glambot-acc-chevron rotates it 180 degrees over 150ms. A disabled chip or
/// accordion run button drops to half opacity and shows a not-allowed cursor.
/// </summary>
public class GlambotPageStyles : ComponentBase
{
    /// <summary>
    /// In a raw string literal, the indentation in front of the closing quotes is stripped from
    /// every line, so the CSS is emitted without that leading whitespace. Status badges combine
    /// .glambot-badge with one of .status-gray, .status-amber, .status-green or .status-red, which
    /// tint the background at 10–12% opacity and the border at 25%. A border-radius of 999px keeps
    /// a pill shape for any element shorter than 1998px. The point grid has three minmax(0, 1fr)
    /// columns, and its fields set min-width: 0. A 600px row therefore gives (600 − 2×10) / 3 ≈
    /// 193px per column, and wide inputs shrink instead of overflowing.
    /// </summary>
    private const string Styles = """
        <style>
          .glambot-page {
            display: flex;
            flex-direction: column;
            flex: 1;
          }

          .glambot-robot-select .form-select {
            padding-left: 44px;
          }

          .glambot-ip-row {
            display: flex;
            gap: 8px;
            align-items: flex-end;
            max-width: 560px;
          }

          .glambot-ip-dot {
            padding-bottom: 10px;
            font-weight: 700;
            color: var(--neutral-700);
          }

          .glambot-status-row {
            display: flex;
            align-items: center;
            gap: 10px;
            margin-top: 6px;
          }

          .glambot-spinner {
            width: 18px;
            height: 18px;
            border: 2px solid var(--neutral-200);
            border-top-color: var(--brand-primary-500);
            border-radius: 999px;
            animation: glambotSpinnerRotate 0.8s linear infinite;
          }

          .glambot-badge {
            display: inline-flex;
            align-items: center;
            justify-content: center;
            padding: 6px 10px;
            border-radius: 999px;
            font-size: 12px;
            font-weight: 700;
            border: 1px solid var(--neutral-200);
            background: #fff;
            color: var(--neutral-700);
            max-width: 180px;
          }

          .status-gray {
            background: var(--neutral-50);
            color: var(--neutral-600);
            border-color: var(--neutral-200);
          }

          .status-amber {
            background: rgba(247, 144, 9, 0.12);
            color: var(--warning-700);
            border-color: rgba(247, 144, 9, 0.25);
          }

          .status-green {
            background: rgba(18, 183, 106, 0.12);
            color: var(--success-700);
            border-color: rgba(18, 183, 106, 0.25);
          }

          .status-red {
            background: rgba(240, 68, 56, 0.10);
            color: var(--error-700);
            border-color: rgba(240, 68, 56, 0.25);
          }

          .glambot-clear-btn {
            align-self: flex-start;
          }

          .glambot-hint {
            max-width: 560px;
            border-radius: 12px;
            padding: 14px 16px;
            background: rgba(247, 144, 9, 0.10);
            border: 1px solid rgba(247, 144, 9, 0.25);
            color: var(--neutral-800);
          }

          .glambot-hint-title {
            font-weight: 700;
            margin-bottom: 6px;
          }

          .glambot-hint-desc {
            color: var(--neutral-700);
            font-size: 13px;
            line-height: 1.4;
          }

          .glambot-slider-group {
            max-width: 560px;
          }

          .glambot-slider-stack-gap {
            margin-top: 10px;
          }

          .glambot-test-buttons {
            display: flex;
            flex-wrap: wrap;
            gap: 10px;
          }

          .glambot-test-buttons .btn {
            touch-action: manipulation;
          }

          .glambot-test-buttons .btn.btn-md {
            min-height: 40px;
          }

          .glambot-clear-btn {
            white-space: nowrap;
          }

          .glambot-retry-btn {
            white-space: nowrap;
          }

          /* Movement editor (GlambotMovementEditor): accordions, point cards, chips and fields */
          .glambot-move-editor {
            display: flex;
            flex-direction: column;
          }

          .glambot-move-editor input[type="range"] {
            accent-color: var(--brand-primary-500);
            cursor: pointer;
          }

          .glambot-wp {
            border: 1px solid var(--neutral-200);
            border-radius: 12px;
            background: var(--neutral-50);
            padding: 12px 16px;
            margin-bottom: 12px;
          }

          .glambot-wp-bar {
            display: flex;
            align-items: center;
            flex-wrap: wrap;
            gap: 8px;
            margin-bottom: 8px;
          }

          .glambot-wp-name {
            margin-right: auto;
            font-size: 14px;
            font-weight: 600;
            color: var(--neutral-800);
          }

          .glambot-wp-head {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 8px;
            margin-top: 12px;
            padding-top: 12px;
            border-top: 1px solid var(--neutral-100);
          }

          .glambot-wp-head-actions {
            display: inline-flex;
            align-items: center;
            gap: 6px;
          }

          .glambot-wp-chip {
            display: inline-flex;
            align-items: center;
            justify-content: center;
            gap: 6px;
            padding: 4px 10px;
            border-radius: 999px;
            border: 1px solid var(--neutral-200);
            background: #fff;
            color: var(--neutral-700);
            font-family: inherit;
            font-size: 12px;
            font-weight: 600;
            white-space: nowrap;
            cursor: pointer;
            touch-action: manipulation;
          }

          .glambot-wp-chip:hover {
            background: var(--neutral-50);
            border-color: var(--neutral-400);
          }

          .glambot-wp-chip.accent {
            background: var(--brand-primary-50);
            border-color: var(--brand-primary-200);
            color: var(--brand-primary-700);
          }

          .glambot-wp-chip.accent:hover {
            background: var(--brand-primary-100);
            border-color: var(--brand-primary-300);
          }

          .glambot-wp-chip:disabled,
          .glambot-acc-run:disabled {
            opacity: 0.5;
            cursor: not-allowed;
          }

          .glambot-wp-grid {
            display: grid;
            grid-template-columns: repeat(3, minmax(0, 1fr));
            gap: 10px;
          }

          .glambot-wp-field {
            display: flex;
            flex-direction: column;
            gap: 6px;
            min-width: 0;
          }

          .glambot-wp-field label {
            font-size: 13px;
            font-weight: 500;
            color: var(--neutral-600);
          }

          .glambot-roll-select,
          .glambot-wp input.glambot-roll-select {
            max-width: 200px;
          }

          .glambot-accordion {
            border: 1px solid var(--neutral-200);
            border-radius: 12px;
            background: #fff;
            margin-bottom: 12px;
          }

          .glambot-acc-header {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 12px;
            padding: 12px 16px;
            cursor: pointer;
          }

          .glambot-acc-title {
            display: flex;
            align-items: center;
            flex-wrap: wrap;
            min-width: 0;
            font-size: 14px;
            font-weight: 600;
            color: var(--neutral-800);
          }

          .glambot-acc-chevron {
            width: 18px;
            height: 18px;
            flex-shrink: 0;
            margin-right: 8px;
            color: var(--neutral-400);
            transition: transform 150ms ease;
          }

          .glambot-acc-chevron.open {
            transform: rotate(180deg);
          }

          .glambot-acc-run {
            flex-shrink: 0;
            font-family: inherit;
            cursor: pointer;
            touch-action: manipulation;
          }

          .glambot-acc-run svg {
            width: 12px;
            height: 12px;
          }

          .glambot-acc-body {
            padding: 12px 16px 16px;
            border-top: 1px solid var(--neutral-100);
          }

          .glambot-acc-setting,
          .glambot-acc-body > .glambot-wp-grid {
            margin-bottom: 12px;
          }

          .glambot-acc-setting-label {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 8px;
            margin-bottom: 6px;
            font-size: 13px;
            font-weight: 500;
            color: var(--neutral-600);
          }

          .glambot-acc-setting-val {
            font-size: 13px;
            font-weight: 600;
            color: var(--neutral-500);
          }

        </style>
        """;

    /// <summary>
    /// Emits the whole stylesheet as one frame at sequence number 0. Because the tree never varies,
    /// this fixed sequence number is the only one needed and diffing stays trivial.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AddMarkupContent inserts the string as raw HTML, so the <style> tag becomes a real
        // element in the page. Adding it as text content would escape the angle brackets and
        // display the CSS as visible text instead of applying it.
        builder.AddMarkupContent(0, Styles);
    }
}
