using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Renders only a style block. The rules apply to the whole document while this component is on the
/// page and stop applying once it is removed.
/// </summary>
public class GlambotPageStyles : ComponentBase
{
    /// <summary>
    /// The bottom padding on .glambot-ip-dot lines the separator up with the inputs, because the
    /// row aligns its children to their bottom edge. The large border-radius turns the spinner into
    /// a circle and the badges into pills at any size. touch-action: manipulation on the test
    /// buttons drops double-tap zoom, so taps act at once. .glambot-clear-btn appears in two rules,
    /// and the browser merges both.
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

        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A fixed sequence number 0 is enough because this is the only frame. The markup is
        // inserted as-is, not escaped.
        builder.AddMarkupContent(0, Styles);
    }
}
