/*
 * Supplies the CSS for the effects timeline and its segment cards by emitting one fixed style
 * block as markup whenever the component renders. Placing the component on a page is what gives
 * these class names their look. Because the rules arrive as a plain style element, they apply to
 * the whole document, not only to this component. The class names must match the ones the timeline
 * and card markup use, since a rename on either side drops the styling without any error. Neutral,
 * brand, success and error colours are CSS custom properties such as --neutral-200, so they follow
 * whatever values the surrounding page defines.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Renders only a style block: the rules of the VideoEffectsTimeline (summary chips, track, lanes,
/// thumbs, ruler, drag layer) and of its segment cards. Effect colours that depend on a segment come
/// inline from the timeline; these rules give the layout and the neutral look.
/// </summary>
public class VideoEffectsStyles : ComponentBase
{
    /// <summary>
    /// Thumb tops are derived from the lane geometry, measured from the top edge of
    /// .glambot-tl-wrap. Its 14px top padding plus half of the 28px first lane puts that lane's
    /// centre at 28px, and a 22px thumb centred there needs top 28 - 11 = 17px (row1). The reversed
    /// lane begins after the 4px gap at 14 + 28 + 4 = 46px and is exactly 22px tall, so a thumb at
    /// top 46px (row2) covers it. The -11px left margin centres each thumb on its left value.
    /// Changing the padding, a lane height or the gap means recomputing both tops.
    /// </summary>
    private const string Styles = """
        <style>
          .glambot-timeline {
            display: flex;
            flex-direction: column;
            gap: 10px;
            margin-top: 12px;
            user-select: none;
          }

          .glambot-tl-chips {
            display: flex;
            flex-wrap: wrap;
            gap: 8px;
          }

          .glambot-tl-chip {
            display: inline-flex;
            align-items: center;
            gap: 6px;
            padding: 4px 10px;
            border-radius: 999px;
            font-size: 12px;
            border: 1px solid var(--neutral-200);
            background: #fff;
            color: var(--neutral-700);
          }

          .glambot-tl-chip-purple {
            background: var(--brand-primary-50);
            border-color: var(--brand-primary-200);
            color: var(--brand-primary-700);
          }

          .glambot-tl-chip-success {
            background: rgba(18, 183, 106, 0.10);
            border-color: rgba(18, 183, 106, 0.25);
            color: var(--success-700);
          }

          .glambot-tl-dot {
            width: 8px;
            height: 8px;
            border-radius: 999px;
            background: currentColor;
          }

          .glambot-tl-chip-icon {
            width: 12px;
            height: 12px;
          }

          .glambot-tl-chip-val {
            font-weight: 700;
          }

          .glambot-tl-wrap {
            position: relative;
            padding: 14px 0;
          }

          .glambot-tl-wrap-dual {
            padding-bottom: 18px;
          }

          .glambot-tl-track {
            position: relative;
            display: flex;
            flex-direction: column;
            gap: 4px;
            cursor: pointer;
          }

          .glambot-tl-lane {
            display: flex;
            height: 28px;
            border-radius: 8px;
            overflow: hidden;
            background: var(--neutral-100);
          }

          .glambot-tl-lane-rev {
            height: 22px;
          }

          .glambot-tl-seg,
          .glambot-tl-seg-abs {
            display: flex;
            align-items: center;
            justify-content: center;
            min-width: 0;
            height: 100%;
          }

          .glambot-tl-seg-abs {
            position: absolute;
            top: 0;
            height: 28px;
            border-radius: 6px;
            opacity: 0.85;
          }

          .glambot-tl-normal {
            background: var(--neutral-100);
          }

          .glambot-tl-slow {
            background: linear-gradient(to bottom, #fcd34d 0%, #f59e0b 100%);
          }

          .glambot-tl-seg-label {
            font-size: 11px;
            font-weight: 700;
            color: #fff;
            text-shadow: 0 1px 2px rgba(0, 0, 0, 0.35);
          }

          .glambot-tl-thumb {
            position: absolute;
            width: 22px;
            height: 22px;
            margin-left: -11px;
            padding: 0;
            display: flex;
            align-items: center;
            justify-content: center;
            border: 2px solid #fff;
            border-radius: 999px;
            box-shadow: 0 1px 4px rgba(0, 0, 0, 0.3);
            cursor: grab;
            touch-action: none;
            z-index: 2;
          }

          .glambot-tl-thumb-row1 {
            top: 17px;
          }

          .glambot-tl-thumb-row2 {
            top: 46px;
          }

          .glambot-tl-thumb-slow {
            background: #f59e0b;
          }

          .glambot-tl-thumb-fast {
            background: #3b82f6;
          }

          .glambot-tl-thumb-reverse {
            background: #ef4444;
          }

          .glambot-tl-thumb-icon {
            width: 12px;
            height: 12px;
            pointer-events: none;
          }

          .glambot-tl-ruler {
            display: flex;
            justify-content: space-between;
            font-size: 11px;
            color: var(--neutral-500);
          }

          .glambot-timeline-drag-layer {
            position: fixed;
            inset: 0;
            z-index: 1000;
            cursor: grabbing;
            touch-action: none;
          }

          .ve-segment-list {
            display: flex;
            flex-direction: column;
            gap: 10px;
            margin-top: 6px;
          }

          .ve-segment-header {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 8px;
          }

          .ve-segment-title {
            font-weight: 600;
            font-size: 14px;
            color: var(--neutral-800);
          }

          .ve-empty {
            display: flex;
            align-items: center;
            justify-content: center;
            gap: 8px;
            padding: 16px;
            border: 1px dashed var(--neutral-300);
            border-radius: 10px;
            font-size: 13px;
            color: var(--neutral-500);
          }

          .ve-card {
            display: flex;
            flex-direction: column;
            gap: 10px;
            padding: 12px 14px;
            border: 1px solid var(--neutral-200);
            border-radius: 10px;
            background: #fff;
          }

          .ve-card-top {
            display: flex;
            align-items: center;
            gap: 10px;
          }

          .ve-card-num {
            display: inline-flex;
            align-items: center;
            justify-content: center;
            flex: 0 0 auto;
            width: 26px;
            height: 26px;
            border: 1px solid;
            border-radius: 999px;
            font-size: 12px;
            font-weight: 700;
          }

          .ve-effect-pills {
            display: flex;
            flex-wrap: wrap;
            gap: 6px;
            flex: 1;
          }

          .ve-pill {
            display: inline-flex;
            align-items: center;
            gap: 4px;
            padding: 4px 12px;
            border: 1px solid;
            border-radius: 999px;
            font-size: 12px;
            font-weight: 600;
            cursor: pointer;
            touch-action: manipulation;
          }

          .ve-remove-btn {
            display: inline-flex;
            align-items: center;
            justify-content: center;
            width: 30px;
            height: 30px;
            padding: 0;
            border: none;
            border-radius: 8px;
            background: transparent;
            color: var(--neutral-500);
            cursor: pointer;
          }

          .ve-remove-btn:hover {
            background: var(--neutral-100);
            color: var(--error-700);
          }

          .ve-card-body {
            display: flex;
            flex-wrap: wrap;
            align-items: flex-end;
            gap: 12px;
          }

          .ve-time-group,
          .ve-factor-group {
            display: flex;
            flex-direction: column;
            gap: 4px;
          }

          .ve-mini-label {
            font-size: 11px;
            font-weight: 600;
            color: var(--neutral-600);
          }

          .ve-time-input {
            width: 90px;
            padding: 6px 8px;
            border: 1px solid var(--neutral-300);
            border-radius: 8px;
            font-size: 13px;
          }

          .ve-factor-row {
            display: flex;
            gap: 6px;
          }

          .ve-factor-btn {
            min-width: 40px;
            padding: 5px 10px;
            border: 1px solid;
            border-radius: 8px;
            background: #fff;
            font-size: 12px;
            font-weight: 700;
            cursor: pointer;
            touch-action: manipulation;
          }

          .ve-hint {
            flex-basis: 100%;
            margin: 0;
            font-size: 12px;
            color: var(--neutral-500);
          }
        </style>
        """;

    /// <summary>
    /// Emits only the constant and takes no parameters, so every render produces the same block. A
    /// few rules carry behaviour, not just looks. .glambot-timeline-drag-layer is fixed over the
    /// whole viewport at z-index 1000, so while present it catches every pointer event and shows
    /// the grabbing cursor. touch-action none there and on the thumbs keeps touch drags from
    /// scrolling the page. The thumb icon ignores pointer events so presses land on the thumb.
    /// user-select none on the timeline stops drags from selecting text.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AddMarkupContent inserts the string as raw markup, not escaped text, which is how the
        // style element reaches the DOM; AddContent would show the CSS as visible text. The fixed
        // sequence number 0 and the unchanging string mean later renders diff to the same frame.
        // Borders declared as 1px solid with no colour, as in .ve-card-num, .ve-pill and
        // .ve-factor-btn, take currentColor, so an inline text colour on those elements also
        // colours their border.
        builder.AddMarkupContent(0, Styles);
    }
}
