/*
 * Renders an editable timeline of speed and reverse effect segments for one clip and reports every
 * edit to the parent through SegmentsChanged. BuildRenderTree builds the markup by hand: summary
 * chips, a rail of colored blocks with start and end thumbs, a ruler, and one card per segment
 * with effect, time and factor controls. Each handler copies Segments with CloneList, changes the
 * copy, usually runs ClampSegment on the touched segment, and passes the copy to SegmentsChanged.
 * The component never assigns Segments itself, so the view changes only once the parent feeds the
 * new list back. Dragging works as a small state machine: pressing a thumb measures the rail
 * through a JavaScript helper installed on first render and records the segment index and edge,
 * and the drag layer then renders until pointerup or pointercancel clears them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PointerEventArgs = Microsoft.AspNetCore.Components.Web.PointerEventArgs;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Holds only per-instance drag state and the measured rail geometry; all segment data lives in the
/// parent-bound Segments list.
/// </summary>
public class VideoEffectsTimeline : ComponentBase
{
    /// <summary>
    /// Four style colors per effect, used by the segment cards: Fill for active pills and factor
    /// buttons, Bg and Text for the number badge, Border for the card and badge outlines.
    /// </summary>
    private record AccentColors(string Fill, string Bg, string Border, string Text);

    /// <summary>
    /// One selectable effect: Value is the string written to VideoEffectSegment.Effect, LabelKey is
    /// looked up in L10n for the pill caption, and Icon is shown before that caption.
    /// </summary>
    private readonly record struct EffectKindInfo(string Value, string LabelKey, string Icon);

    /// <summary>
    /// Array order is the order of the effect pills on every card; each Value must match a name
    /// tested by IsSlowOrFast or IsReverse, ignoring case, for the choice to affect the rail and
    /// the estimate.
    /// </summary>
    private static readonly EffectKindInfo[] _effectKinds =
    [
        new("Slow", "VideoEffectsEffectSlow", "🐢"),
        new("Fast", "VideoEffectsEffectFast", "⚡"),
        new("Reverse", "VideoEffectsEffectReverse", "⏪"),
    ];

    // ── Parameters ───────────────────────────────────────────────────────
    /// <summary>Total duration of the clip (seconds).</summary>
    [Parameter] public double ClipDuration { get; set; }
    /// <summary>
    /// The component only reads this list; handlers work on copies and hand them to
    /// SegmentsChanged, so a parent that does not re-assign this parameter leaves the view
    /// unchanged. Code that reads it through SafeSegments treats null as empty.
    /// </summary>
    [Parameter] public List<VideoEffectSegment> Segments { get; set; } = new();
    /// <summary>
    /// Receives a fresh list on every edit: add, remove, drag, rail click, typed time, effect
    /// change or factor change.
    /// </summary>
    [Parameter] public EventCallback<List<VideoEffectSegment>> SegmentsChanged { get; set; }

    // ── Services ─────────────────────────────────────────────────────────
    [Inject] SettingsL10n L10n { get; set; } = default!;
    /// <summary>
    /// Used to install the rail-measuring helper and then to call it.
    /// </summary>
    [Inject] IJSRuntime JS { get; set; } = default!;

    // ── Track geometry ───────────────────────────────────────────────────
    private double TrackMax => Math.Max(ClipDuration, 0.1);
    /// <summary>
    /// Rail left edge in CSS pixels as last measured by RefreshTrackRectAsync; it stays 0 until the
    /// first thumb press or rail click.
    /// </summary>
    private double _trackLeft;
    /// <summary>
    /// Rail width in CSS pixels; while it is 0, XToSeconds returns 0 for any pointer position.
    /// </summary>
    private double _trackWidth;
    /// <summary>
    /// Snap grid in seconds for pointer positions, and also the minimum length ClampSegment
    /// restores when End would not be after Start.
    /// </summary>
    private const double Step = 0.25;
    /// <summary>
    /// Unique per instance, so the JavaScript helper measures this component's rail even when
    /// several timelines share a page.
    /// </summary>
    private readonly string _railId = "glambot-tl-" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Index into Segments of the segment being dragged, or -1 when no drag is active;
    /// BuildRenderTree shows the drag layer only while it is 0 or more.
    /// </summary>
    private int _dragSegIdx = -1;
    /// <summary>
    /// Which thumb is being dragged: 0 moves Start, and any other value moves End.
    /// </summary>
    private int _dragEdge = -1;
    /// <summary>
    /// Formats CSS numbers with a dot and at most three decimals whatever the UI culture, e.g. 12.5
    /// gives "12.5" and 33.33333 gives "33.333".
    /// </summary>
    private string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Recomputed on every read from ClipDuration and the current Segments.
    /// </summary>
    private double EstimatedOutputDuration => EstimateOutput(ClipDuration, Segments);

    // Typed result of the track-rect JS helper (left/width in CSS pixels).
    private sealed class TrackRectJs
    {
        /// <summary>
        /// Property names are the same as the keys of the object the helper returns, {left, width}.
        /// </summary>
        public double left { get; set; }
        public double width { get; set; }
    }

    // ── Markup ───────────────────────────────────────────────────────────
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position, as Blazor's diffing expects, so helpers
        // called in loops reuse theirs for every item.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "glambot-timeline");
        RenderSummaryChips(builder);
        RenderTrack(builder);
        RenderRuler(builder);
        RenderSegmentList(builder);
        builder.CloseElement();

        // The drag layer is a sibling placed after the timeline element, and it exists only
        // between a thumb press and pointerup or pointercancel.
        if (_dragSegIdx >= 0)
        {
            RenderDragLayer(builder);
        }
    }

    private void RenderSummaryChips(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "glambot-tl-chips");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "glambot-tl-chip glambot-tl-chip-purple");
        builder.AddMarkupContent(14, "<span class=\"glambot-tl-dot\"></span> ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "glambot-tl-chip-label");
        builder.AddContent(17, L10n["GlambotTimelineClipEnd"]);
        builder.CloseElement();
        builder.AddMarkupContent(18, " ");
        builder.OpenElement(19, "strong");
        builder.AddAttribute(20, "class", "glambot-tl-chip-val");
        // The clip length is truncated to whole seconds, e.g. 9.8 shows as 9s.
        builder.AddContent(21, (int)ClipDuration);
        builder.AddContent(22, "s");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(23, " ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "glambot-tl-chip glambot-tl-chip-success");
        builder.AddMarkupContent(26, "<svg class=\"glambot-tl-chip-icon\" viewBox=\"0 0 14 14\" fill=\"currentColor\"><path d=\"M7.5 1L3 7.5h4L5.5 13 12 6h-4.5z\"></path></svg> ");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "glambot-tl-chip-label");
        builder.AddContent(29, L10n["GlambotEstimatedOutputApprox"]);
        builder.CloseElement();
        builder.AddMarkupContent(30, " ");
        builder.OpenElement(31, "strong");
        builder.AddAttribute(32, "class", "glambot-tl-chip-val");
        builder.AddContent(33, "~");
        // The estimate keeps up to two decimals, e.g. 12.5 shows as ~12.5s and 12.333 as ~12.33s.
        builder.AddContent(34, EstimatedOutputDuration.ToString("0.##", CultureInfo.InvariantCulture));
        builder.AddContent(35, "s");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderTrack(RenderTreeBuilder builder)
    {
        // When a Reverse segment overlaps a Slow or Fast one, the wrapper gets the dual class,
        // Reverse blocks move to a second lane, and Reverse thumbs go to the second thumb row.
        // Otherwise Reverse blocks are drawn as overlays on the single lane.
        var dual = HasReverseOverlap;

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "glambot-tl-wrap " + (dual ? "glambot-tl-wrap-dual" : ""));

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "id", _railId);
        builder.AddAttribute(104, "class", "glambot-tl-track");
        // Clicks on the rail go to OnRailClick; thumbs are emitted after the rail element closes,
        // so pressing a thumb does not reach this handler.
        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRailClick));

        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "glambot-tl-lane");
        // The speed lane is a flex row whose blocks, gaps and Slow/Fast segments alike, add up
        // across the clip, so each block's width alone places it.
        foreach (var block in BuildSpeedRailBlocks())
        {
            RenderLaneBlock(builder, block);
        }

        builder.CloseElement();

        if (dual)
        {
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "glambot-tl-lane glambot-tl-lane-rev");
            foreach (var block in BuildReverseRailBlocks())
            {
                RenderLaneBlock(builder, block);
            }

            builder.CloseElement();
        }
        else
        {
            foreach (var block in BuildReverseRailBlocks())
            {
                // Gap filler blocks carry index -1 and are not drawn here, because each overlay is
                // placed by its own LeftPct rather than by flex flow.
                if (block.SegIndex < 0)
                {
                    continue;
                }

                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "glambot-tl-seg-abs " + block.CssClass);
                // LeftPct is the running sum of widths before the block in the reverse group's
                // walk, so the overlay lands where that flex block would have been.
                builder.AddAttribute(112, "style", "left:" + F(block.LeftPct) + "%;width:" + F(block.WidthPct) + "%" + StyleSuffix(block.InlineStyle));
                RenderSegmentLabel(builder, block.SegIndex);
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // Thumbs are sorted by start for document order only; each thumb still carries its own
        // segment object, which OnThumbDown maps back to an index.
        foreach (var seg in SafeSegments.OrderBy(s => s.Start).ToList())
        {
            var thumbCss = ThumbCssFor(seg.Effect);
            // The second thumb row is used only in dual mode, and only for Reverse segments.
            var rowCss = dual && IsReverse(seg.Effect) ? "glambot-tl-thumb-row2" : "glambot-tl-thumb-row1";
            var icon = ThumbSvgFor(seg.Effect);
            // Edge 0 is the start handle and edge 1 the end handle, each placed at its time as a
            // percentage of TrackMax.
            RenderThumb(builder, seg, 0, seg.Start, thumbCss, rowCss, icon);
            RenderThumb(builder, seg, 1, seg.End, thumbCss, rowCss, icon);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Appends an extra inline style after the positional one, or nothing when there is none.
    /// </summary>
    private static string StyleSuffix(string? inlineStyle) =>
        string.IsNullOrEmpty(inlineStyle) ? "" : ";" + inlineStyle;

    private void RenderLaneBlock(RenderTreeBuilder builder, RailBlock block)
    {
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "glambot-tl-seg " + block.CssClass);
        // The flex basis is fixed at the block's percentage with no grow or shrink, so widths
        // match the time spans exactly.
        builder.AddAttribute(122, "style", "flex: 0 0 " + F(block.WidthPct) + "%" + StyleSuffix(block.InlineStyle));
        // Only segment blocks get a number label; gap fillers, with index -1, stay empty.
        if (block.SegIndex >= 0)
        {
            RenderSegmentLabel(builder, block.SegIndex);
        }

        builder.CloseElement();
    }

    private static void RenderSegmentLabel(RenderTreeBuilder builder, int segIndex)
    {
        builder.OpenElement(125, "span");
        builder.AddAttribute(126, "class", "glambot-tl-seg-label");
        // Shows the one-based position in Segments, which is the same number as the matching card
        // in the list below.
        builder.AddContent(127, segIndex + 1);
        builder.CloseElement();
    }

    private void RenderThumb(RenderTreeBuilder builder, VideoEffectSegment seg, int edge, double position, string thumbCss, string rowCss, string icon)
    {
        builder.OpenElement(130, "button");
        builder.AddAttribute(131, "type", "button");
        builder.AddAttribute(132, "class", "glambot-tl-thumb " + thumbCss + " " + rowCss);
        // Pct clamps to 0..100, so a time outside the clip pins the handle to the rail's edge.
        builder.AddAttribute(133, "style", "left: " + F(Pct(position)) + "%");
        // The lambda captures this thumb's segment object and edge; the next attribute suppresses
        // pointerdown's default action.
        builder.AddAttribute(134, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, () => OnThumbDown(seg, edge)));
        builder.AddEventPreventDefaultAttribute(135, "onpointerdown", true);
        // The icon is inserted as raw SVG markup; an unknown effect yields an empty string and so
        // an empty button.
        builder.AddContent(136, (MarkupString)icon);
        builder.CloseElement();
    }

    private void RenderRuler(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "glambot-tl-ruler");
        builder.AddMarkupContent(202, "<span>0</span> ");
        // Marks are whole seconds truncated from thirds of the clip, e.g. a 10 s clip shows 0, 3s,
        // 6s and 10s.
        RenderRulerMark(builder, (int)(ClipDuration / 3d));
        builder.AddMarkupContent(203, " ");
        RenderRulerMark(builder, (int)(ClipDuration * 2d / 3d));
        builder.AddMarkupContent(204, " ");
        RenderRulerMark(builder, (int)ClipDuration);
        builder.CloseElement();
    }

    private static void RenderRulerMark(RenderTreeBuilder builder, int seconds)
    {
        builder.OpenElement(210, "span");
        builder.AddContent(211, seconds);
        builder.AddContent(212, "s");
        builder.CloseElement();
    }

    private void RenderSegmentList(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "ve-segment-list");

        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "ve-segment-header");
        builder.OpenElement(304, "span");
        builder.AddAttribute(305, "class", "ve-segment-title");
        builder.AddContent(306, L10n["VideoEffectsSegmentsTitle"]);
        builder.CloseElement();
        builder.AddMarkupContent(307, " ");
        builder.OpenElement(308, "button");
        builder.AddAttribute(309, "type", "button");
        builder.AddAttribute(310, "class", "btn btn-purple-outline btn-sm");
        builder.AddAttribute(311, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSegmentAsync));
        builder.AddMarkupContent(312, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\"><line x1=\"12\" y1=\"5\" x2=\"12\" y2=\"19\"></line><line x1=\"5\" y1=\"12\" x2=\"19\" y2=\"12\"></line></svg> ");
        builder.AddContent(313, L10n["VideoEffectsAddSegment"]);
        builder.CloseElement();
        builder.CloseElement();

        // Cards follow list order, not time order, so their numbers match the rail labels, which
        // use the same index.
        for (var idx = 0; idx < Segments.Count; idx++)
        {
            RenderSegmentCard(builder, idx);
        }

        // With no segments, a clickable placeholder also calls AddSegmentAsync.
        if (Segments.Count == 0)
        {
            builder.OpenElement(320, "div");
            builder.AddAttribute(321, "class", "ve-empty");
            builder.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSegmentAsync));
            builder.AddAttribute(323, "style", "cursor:pointer");
            builder.AddMarkupContent(324, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" opacity=\"0.4\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"16\"></line><line x1=\"8\" y1=\"12\" x2=\"16\" y2=\"12\"></line></svg> ");
            builder.OpenElement(325, "span");
            builder.AddContent(326, L10n["VideoEffectsAddSegment"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderSegmentCard(RenderTreeBuilder builder, int idx)
    {
        // idx is a parameter, so every closure below captures this card's own index; each handler
        // checks it against the cloned list before using it.
        var seg = Segments[idx];
        // The card outline and badge use the current effect's accent; unknown effects get the Slow
        // colors.
        var accent = AccentFor(seg.Effect);

        builder.OpenElement(330, "div");
        builder.AddAttribute(331, "class", "ve-card");
        builder.AddAttribute(332, "style", "border-color: " + accent.Border);

        builder.OpenElement(333, "div");
        builder.AddAttribute(334, "class", "ve-card-top");
        builder.OpenElement(335, "span");
        builder.AddAttribute(336, "class", "ve-card-num");
        builder.AddAttribute(337, "style", "background: " + accent.Bg + "; color: " + accent.Text + "; border-color: " + accent.Border);
        builder.AddContent(338, idx + 1);
        builder.CloseElement();
        builder.AddMarkupContent(339, " ");

        builder.OpenElement(340, "div");
        builder.AddAttribute(341, "class", "ve-effect-pills");
        foreach (var kind in _effectKinds)
        {
            var kindAccent = AccentFor(kind.Value);
            // The comparison ignores case, so an Effect stored as "slow" still lights the Slow
            // pill.
            var active = string.Equals(seg.Effect, kind.Value, StringComparison.OrdinalIgnoreCase);
            builder.OpenElement(342, "button");
            builder.AddAttribute(343, "type", "button");
            builder.AddAttribute(344, "class", "ve-pill " + (active ? "ve-pill-active" : ""));
            builder.AddAttribute(345, "style", active
                ? "background:" + kindAccent.Fill + ";color:#fff;border-color:" + kindAccent.Fill
                : $"color:{kindAccent.Fill};border-color:{kindAccent.Border};background:transparent");
            // Switching effect goes through OnEffectChangedAsync, which can move the segment
            // between the speed and reverse groups.
            builder.AddAttribute(346, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEffectChangedAsync(idx, kind.Value)));
            builder.AddContent(347, kind.Icon);
            builder.AddMarkupContent(348, " ");
            builder.AddContent(349, L10n[kind.LabelKey]);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(350, " ");

        builder.OpenElement(351, "button");
        builder.AddAttribute(352, "type", "button");
        builder.AddAttribute(353, "class", "ve-remove-btn");
        builder.AddAttribute(354, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAtAsync(idx)));
        builder.AddAttribute(355, "title", L10n["VideoEffectsRemove"]);
        builder.AddMarkupContent(356, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(357, "div");
        builder.AddAttribute(358, "class", "ve-card-body");
        RenderTimeInput(builder, "VideoEffectsStartSec", seg.Start, e => OnStartChangedAsync(idx, e));
        RenderTimeInput(builder, "VideoEffectsEndSec", seg.End, e => OnEndChangedAsync(idx, e));

        // Factor buttons appear only for Slow and Fast; Reverse has no factor and shows a hint
        // instead.
        if (IsSlowOrFast(seg.Effect))
        {
            builder.OpenElement(359, "div");
            builder.AddAttribute(360, "class", "ve-factor-group");
            builder.OpenElement(361, "label");
            builder.AddAttribute(362, "class", "ve-mini-label");
            builder.AddContent(363, L10n["VideoEffectsFactor"]);
            builder.CloseElement();
            builder.AddMarkupContent(364, " ");
            builder.OpenElement(365, "div");
            builder.AddAttribute(366, "class", "ve-factor-row");
            foreach (var factor in new[] { 2, 4, 8 })
            {
                // A stored factor other than 2, 4 or 8 lights no button, although the estimate and
                // the rail colors treat it as 4.
                var active = seg.Factor == factor;
                builder.OpenElement(367, "button");
                builder.AddAttribute(368, "type", "button");
                builder.AddAttribute(369, "class", "ve-factor-btn " + (active ? "ve-factor-active" : ""));
                builder.AddAttribute(370, "style", active
                    ? "background:" + accent.Fill + ";color:#fff;border-color:" + accent.Fill
                    : "color:" + accent.Fill + ";border-color:" + accent.Border);
                builder.AddAttribute(371, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFactorAsync(idx, factor)));
                builder.AddContent(372, factor);
                builder.AddContent(373, "×");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        if (IsReverse(seg.Effect))
        {
            builder.OpenElement(374, "p");
            builder.AddAttribute(375, "class", "ve-hint");
            builder.AddContent(376, L10n["VideoEffectsReverseHint"]);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTimeInput(RenderTreeBuilder builder, string labelKey, double value, Func<ChangeEventArgs, Task> onChange)
    {
        builder.OpenElement(380, "div");
        builder.AddAttribute(381, "class", "ve-time-group");
        builder.OpenElement(382, "label");
        builder.AddAttribute(383, "class", "ve-mini-label");
        builder.AddContent(384, L10n[labelKey]);
        builder.CloseElement();
        builder.AddMarkupContent(385, " ");
        builder.OpenElement(386, "input");
        builder.AddAttribute(387, "type", "number");
        builder.AddAttribute(388, "class", "ve-time-input");
        // step, min and max only guide the browser's input; the value the handler receives is
        // still limited by ClampSegment.
        builder.AddAttribute(389, "step", "0.25");
        builder.AddAttribute(390, "min", "0");
        builder.AddAttribute(391, "max", ClipDuration.ToString(CultureInfo.InvariantCulture));
        // Invariant culture keeps the decimal point that both the number input and the
        // InvariantCulture parse in the handlers expect.
        builder.AddAttribute(392, "value", value.ToString(CultureInfo.InvariantCulture));
        // onchange fires when the user commits the value rather than on every keystroke, so each
        // commit produces one SegmentsChanged call.
        builder.AddAttribute(393, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDragLayer(RenderTreeBuilder builder)
    {
        builder.OpenElement(500, "div");
        builder.AddAttribute(501, "class", "glambot-timeline-drag-layer");
        // Moves update the dragged edge continuously; up and cancel both end the drag through
        // OnDragLayerUp.
        builder.AddAttribute(502, "onpointermove", EventCallback.Factory.Create<PointerEventArgs>(this, OnDragLayerMove));
        builder.AddAttribute(503, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnDragLayerUp));
        builder.AddAttribute(504, "onpointercancel", EventCallback.Factory.Create<PointerEventArgs>(this, OnDragLayerUp));
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Installs the measuring function on window once, and the || keeps any existing
            // definition. A missing element yields left 0 and width 1, and a real width is floored
            // at 1, so later division by the width stays finite.
            await JS.InvokeVoidAsync("eval",
                "window.__glambotTl=window.__glambotTl||function(id){var e=document.getElementById(id);if(!e)return{left:0,width:1};var r=e.getBoundingClientRect();return{left:r.left,width:Math.max(r.width,1)};};");
        }
    }

    private async Task RefreshTrackRectAsync()
    {
        // The rail is measured at the start of each press or click rather than cached from first
        // render, so scrolling or resizing between interactions is taken into account; it is not
        // re-measured during a drag.
        var r = await JS.InvokeAsync<TrackRectJs>("__glambotTl", _railId);
        _trackLeft = r.left;
        _trackWidth = r.width;
    }

    /// <summary>
    /// Converts seconds to a 0..100 percentage of TrackMax, e.g. 2.5 s on a 10 s clip gives 25;
    /// TrackMax is floored at 0.1, so the division never divides by zero.
    /// </summary>
    private double Pct(double value) => TrackMax <= 0 ? 0 : Math.Clamp(value / TrackMax * 100, 0, 100);

    // Maps a pointer X position to a time on the track: ratio = (clientX - trackLeft) / trackWidth, snapped to Step.
    private double XToSeconds(double clientX) =>
        _trackWidth <= 0 ? 0 : Snap(Math.Clamp((clientX - _trackLeft) / _trackWidth * TrackMax, 0, TrackMax));

    /// <summary>
    /// Rounds to the nearest quarter second using Math.Round's default banker's rounding, e.g.
    /// 5.325 is 21.3 steps, which rounds to 21 and returns 5.25; an exact tie such as 0.125, which
    /// is 0.5 steps, goes to the even step 0.
    /// </summary>
    private static double Snap(double v) => Math.Round(v / Step) * Step;

    private async Task OnThumbDown(VideoEffectSegment seg, int edge)
    {
        // The rail is measured before the drag state is set, so the first pointermove already maps
        // X against the current rail.
        await RefreshTrackRectAsync();
        // If the segment object is no longer in Segments, the index is -1 and no drag layer
        // appears.
        _dragSegIdx = FindSegmentIndex(seg);
        _dragEdge = edge;
    }

    // Plain click (not a drag): moves whichever thumb is closest to the clicked position - start or end - on the track.
    private async Task OnRailClick(MouseEventArgs e)
    {
        await RefreshTrackRectAsync();
        // Example: rail left 100 px, width 400 px, a 10 s clip and a click at x 313 give (213 /
        // 400) × 10 = 5.325 s, which snaps to 5.25.
        var seconds = XToSeconds(e.ClientX);
        var bestDist = double.MaxValue;
        var bestSegIdx = -1;
        var bestEdge = -1;
        // Start is tested before End and both tests use strict less-than, so on equal distances
        // the first segment in list order and its start edge win. For example, with segments [1,3]
        // and [5,8], a click at 4 moves the first segment's End to 4.
        for (var i = 0; i < SafeSegments.Count; i++)
        {
            double sDist = Math.Abs(seconds - SafeSegments[i].Start);
            double eDist = Math.Abs(seconds - SafeSegments[i].End);
            if (sDist < bestDist)
            {
                bestDist = sDist;
                bestSegIdx = i;
                bestEdge = 0;
            }

            if (eDist < bestDist)
            {
                bestDist = eDist;
                bestSegIdx = i;
                bestEdge = 1;
            }
        }

        // With no segments nothing changes and no event fires.
        if (bestSegIdx >= 0)
        {
            // The clone keeps list order, so bestSegIdx found on SafeSegments addresses the same
            // segment in the copy.
            var list = CloneList();
            if (bestEdge == 0)
            {
                list[bestSegIdx].Start = seconds;
            }
            else
            {
                list[bestSegIdx].End = seconds;
            }

            // Clamping can move the clicked edge again, for example onto a neighbour's boundary.
            ClampSegment(list, bestSegIdx);
            await SegmentsChanged.InvokeAsync(list);
        }
    }

    private async Task OnDragLayerMove(PointerEventArgs e)
    {
        // Ignores moves that arrive after the drag has ended.
        if (_dragSegIdx < 0)
        {
            return;
        }

        // Uses the rail rectangle measured at pointerdown.
        var seconds = XToSeconds(e.ClientX);
        var list = CloneList();
        // Guards against the list having shrunk since the press.
        if (_dragSegIdx >= list.Count)
        {
            return;
        }

        if (_dragEdge == 0)
        {
            list[_dragSegIdx].Start = seconds;
        }
        else
        {
            list[_dragSegIdx].End = seconds;
        }

        ClampSegment(list, _dragSegIdx);
        // Each move sends a complete new list; the thumb moves only when the parent's re-render
        // supplies it.
        await SegmentsChanged.InvokeAsync(list);
    }

    private void OnDragLayerUp()
    {
        // Resetting the index removes the drag layer on the next render.
        _dragSegIdx = -1;
        _dragEdge = -1;
    }

    // ── Timeline thumbs (draggable start/end handles on the top track bar) ─
    private List<VideoEffectSegment> SafeSegments => Segments ?? new();

    /// <summary>
    /// Recomputed on every access; RenderTrack reads it once per render.
    /// </summary>
    private bool HasReverseOverlap => CheckReverseOverlapsSpeed();

    private static string ThumbSvgFor(string effect)
    {
        // Effect names are trimmed and compared ignoring case, and null counts as empty.
        var e = (effect ?? "").Trim();
        const string turtle = "<svg class='glambot-tl-thumb-icon' viewBox='0 0 16 16' fill='none' stroke='#fff' stroke-width='2' stroke-linecap='round'><line x1='5' y1='4' x2='5' y2='12'/><line x1='8' y1='5' x2='8' y2='11'/><line x1='11' y1='4' x2='11' y2='12'/></svg>";
        const string fast = "<svg class='glambot-tl-thumb-icon' viewBox='0 0 16 16' fill='none' stroke='#fff' stroke-width='2' stroke-linecap='round'><polyline points='4,4 9,8 4,12'/><polyline points='9,4 14,8 9,12'/></svg>";
        const string rev = "<svg class='glambot-tl-thumb-icon' viewBox='0 0 16 16' fill='none' stroke='#fff' stroke-width='2' stroke-linecap='round'><polyline points='12,4 7,8 12,12'/><polyline points='7,4 2,8 7,12'/></svg>";
        // Unknown names give an empty string, so the thumb button renders without an icon.
        return e.Equals("Slow", StringComparison.OrdinalIgnoreCase) ? turtle :
            e.Equals("Fast", StringComparison.OrdinalIgnoreCase) ? fast :
            e.Equals("Reverse", StringComparison.OrdinalIgnoreCase) ? rev : "";
    }

    private static AccentColors AccentFor(string effect)
    {
        var e = (effect ?? "").Trim();
        // Fast and Reverse have their own colors; Slow and any other name share the default set.
        return e.Equals("Fast", StringComparison.OrdinalIgnoreCase) ? new AccentColors("#3b82f6", "rgba(59,130,246,0.10)", "rgba(59,130,246,0.30)", "#2563eb") :
            e.Equals("Reverse", StringComparison.OrdinalIgnoreCase) ? new AccentColors("#ef4444", "rgba(239,68,68,0.10)", "rgba(239,68,68,0.30)", "#dc2626") :
            new AccentColors("#f59e0b", "rgba(245,158,11,0.10)", "rgba(245,158,11,0.30)", "#d97706");
    }
    // Identity lookup: the index of this exact segment object in the current list.
    private int FindSegmentIndex(VideoEffectSegment seg)
    {
        // Uses reference equality, not field equality, so two segments with identical fields are
        // never confused. It returns -1 for an object that is not in the current list, such as one
        // from a list the parent has since replaced.
        for (var i = 0; i < SafeSegments.Count; i++)
        {
            if (ReferenceEquals(SafeSegments[i], seg))
            {
                return i;
            }
        }

        return -1;
    }

    private static string ThumbCssFor(string effect)
    {
        var e = (effect ?? "").Trim();
        // Anything that is not Fast or Reverse, unknown names included, gets the Slow thumb class.
        return e.Equals("Fast", StringComparison.OrdinalIgnoreCase) ? "glambot-tl-thumb-fast" :
            e.Equals("Reverse", StringComparison.OrdinalIgnoreCase) ? "glambot-tl-thumb-reverse" : "glambot-tl-thumb-slow";
    }

    /// <summary>
    /// Trims, treats null as empty and ignores case; any other name, Reverse included, gives false.
    /// </summary>
    private static bool IsSlowOrFast(string effect) =>
        (effect ?? "").Trim() is var e &&
        (e.Equals("Slow", StringComparison.OrdinalIgnoreCase) || e.Equals("Fast", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Trims, treats null as empty and ignores case.
    /// </summary>
    private static bool IsReverse(string effect) =>
        (effect ?? "").Trim().Equals("Reverse", StringComparison.OrdinalIgnoreCase);
    private static double EstimateOutput(double clipDur, List<VideoEffectSegment> segs)
    {
        // With no segments the clip plays unchanged, floored at 0.1 s.
        if (segs == null || segs.Count == 0)
        {
            return Math.Max(0.1, clipDur);
        }

        // Only Slow/Fast segments change the speed; Reverse segments just split the timeline into ranges.
        var speedSegs = segs.Where(s => IsSlowOrFast(s.Effect)).ToList();
        // Reverse segments are sorted by Start so the cursor walk below moves left to right.
        var reverseSegs = segs.Where(s => IsReverse(s.Effect)).OrderBy(s => s.Start).ToList();

        if (reverseSegs.Count == 0)
        {
            // No Reverse segment: the whole clip is one range, speed multipliers applied inline.
            return Math.Max(0.1, EffectiveDuration(0, clipDur, speedSegs));
        }

        // Split the timeline at every Reverse segment boundary and sum the effective duration of each range.
        var ranges = new List<(double Start, double End)>();
        // cursor marks where the previous range ended; the gap before each Reverse segment becomes
        // its own range.
        var cursor = 0.0;
        foreach (var rv in reverseSegs)
        {
            // Reverse bounds are clamped to the clip, and a segment left with no length is
            // skipped.
            var rs = Math.Clamp(rv.Start, 0.0, clipDur);
            var re = Math.Clamp(rv.End, 0.0, clipDur);
            if (re <= rs)
            {
                continue;
            }

            if (rs > cursor)
            {
                ranges.Add((cursor, rs));
            }

            ranges.Add((rs, re));
            cursor = re;
        }

        // The tail after the last Reverse segment becomes the final range.
        if (cursor < clipDur)
        {
            ranges.Add((cursor, clipDur));
        }

        // Example for a 10 s clip with Slow 2× on [2,4] and Reverse on [5,7]: ranges [0,5], [5,7]
        // and [7,10] give 7 + 2 + 3 = 12 s. That equals the total without the Reverse segment,
        // because no factor is applied for Reverse.
        double totalOut = 0;
        foreach (var (rawStart, rawEnd) in ranges)
        {
            var rangeStart = Math.Min(rawStart, rawEnd);
            var rangeEnd = Math.Max(rawStart, rawEnd);

            totalOut += EffectiveDuration(rangeStart, rangeEnd, speedSegs);
        }

        // The sum is floored at 0.1 s.
        return Math.Max(0.1, totalOut);
    }

    private static double EffectiveDuration(double rangeStart, double rangeEnd, List<VideoEffectSegment> speeds)
    {
        // Empty or inverted ranges contribute nothing.
        if (rangeEnd <= rangeStart)
        {
            return 0;
        }

        // Piecewise-constant speed formula: split [rangeStart, rangeEnd] at every speed-segment boundary that falls
        // inside it, then scale each piece by the first covering segment's factor: Slow multiplies, Fast divides.
        var cuts = new SortedSet<double> { rangeStart, rangeEnd };
        // Speed segments outside the range clamp to one of its ends, which the set already holds,
        // so they add no cut.
        foreach (var s in speeds)
        {
            var sb = Math.Clamp(s.Start, rangeStart, rangeEnd);
            var eb = Math.Clamp(s.End, rangeStart, rangeEnd);
            cuts.Add(sb);
            cuts.Add(eb);
        }

        // SortedSet keeps the cuts ascending and free of duplicates, so each consecutive pair is
        // one piece.
        var cutList = cuts.ToList();

        double total = 0;
        for (int i = 0; i < cutList.Count - 1; i++)
        {
            var a = cutList[i];
            var b = cutList[i + 1];
            var slice = b - a;
            if (slice <= 0)
            {
                continue;
            }

            // A piece not covered by any speed segment keeps factor 1.
            var factor = 1.0;
            foreach (var s in speeds)
            {
                // A segment counts only when it spans the whole piece; since the cuts include
                // every boundary, each piece lies either fully inside a segment or fully outside
                // it.
                if (s.Start <= a && s.End >= b)
                {
                    var name = (s.Effect ?? "").Trim();
                    // Factors other than 2, 4 and 8 count as 4, the same rule RailStyleFor uses.
                    var f = s.Factor is 2 or 4 or 8 ? s.Factor : 4;
                    if (name.Equals("Slow", StringComparison.OrdinalIgnoreCase))
                    {
                        factor = f; // Slow: duration * factor
                        // Stopping at the first covering segment in list order decides the piece
                        // if speed segments overlap.
                        break;
                    }

                    if (name.Equals("Fast", StringComparison.OrdinalIgnoreCase))
                    {
                        factor = 1.0 / f; // Fast: duration / factor
                        break;
                    }
                }
            }

            // For example, a 3 s piece under Fast 4× adds 0.75 s, and under Slow 2× it adds 6 s.
            total += slice * factor;
        }

        return total;
    }
    // ── Track visuals ─────────────────────────────────────────────────────
    // Speed (Slow/Fast) and Reverse segments are laid out as separate block lists so each group can be drawn
    // on its own lane.
    private IEnumerable<RailBlock> BuildSpeedRailBlocks() => BuildRailBlocksForGroup(SafeSegments.Where(s => IsSlowOrFast(s.Effect)).ToList());

    /// <summary>
    /// Reverse blocks use the same walk, so the reverse group gets its own gap fillers and its own
    /// cumulative LeftPct values.
    /// </summary>
    private IEnumerable<RailBlock> BuildReverseRailBlocks() => BuildRailBlocksForGroup(SafeSegments.Where(s => IsReverse(s.Effect)).ToList());

    /// <summary>
    /// Lazy iterator: the walk reruns each time the result is enumerated, reading the current
    /// Segments and ClipDuration.
    /// </summary>
    private IEnumerable<RailBlock> BuildRailBlocksForGroup(List<VideoEffectSegment> group)
    {
        // Widths are percentages of TrackMax while positions are clamped to ClipDuration; the two
        // differ only when ClipDuration is below 0.1.
        var max = TrackMax;
        // Walking in start order with a cursor yields gap, segment, gap and so on. For example, a
        // 10 s clip with Slow [2,4] and Fast [6,7] yields normal 20%, Slow 20%, normal 20%, Fast
        // 10% and normal 30%, with LeftPct 0, 20, 40, 60 and 70.
        var sortedSegs = group.OrderBy(s => s.Start).ToList();
        var cursor = 0.0;
        var cumLeft = 0.0;
        foreach (var seg in sortedSegs)
        {
            // Defensive swap: ignore any field edit briefly writing End < Start mid-edit instead of rendering a negative width
            var a = Math.Clamp(seg.Start, 0, ClipDuration);
            var b = Math.Clamp(seg.End, 0, ClipDuration);
            if (b < a)
            {
                (a, b) = (b, a);
            }

            // Time between the cursor and this segment's start becomes a filler block with index
            // -1.
            if (a > cursor)
            {
                double w;
                w = (a - cursor) / max * 100.0;
                if (w > 0)
                {
                    yield return new("glambot-tl-normal", w, null, -1, cumLeft);
                    cumLeft += w;
                }

                cursor = a;
            }

            // Only the part past the cursor is drawn. Where two segments of the group overlap, the
            // later-starting one shows only its remainder, and a segment lying wholly inside
            // another yields no block and no label.
            if (b > cursor)
            {
                double w;
                w = (b - cursor) / max * 100.0;
                if (w > 0)
                {
                    // The index into Segments is used for the label, so the label matches the card
                    // number.
                    var segIdx = FindSegmentIndex(seg);
                    var (cssClass, inlineStyle) = RailStyleFor(seg.Effect, seg.Factor);
                    yield return new(cssClass, w, inlineStyle, segIdx, cumLeft);
                    cumLeft += w;
                }

                cursor = b;
            }
        }

        // The rest of the clip is filled so the flex lane covers the full length.
        if (cursor < ClipDuration)
        {
            double w;
            w = (ClipDuration - cursor) / max * 100.0;
            if (w > 0)
            {
                yield return new("glambot-tl-normal", w, null, -1, cumLeft);
            }
        }
    }

    // Factor-scaled colors - more intense for higher speed factors (2x/4x/8x).
    private static (string CssClass, string? InlineStyle) RailStyleFor(string effect, int factor)
    {
        var name = (effect ?? "").Trim();
        // Factors other than 2, 4 and 8 are styled as 4×.
        var f = factor is 2 or 4 or 8 ? factor : 4;
        if (name.Equals("Slow", StringComparison.OrdinalIgnoreCase))
        {
            // Opacity grows with the factor: 2× gives 0.50, 4× gives 0.75 and 8× gives 0.95.
            var intensity = f switch { 8 => "0.95", 4 => "0.75", _ => "0.50" };
            return ("glambot-tl-seg", $"background: linear-gradient(to bottom, rgba(252,211,77,{intensity}) 0%, rgba(245,158,11,{intensity}) 100%); box-shadow: inset 0 0 0 1px rgba(247,144,9,0.3);");
        }

        if (name.Equals("Fast", StringComparison.OrdinalIgnoreCase))
        {
            var intensity = f switch { 8 => "0.95", 4 => "0.75", _ => "0.50" };
            return ("glambot-tl-seg", $"background: linear-gradient(to bottom, rgba(147,197,253,{intensity}) 0%, rgba(59,130,246,{intensity}) 100%); box-shadow: inset 0 0 0 1px rgba(59,130,246,0.35);");
        }

        if (name.Equals("Reverse", StringComparison.OrdinalIgnoreCase))
        {
            return ("glambot-tl-seg", "background: linear-gradient(to bottom, #fca5a5 0%, #ef4444 100%); box-shadow: inset 0 0 0 1px rgba(239,68,68,0.35);");
        }

        return ("glambot-tl-slow", null);
    }

    /// <summary>
    /// One rail block: CssClass and InlineStyle style it, WidthPct is its span as a percentage of
    /// TrackMax, SegIndex is its index in Segments or -1 for a gap, and LeftPct is the sum of the
    /// widths before it in its group's walk.
    /// </summary>
    private readonly record struct RailBlock(
        string CssClass,
        double WidthPct,
        string? InlineStyle,
        int SegIndex,
        double LeftPct);
    // ── Segment editing ───────────────────────────────────────────────────
    /// <summary>True when at least one Reverse segment overlaps a speed (Slow/Fast) segment on the timeline.</summary>
    private bool CheckReverseOverlapsSpeed()
    {
        var reverseSegs = SafeSegments.Where(s => IsReverse(s.Effect)).ToList();
        var speedSegs = SafeSegments.Where(s => IsSlowOrFast(s.Effect)).ToList();
        // Checks every Reverse and speed pair and returns at the first overlap found.
        foreach (var rv in reverseSegs)
        {
            foreach (var sp in speedSegs)
            {
                // The strict comparisons mean touching ends do not count: Reverse [4,6] next to
                // Slow [2,4] is not an overlap, but Reverse [3,6] is.
                if (rv.Start < sp.End && rv.End > sp.Start)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private async Task AddSegmentAsync()
    {
        var list = CloneList();
        // End is capped at the clip length, but the cap is never below 1 s, so a 0.5 s clip with
        // no speed segments gets a new segment [0,1].
        var clip = Math.Max(1.0, ClipDuration);
        // New segments are Slow; they start in the first free gap between existing speed (Slow/Fast) segments
        // so they don't land on top of one.
        var start = FindFreeSpeedSlot(list);
        // The new segment is appended to the end of the list, so it becomes the highest-numbered
        // card; it is not passed through ClampSegment.
        list.Add(new VideoEffectSegment
        {
            Start = start,
            End = Math.Min(start + 1.0, clip),
            Effect = "Slow",
            Factor = 4
        });

        await SegmentsChanged.InvokeAsync(list);
    }

    private double FindFreeSpeedSlot(List<VideoEffectSegment> list)
    {
        // Only Slow and Fast segments are searched, so the new segment may share time with Reverse
        // segments.
        var speedSegs = list.Where(s => IsSlowOrFast(s.Effect)).OrderBy(s => s.Start).ToList();
        if (speedSegs.Count == 0)
        {
            // With no speed segments the new segment starts at 0.
            return 0;
        }

        double cursor = 0;
        foreach (var seg in speedSegs)
        {
            if (seg.Start - cursor >= 0.5) // smaller than half a second isn't worth filling - keep searching
            {
                return cursor;
            }

            // Max keeps the cursor from moving back when a segment ends inside an earlier one.
            cursor = Math.Max(cursor, seg.End);
        }

        // With no early gap, the start goes after the last speed end but no later than half a
        // second before the clip end. For example, a 10 s clip with Slow [0,3] and Fast [3.2,5]
        // has gaps of 0 and 0.2, both too small; the cursor ends at 5, and the result is min(5,
        // 9.5) = 5.
        return Math.Min(cursor, Math.Max(0, ClipDuration - 0.5));
    }

    private async Task RemoveAtAsync(int idx)
    {
        var list = CloneList();
        if (idx < 0 || idx >= list.Count)
        {
            return;
        }

        // Later segments shift down one index, so their card numbers and rail labels drop by one
        // on the next render.
        list.RemoveAt(idx);
        await SegmentsChanged.InvokeAsync(list);
    }

    private async Task OnFactorAsync(int idx, int factor)
    {
        var list = CloneList();
        if (idx < 0 || idx >= list.Count)
        {
            return;
        }

        var seg = list[idx];
        // Only the factor changes, so no clamping is needed; values other than 2, 4 and 8 are
        // stored as 4.
        seg.Factor = factor is 2 or 4 or 8 ? factor : 4;
        await SegmentsChanged.InvokeAsync(list);
    }

    private async Task OnEffectChangedAsync(int idx, string effect)
    {
        var list = CloneList();
        if (idx < 0 || idx >= list.Count)
        {
            return;
        }

        list[idx].Effect = effect;
        // Reverse and unrecognised names have no factor, so it resets to the 4× default, which is
        // what a later switch back to Slow or Fast shows.
        if (!IsSlowOrFast(effect))
        {
            list[idx].Factor = 4;
        }

        // Changing effect can move the segment into the other group, so overlaps are resolved
        // against its new group.
        ClampSegment(list, idx);
        await SegmentsChanged.InvokeAsync(list);
    }

    private async Task OnStartChangedAsync(int idx, ChangeEventArgs e)
    {
        var list = CloneList();
        if (idx < 0 || idx >= list.Count)
        {
            return;
        }

        // Input that does not parse as an invariant-culture number leaves Start as it was; the
        // list is still clamped and sent.
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
        {
            list[idx].Start = v;
        }

        ClampSegment(list, idx);
        await SegmentsChanged.InvokeAsync(list);
    }

    private async Task OnEndChangedAsync(int idx, ChangeEventArgs e)
    {
        var list = CloneList();
        if (idx < 0 || idx >= list.Count)
        {
            return;
        }

        // Works like OnStartChangedAsync but for End; an End typed at or before Start is pushed to
        // Start plus one step by ClampSegment.
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
        {
            list[idx].End = v;
        }

        ClampSegment(list, idx);
        await SegmentsChanged.InvokeAsync(list);
    }

    /// <summary>Deep-copies every segment so writes never bleed back into Parameter-bound state before the parent re-assigns it.</summary>
    private List<VideoEffectSegment> CloneList() => SafeSegments.Select(s => new VideoEffectSegment
    {
        Start = s.Start,
        End = s.End,
        Effect = s.Effect,
        Factor = s.Factor
    }).ToList();
    /// <summary>Keeps start/end inside the clip, guarantees a positive length, and resolves overlaps with segments of the same group.</summary>
    private void ClampSegment(List<VideoEffectSegment> list, int idx)
    {
        // Changes the segment in place inside the given list; every caller passes a list from
        // CloneList.
        var seg = list[idx];
        // Start is limited to the range 0 to ClipDuration before End is adjusted.
        if (seg.Start < 0)
        {
            seg.Start = 0;
        }

        if (seg.Start > ClipDuration)
        {
            seg.Start = ClipDuration;
        }

        // End is only capped from above here; a negative End is handled by the positive-length
        // check below.
        if (seg.End > ClipDuration)
        {
            seg.End = ClipDuration;
        }

        // When Start equals ClipDuration, the Min keeps End at ClipDuration, so the segment can
        // end up with zero length; for example, Start typed as 12 on a 10 s clip gives [10,10].
        if (seg.End <= seg.Start)
        {
            // End must stay after start: push it forward by one step.
            seg.End = Math.Min(seg.Start + Step, ClipDuration);
        }

        // The group follows the segment's current effect; Slow, Fast and unknown names all count
        // as the speed group here.
        var segIsReverse = IsReverse(seg.Effect);
        // Each other segment is checked once, in list order, against the bounds as adjusted so
        // far; an adjustment is not rechecked against segments earlier in the list.
        for (int i = 0; i < list.Count; i++)
        {
            if (i == idx)
            {
                continue;
            }

            var other = list[i];
            var otherIsReverse = IsReverse(other.Effect);
            // Track groups: speed (Slow/Fast) skip-checks only other speed segments; reverse segments only other
            // reverse segments. Cross-group overlap is allowed (offset thumbs/lanes).
            var sameGroup = (segIsReverse && otherIsReverse) || (!segIsReverse && !otherIsReverse);
            if (sameGroup && seg.Start < other.End && seg.End > other.Start)
            {
                // Either side of an overlap ends up absorbed by the other one's boundary: pick whichever side
                // collides less (shortest overlap length wins) and snap that edge flush to the other segment.
                var overlapWithPushedStart = other.End - seg.Start;
                // Example: a segment [3,6] against [5,8] gives overlaps of 8 − 3 = 5 and 6 − 5 =
                // 1, so End becomes 5, giving [3,5]. A segment [6,9] against [5,8] gives 2 and 4,
                // so Start becomes 8, giving [8,9].
                var overlapWithPulledEnd = seg.End - other.Start;

                // A tie moves Start.
                if (overlapWithPushedStart <= overlapWithPulledEnd)
                {
                    seg.Start = other.End;
                    // If pushing Start to other.End leaves no length, End goes one step later,
                    // capped at the clip end.
                    if (seg.End <= seg.Start)
                    {
                        seg.End = Math.Min(seg.Start + Step, ClipDuration);
                    }
                }
                else
                {
                    seg.End = other.Start;
                    // If pulling End back leaves no length, Start moves one step earlier, floored
                    // at 0.
                    if (seg.End <= seg.Start)
                    {
                        seg.Start = Math.Max(seg.End - Step, 0);
                    }
                }
            }
        }

        // Re-enforce positive length after the pass above, in case the snapping left start == end itself.
        if (seg.End <= seg.Start)
        {
            seg.End = Math.Min(seg.Start + Step, ClipDuration);
        }
    }

    /// <summary>
    /// Blazor assigns parameters and injected services after construction, so they are not yet set
    /// here.
    /// </summary>
    public VideoEffectsTimeline()
    {
    }
}
