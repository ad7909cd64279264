/*
 * Edits a robot movement table in a hand-built Blazor render tree and, where the robotics service
 * allows it, drives the arm's joints live. The screen has a table-wide look-at point and camera
 * roll, then an accordion per movement with its waypoints. Every edit changes the in-memory table,
 * drops that movement's stale validation result and calls MarkDirty. MarkDirty pushes the table to
 * the preview state and restarts an 800 ms timer that ends in AutoSaveAsync, which validates every
 * movement and writes the table only if none is invalid. Service events reload the table only
 * while nothing is unsaved, and Dispose cancels the timer and flushes any pending edit.
 */
using System.Diagnostics;
using System.Globalization;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.Localization;
using GalriVio.Client.RoboticsLibrary.Models;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Implements IDisposable so it can unsubscribe from the robotics service events and write any edit
/// that is still unsaved when the component goes away.
/// </summary>
public class GlambotMovementEditor : ComponentBase, IDisposable
{
    /// <summary>
    /// Ids of movements whose accordion panel is expanded. Toggle adds and removes ids, and both
    /// save paths add the id of a failing movement so its reasons show up.
    /// </summary>
    private readonly HashSet<string> _open = new();
    /// <summary>
    /// Last validation result per movement id. The value can be null when no validator answered, so
    /// readers check for null. Changed removes one entry, and Reload and ResetToPackage clear them
    /// all.
    /// </summary>
    private readonly Dictionary<string, MovementValidationResult> _results = new();
    /// <summary>
    /// Joint arrays saved by SetHereAsync before it overwrites a waypoint, with the movement and
    /// waypoint they belong to. Undo pops the newest entry and puts the whole array back.
    /// </summary>
    private readonly Stack<(RobotMovement Movement, JointWaypoint Point, double[] Joints)> _undo = new();

    /// <summary>
    /// Table being edited. It stays null until Reload gets one from the service, and nothing but
    /// the style block renders while it is null.
    /// </summary>
    private RobotMovementTable? _table;
    /// <summary>
    /// Set by every edit and cleared only by a finished save or by Reload. While it is set, service
    /// state changes do not reload, so unsaved edits are not thrown away.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// True while AutoSaveAsync or SaveAsync is running. Both check it so two writes never overlap,
    /// and the save-as-default button is disabled meanwhile.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set first in Dispose. Late async work reads it to avoid calling StateHasChanged on a dead
    /// component and to avoid re-arming the save timer.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Bumped on every MarkDirty. AutoSaveAsync compares it before and after writing to tell
    /// whether an edit came in while the write was in flight.
    /// </summary>
    private int _editVersion;
    /// <summary>
    /// Status line shown under the description after an autosave attempt. It stays null, and
    /// hidden, until the first attempt.
    /// </summary>
    private string? _autoSaveStatus;
    /// <summary>
    /// Picks the colour of the status line: red when set, green otherwise.
    /// </summary>
    private bool _autoSaveFailed;
    /// <summary>
    /// Debounce window. Edits that come closer together than this restart the wait, so one burst of
    /// typing leads to one save.
    /// </summary>
    private const int AutoSaveDelayMs = 800;
    /// <summary>
    /// Token of the pending debounce delay. Each MarkDirty cancels the previous one, so only the
    /// newest delay can start a save.
    /// </summary>
    private CancellationTokenSource? _saveDelay;

    /// <summary>
    /// Upper bound for every roll value, applied with a negative copy as the lower bound. It
    /// matches the min and max attributes of the roll inputs.
    /// </summary>
    private const double MaxRollDeg = 174;

    /// <summary>
    /// Last joint angles read from or reported by the arm. It stays null until a read succeeds, and
    /// the live rows need at least six entries.
    /// </summary>
    private double[]? _liveJoints;
    /// <summary>
    /// Where the live arm pose sits relative to the table's look-at point, shown under the joint
    /// rows.
    /// </summary>
    private PointDescription? _liveDescription;
    /// <summary>
    /// True while a live move or auto-head start is running. It disables the live joint controls,
    /// and MoveJointLiveAsync returns at once while it is set.
    /// </summary>
    private bool _liveBusy;
    /// <summary>
    /// Speed passed to manual joint moves. The speed input keeps it between 1 and 100, and it
    /// starts at 15.
    /// </summary>
    private int _liveSpeed = 15;

    [Inject] private FilePickerService FilePicker { get; set; } = default!;
    [Inject] private GlambotIconImageResolver IconImages { get; set; } = default!;
    [Inject] private GlambotPreviewState PreviewState { get; set; } = default!;
    [Inject] private ToastService ToastService { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    /// <summary>
    /// Source of the editable and package tables, validation, saving, playback and every live read
    /// or move. Its StateChanged and ConnectionStateChanged events are subscribed in OnInitialized
    /// and removed in Dispose.
    /// </summary>
    [Inject] private IRoboticsService Robotics { get; set; } = default!;

    // ---- Görünüm

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole editor is drawn only when a table is loaded. The numbers passed to the builder
        // are fixed sequence ids the Blazor diff uses to match old and new frames, so each call
        // site keeps its own number, even inside loops.
        if (_table is { } table)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "glambot-move-editor");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "settings-label-desc");
            builder.AddAttribute(4, "style", "margin-bottom:10px;");
            builder.AddContent(5, T("GlambotMoveEditorDesc"));
            builder.AddContent(6, " ");
            builder.OpenElement(7, "b");
            builder.AddContent(8, SourceText);
            builder.CloseElement();
            builder.CloseElement();

            // The status line appears only after an autosave has set a text.
            if (_autoSaveStatus != null)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "style", "margin:-4px 0 10px;font-size:13px;color:" + (_autoSaveFailed ? "#b91c1c" : "#047857") + ";");
                builder.AddContent(11, _autoSaveStatus);
                builder.CloseElement();
            }

            RenderPosePoint(builder, table);
            builder.AddMarkupContent(39, "\r\n\r\n        ");
            RenderEventRoll(builder, table);

            // The live panel is shown only when the service reports live control. The per-waypoint
            // Go, Set and Play buttons test the same flag.
            if (Robotics.SupportsLiveControl)
                RenderLiveControl(builder);

            // Each movement renders its header, and its body only when expanded. The list is read
            // straight from the table, so adds and removes show on the next render.
            foreach (var movement in table.Movements)
                RenderMovement(builder, table, movement);

            RenderFooter(builder);
            builder.CloseElement();
        }

        // The style block is written even when no table is loaded, so the classes it defines are
        // always present.
        builder.AddMarkupContent(482, "<style>\r\n    .glambot-icon-pick { width:48px; height:48px; border-radius:10px; border:2px solid transparent; background:#3b1d7a; display:inline-flex; align-items:center; justify-content:center; cursor:pointer; padding:0; }\r\n    .glambot-icon-pick.selected { border-color:#f59e0b; box-shadow:0 0 0 2px rgba(245,158,11,.35); }\r\n    .glambot-move-switch { position:relative; display:inline-block; width:40px; height:22px; flex-shrink:0; }\r\n    .glambot-move-switch input { opacity:0; width:0; height:0; }\r\n    .glambot-move-switch span { position:absolute; inset:0; background:var(--neutral-300,#d1d5db); border-radius:999px; transition:background .15s; cursor:pointer; }\r\n    .glambot-move-switch span::before { content:\"\"; position:absolute; width:16px; height:16px; left:3px; top:3px; background:#fff; border-radius:50%; transition:transform .15s; }\r\n    .glambot-move-switch input:checked + span { background:#7c3aed; }\r\n    .glambot-move-switch input:checked + span::before { transform:translateX(18px); }\r\n</style>");
    }

    /// <summary>
    /// Three number inputs for the table-wide look-at point. A missing target, or one with fewer
    /// than three entries, shows as 0 on every axis.
    /// </summary>
    private void RenderPosePoint(RenderTreeBuilder builder, RobotMovementTable table)
    {
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "glambot-wp");
        builder.AddAttribute(14, "style", "background:#fff;");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "glambot-wp-bar");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "glambot-wp-name");
        builder.AddContent(19, T("GlambotPosePoint"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n            ");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "settings-label-desc");
        builder.AddAttribute(23, "style", "margin-bottom:8px;");
        builder.AddContent(24, T("GlambotPosePointDesc"));
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n            ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "glambot-wp-grid");
        for (var i = 0; i < 3; i++)
        {
            // Copies the loop counter, because the change lambda captures the variable. Capturing
            // the shared for-loop variable would make every input write axis 3 after the loop
            // ends.
            var axis = i;
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "glambot-wp-field");
            builder.OpenElement(30, "label");
            // Indexes the string to get the axis letter: 0 gives X, 1 gives Y, 2 gives Z.
            builder.AddContent(31, "XYZ"[axis]);
            builder.AddContent(32, " (mm)");
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                        ");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "type", "number");
            builder.AddAttribute(36, "step", "10");
            builder.AddAttribute(37, "value", Fmt(table.LookAtTargetMm is { Length: > 2 } target ? target[axis] : 0));
            // SetPosePoint clones the target array, writes the axis, marks dirty and revalidates
            // the movements that use the table target.
            builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetPosePoint(axis, e.Value)));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Single table-wide roll input. A null roll shows as 0, and SetEventRoll stores 0 back as
    /// null.
    /// </summary>
    private void RenderEventRoll(RenderTreeBuilder builder, RobotMovementTable table)
    {
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "glambot-wp");
        builder.AddAttribute(42, "style", "background:#fff;");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "glambot-wp-bar");
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "class", "glambot-wp-name");
        builder.AddContent(47, T("GlambotCameraRoll"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n            ");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "settings-label-desc");
        builder.AddAttribute(51, "style", "margin-bottom:8px;");
        builder.AddContent(52, T("GlambotCameraRollDesc"));
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n            ");
        builder.OpenElement(54, "input");
        builder.AddAttribute(55, "class", "glambot-roll-select");
        builder.AddAttribute(56, "type", "number");
        builder.AddAttribute(57, "step", "1");
        builder.AddAttribute(58, "min", "-174");
        builder.AddAttribute(59, "max", "174");
        builder.AddAttribute(60, "value", RollValue(table.CameraRollDeg ?? 0));
        builder.AddAttribute(61, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetEventRoll(e.Value)));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Live control panel: undo and stop buttons, the auto-head state, a speed box, six joint rows,
    /// and a description of the current pose when one is known.
    /// </summary>
    private void RenderLiveControl(RenderTreeBuilder builder)
    {
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "glambot-wp");
        builder.AddAttribute(64, "style", "background:#fff;");
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "glambot-wp-bar");
        builder.OpenElement(67, "span");
        builder.AddAttribute(68, "class", "glambot-wp-name");
        builder.AddContent(69, T("GlambotLiveTitle"));
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n                    ");
        builder.OpenElement(71, "span");
        builder.AddAttribute(72, "class", "glambot-wp-head-actions");
        builder.OpenElement(73, "button");
        builder.AddAttribute(74, "class", "glambot-wp-chip");
        // Undo is only clickable while SetHereAsync has pushed at least one earlier value.
        builder.AddAttribute(75, "disabled", _undo.Count == 0);
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
        builder.AddMarkupContent(77, "↶ ");
        builder.AddContent(78, T("GlambotLiveUndo"));
        builder.CloseElement();
        builder.AddMarkupContent(79, "\r\n                        ");
        builder.OpenElement(80, "button");
        builder.AddAttribute(81, "class", "glambot-wp-chip");
        builder.AddAttribute(82, "style", "background:#b91c1c;color:#fff;border-color:#b91c1c;");
        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAsync));
        builder.AddMarkupContent(84, "■ ");
        builder.AddContent(85, T("GlambotLiveStop"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(86, "\r\n                ");
        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "settings-label-desc");
        builder.AddAttribute(89, "style", "margin-bottom:8px;");
        builder.AddContent(90, T("GlambotLiveDesc"));
        builder.CloseElement();

        builder.AddMarkupContent(91, "\r\n                ");
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "style", "display:flex;align-items:center;gap:10px;flex-wrap:wrap;margin-bottom:10px;");
        builder.OpenElement(94, "span");
        builder.AddAttribute(95, "style", "font-weight:600;color:" + (Robotics.AutoHeadEnabled ? "#047857" : "#92400e") + ";");
        builder.AddContent(96, Robotics.AutoHeadEnabled ? T("GlambotLiveAutoHeadOn") : T("GlambotLiveAutoHeadOff"));
        builder.CloseElement();
        // The start button is offered only while auto-head is off, and it is disabled during any
        // live operation.
        if (!Robotics.AutoHeadEnabled)
        {
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "class", "glambot-wp-chip accent");
            builder.AddAttribute(99, "disabled", _liveBusy);
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAutoHeadAsync));
            builder.AddContent(101, T("GlambotLiveAutoHeadStart"));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(102, "\r\n                ");
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "style", "display:flex;align-items:center;gap:8px;margin-bottom:10px;");
        builder.OpenElement(105, "label");
        builder.AddAttribute(106, "style", "font-weight:600;");
        builder.AddContent(107, T("GlambotLiveSpeed"));
        builder.CloseElement();
        builder.AddMarkupContent(108, "\r\n                    ");
        builder.OpenElement(109, "input");
        builder.AddAttribute(110, "type", "number");
        builder.AddAttribute(111, "min", "1");
        builder.AddAttribute(112, "max", "100");
        builder.AddAttribute(113, "step", "1");
        builder.AddAttribute(114, "style", "width:70px;");
        builder.AddAttribute(115, "value", _liveSpeed);
        builder.AddAttribute(116, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Unparsable input keeps the old speed. Otherwise the value is rounded and clamped:
            // "37.6" gives 38, "0" gives 1 and "250" gives 100.
            _liveSpeed = Parse(e.Value) is { } speed ? (int)Math.Clamp(Math.Round(speed), 1, 100) : _liveSpeed;
        }));
        builder.CloseElement();
        builder.CloseElement();

        // One row per joint, J1 to J6, matching the six-entry length check on _liveJoints.
        for (var i = 0; i < 6; i++)
            RenderLiveJoint(builder, i);

        if (_liveDescription != null)
        {
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "settings-label-desc");
            builder.AddAttribute(168, "style", "margin-top:8px;");
            builder.AddContent(169, DescribeText(_liveDescription));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// One live joint row. current is null when no live pose is known, and then the row is
    /// disabled, as it is during any live move.
    /// </summary>
    private void RenderLiveJoint(RenderTreeBuilder builder, int joint)
    {
        // Limits for this joint on the selected robot, or null when the limits table has no entry
        // for it.
        var limits = JointLimit(joint);
        double? current = _liveJoints is { Length: > 5 } live ? live[joint] : null;
        var disabled = _liveBusy || !current.HasValue;

        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "style", "display:grid;grid-template-columns:30px auto auto 1fr auto auto 78px;align-items:center;gap:6px;margin-bottom:6px;");
        builder.OpenElement(119, "b");
        builder.AddContent(120, "J");
        builder.AddContent(121, joint + 1);
        builder.CloseElement();
        builder.AddMarkupContent(122, "\r\n                        ");
        builder.OpenElement(123, "button");
        builder.AddAttribute(124, "class", "glambot-wp-chip");
        builder.AddAttribute(125, "disabled", disabled);
        // Step buttons add a fixed delta to the cached angle. StepAsync turns that into an
        // absolute target, and MoveJointLiveAsync clamps it.
        builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StepAsync(joint, -5)));
        builder.AddMarkupContent(127, "−5");
        builder.CloseElement();
        builder.AddMarkupContent(128, "\r\n                        ");
        builder.OpenElement(129, "button");
        builder.AddAttribute(130, "class", "glambot-wp-chip");
        builder.AddAttribute(131, "disabled", disabled);
        builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StepAsync(joint, -1)));
        builder.AddMarkupContent(133, "−1");
        builder.CloseElement();
        builder.AddMarkupContent(134, "\r\n                        ");
        builder.OpenElement(135, "input");
        builder.AddAttribute(136, "type", "range");
        // The slider falls back to ±180 degrees when no limits are known for the joint.
        builder.AddAttribute(137, "min", limits != null ? limits[0] : -180d);
        builder.AddAttribute(138, "max", limits != null ? limits[1] : 180d);
        builder.AddAttribute(139, "step", "0.5");
        builder.AddAttribute(140, "style", "width:100%;");
        builder.AddAttribute(141, "value", current.HasValue ? Fmt(current.Value) : "0");
        builder.AddAttribute(142, "disabled", disabled);
        // The slider and the number box both commit on change, not on every drag step, so each
        // release sends at most one move.
        builder.AddAttribute(143, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetJointLiveAsync(joint, e.Value)));
        builder.CloseElement();
        builder.AddMarkupContent(144, "\r\n                        ");
        builder.OpenElement(145, "button");
        builder.AddAttribute(146, "class", "glambot-wp-chip");
        builder.AddAttribute(147, "disabled", disabled);
        builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StepAsync(joint, 1)));
        builder.AddContent(149, "+1");
        builder.CloseElement();
        builder.AddMarkupContent(150, "\r\n                        ");
        builder.OpenElement(151, "button");
        builder.AddAttribute(152, "class", "glambot-wp-chip");
        builder.AddAttribute(153, "disabled", disabled);
        builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StepAsync(joint, 5)));
        builder.AddContent(155, "+5");
        builder.CloseElement();
        builder.AddMarkupContent(156, "\r\n                        ");
        builder.OpenElement(157, "input");
        builder.AddAttribute(158, "type", "number");
        builder.AddAttribute(159, "step", "0.5");
        // With no limit the value is null, and Blazor leaves a null attribute out, so the box then
        // has no min or max.
        builder.AddAttribute(160, "min", limits?[0]);
        builder.AddAttribute(161, "max", limits?[1]);
        builder.AddAttribute(162, "style", "width:78px;");
        builder.AddAttribute(163, "value", current.HasValue ? Fmt(current.Value) : "");
        builder.AddAttribute(164, "disabled", disabled);
        builder.AddAttribute(165, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetJointLiveAsync(joint, e.Value)));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Accordion header for one movement: a chevron, the name (dimmed when the movement is not
    /// shown on screen), a validation dot, a summary and a Run button. The body follows only when
    /// the panel is open.
    /// </summary>
    private void RenderMovement(RenderTreeBuilder builder, RobotMovementTable table, RobotMovement mv)
    {
        var open = _open.Contains(mv.Id);
        var recommendation = mv.CameraRecommendation;

        builder.OpenElement(170, "div");
        builder.AddAttribute(171, "class", "glambot-accordion");
        builder.OpenElement(172, "div");
        builder.AddAttribute(173, "class", "glambot-acc-header");
        builder.AddAttribute(174, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(mv.Id)));
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "glambot-acc-title");
        builder.OpenElement(177, "svg");
        builder.AddAttribute(178, "class", "glambot-acc-chevron " + (open ? "open" : ""));
        builder.AddAttribute(179, "viewBox", "0 0 24 24");
        builder.AddAttribute(180, "fill", "none");
        builder.AddAttribute(181, "stroke", "currentColor");
        builder.AddAttribute(182, "stroke-width", "2");
        builder.AddAttribute(183, "stroke-linecap", "round");
        builder.AddAttribute(184, "stroke-linejoin", "round");
        builder.AddMarkupContent(185, "<polyline points=\"6 9 12 15 18 9\"></polyline>");
        builder.CloseElement();
        builder.AddMarkupContent(186, "\r\n                        ");
        builder.OpenElement(187, "span");
        builder.AddAttribute(188, "style", mv.Enabled ? "" : "opacity:.5;");
        builder.AddContent(189, Name(mv));
        builder.CloseElement();

        // The dot is red when the last result is invalid, amber when it is valid but has non-error
        // issues, and green otherwise. Its tooltip joins every issue text.
        if (_results.TryGetValue(mv.Id, out var summary) && summary != null)
        {
            var invalid = !summary.IsValid;
            var hasWarnings = summary.Issues.Any(i => !i.IsError);
            builder.OpenElement(190, "span");
            builder.AddAttribute(191, "title", string.Join(" ", summary.Issues.Select(IssueText)));
            builder.AddAttribute(192, "style", "margin-left:8px;width:9px;height:9px;border-radius:50%;display:inline-block;background:" + (invalid ? "#dc2626" : hasWarnings ? "#f59e0b" : "#10b981") + ";");
            builder.CloseElement();
        }

        builder.OpenElement(193, "span");
        builder.AddAttribute(194, "class", "glambot-acc-setting-val");
        builder.AddAttribute(195, "style", "margin-left:10px;font-weight:400;");
        // Waypoint count and speed. For example, four waypoints at 60 percent read "4 P · %60".
        builder.AddContent(196, $"{mv.Waypoints.Count} P · %{mv.SpeedPercent}");
        // Camera details appear only when the recommendation has a positive vertical field of
        // view. The capture rate uses the recommended rate and falls back to the minimum rate.
        if (recommendation != null && recommendation.VerticalFovDeg > 0)
        {
            builder.AddContent(197, $" · {recommendation.RecommendedFrameRate ?? recommendation.MinFrameRate}→{recommendation.OutputFrameRate} fps · {recommendation.FullFrameFocalLengthMm:F0} mm");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(198, "\r\n                    ");
        builder.OpenElement(199, "button");
        builder.AddAttribute(200, "class", "glambot-acc-run");
        // Without live control, RunAsync plays the movement by id only, which runs the stored copy
        // and not the edits on screen. So Run stays disabled until unsaved changes are written; it
        // is also disabled while disconnected.
        builder.AddAttribute(201, "disabled", !Robotics.IsConnected || (_dirty && !Robotics.SupportsLiveControl));
        builder.AddAttribute(202, "title", _dirty && !Robotics.SupportsLiveControl ? T("GlambotMoveSave") : "");
        builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(mv)));
        // Stops the click from reaching the header, which would otherwise toggle the panel
        // whenever Run is pressed.
        builder.AddEventStopPropagationAttribute(204, "onclick", true);
        builder.AddMarkupContent(205, "<svg viewBox=\"0 0 24 24\" fill=\"currentColor\" stroke=\"none\"><polygon points=\"5 3 19 12 5 21 5 3\"></polygon></svg>\r\n                        ");
        builder.AddContent(206, L10n["Run"]);
        builder.CloseElement();
        builder.CloseElement();

        if (open)
            RenderMovementBody(builder, table, mv);

        builder.CloseElement();
    }

    /// <summary>
    /// Expanded body of a movement: name, icon, on-screen switch, speed, optional own look-at
    /// point, roll, waypoints, last validation result, and validate and remove buttons.
    /// </summary>
    private void RenderMovementBody(RenderTreeBuilder builder, RobotMovementTable table, RobotMovement mv)
    {
        builder.OpenElement(207, "div");
        builder.AddAttribute(208, "class", "glambot-acc-body");

        builder.OpenElement(209, "div");
        builder.AddAttribute(210, "class", "glambot-acc-setting");
        builder.OpenElement(211, "div");
        builder.AddAttribute(212, "class", "glambot-wp-field");
        builder.OpenElement(213, "label");
        builder.AddContent(214, T("GlambotMoveNameLabel"));
        builder.CloseElement();
        builder.AddMarkupContent(215, "\r\n                                ");
        builder.OpenElement(216, "input");
        builder.AddAttribute(217, "type", "text");
        builder.AddAttribute(218, "maxlength", "40");
        builder.AddAttribute(219, "value", Name(mv));
        // SetName ignores blank input, so clearing the box keeps the previous name.
        builder.AddAttribute(220, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetName(mv, e.Value)));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(221, "\r\n                        ");
        builder.OpenElement(222, "div");
        builder.AddAttribute(223, "class", "glambot-acc-setting");
        builder.OpenElement(224, "div");
        builder.AddAttribute(225, "class", "glambot-acc-setting-label");
        builder.AddContent(226, T("GlambotMoveIcon"));
        builder.CloseElement();
        builder.AddMarkupContent(227, "\r\n                            ");
        builder.OpenElement(228, "div");
        builder.AddAttribute(229, "style", "display:flex;flex-wrap:wrap;gap:6px;");
        // Built-in icons. A button is selected when the movement's normalized key equals that
        // library key.
        foreach (var key in GlambotIconLibrary.Icons.Keys)
        {
            var selected = GlambotIconLibrary.Normalize(mv.IconKey) == key;
            builder.OpenElement(230, "button");
            builder.AddAttribute(231, "class", "glambot-icon-pick " + (selected ? "selected" : ""));
            builder.AddAttribute(232, "title", key);
            builder.AddAttribute(233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                mv.IconKey = key;
                Changed(mv);
            }));
            builder.AddContent(234, (MarkupString)GlambotIconLibrary.Svg(key, 34));
            builder.CloseElement();
        }
        // A custom image key gets an extra, always selected, button that shows the image when the
        // resolver can give a source for it.
        if (GlambotIconImageResolver.IsImageKey(mv.IconKey))
        {
            builder.OpenElement(235, "button");
            builder.AddAttribute(236, "class", "glambot-icon-pick selected");
            builder.AddAttribute(237, "title", "PNG");
            if (IconImages.ResolveSrc(mv.IconKey) is { } src)
            {
                builder.OpenElement(238, "img");
                builder.AddAttribute(239, "src", src);
                builder.AddAttribute(240, "alt");
                builder.AddAttribute(241, "style", "width:34px;height:34px;object-fit:contain;");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenElement(242, "button");
        builder.AddAttribute(243, "class", "glambot-wp-chip");
        builder.AddAttribute(244, "style", "height:48px;");
        builder.AddAttribute(245, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UploadIconAsync(mv)));
        builder.AddContent(246, T("GlambotMoveIconUpload"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(247, "\r\n                        ");
        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "class", "glambot-acc-setting");
        builder.AddAttribute(250, "style", "display:flex;align-items:center;justify-content:space-between;");
        builder.OpenElement(251, "span");
        builder.AddAttribute(252, "class", "glambot-acc-setting-label");
        builder.AddAttribute(253, "style", "margin:0;");
        builder.AddContent(254, T("GlambotMoveShowOnScreen"));
        builder.CloseElement();
        builder.AddMarkupContent(255, "\r\n                            ");
        builder.OpenElement(256, "label");
        builder.AddAttribute(257, "class", "glambot-move-switch");
        builder.OpenElement(258, "input");
        builder.AddAttribute(259, "type", "checkbox");
        builder.AddAttribute(260, "checked", mv.Enabled);
        builder.AddAttribute(261, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // The checkbox change value is cast to bool, and a null value counts as unchecked.
            mv.Enabled = (bool)(e.Value ?? false);
            Changed(mv);
        }));
        builder.CloseElement();
        builder.AddMarkupContent(262, "\r\n                                <span></span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(263, "\r\n\r\n                        ");
        builder.OpenElement(264, "div");
        builder.AddAttribute(265, "class", "glambot-acc-setting");
        builder.OpenElement(266, "div");
        builder.AddAttribute(267, "class", "glambot-acc-setting-label");
        builder.OpenElement(268, "span");
        builder.AddContent(269, T("GlambotMoveSpeed"));
        builder.CloseElement();
        builder.AddMarkupContent(270, "\r\n                                ");
        builder.OpenElement(271, "span");
        builder.AddAttribute(272, "class", "glambot-acc-setting-val");
        builder.AddContent(273, $"%{mv.SpeedPercent}");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(274, "\r\n                            ");
        builder.OpenElement(275, "input");
        builder.AddAttribute(276, "type", "range");
        builder.AddAttribute(277, "min", 10);
        builder.AddAttribute(278, "max", 100);
        builder.AddAttribute(279, "step", "5");
        builder.AddAttribute(280, "style", "width:100%;");
        builder.AddAttribute(281, "value", mv.SpeedPercent);
        builder.AddAttribute(282, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSpeed(mv, e.Value)));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(283, "\r\n\r\n                        ");
        builder.OpenElement(284, "div");
        builder.AddAttribute(285, "class", "glambot-acc-setting");
        builder.AddAttribute(286, "style", "display:flex;align-items:center;justify-content:space-between;");
        builder.OpenElement(287, "span");
        builder.AddAttribute(288, "class", "glambot-acc-setting-label");
        builder.AddAttribute(289, "style", "margin:0;");
        builder.AddContent(290, T("GlambotOverridePose"));
        builder.CloseElement();
        builder.AddMarkupContent(291, "\r\n                            ");
        builder.OpenElement(292, "label");
        builder.AddAttribute(293, "class", "glambot-move-switch");
        builder.OpenElement(294, "input");
        builder.AddAttribute(295, "type", "checkbox");
        // The override switch is on exactly when the movement has its own look-at target.
        builder.AddAttribute(296, "checked", mv.LookAtTargetMm != null);
        builder.AddAttribute(297, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetOverride(mv, (bool)(e.Value ?? false))));
        builder.CloseElement();
        builder.AddMarkupContent(298, "\r\n                                <span></span>");
        builder.CloseElement();
        builder.CloseElement();

        // The X/Y/Z grid is drawn only for movements with their own target; the others use the
        // table point.
        if (mv.LookAtTargetMm != null)
        {
            builder.OpenElement(299, "div");
            builder.AddAttribute(300, "class", "glambot-wp-grid");
            for (var i = 0; i < 3; i++)
            {
                var axis = i;
                builder.OpenElement(301, "div");
                builder.AddAttribute(302, "class", "glambot-wp-field");
                builder.OpenElement(303, "label");
                builder.AddContent(304, "XYZ"[axis]);
                builder.AddContent(305, " (mm)");
                builder.CloseElement();
                builder.AddMarkupContent(306, "\r\n                                        ");
                builder.OpenElement(307, "input");
                builder.AddAttribute(308, "type", "number");
                builder.AddAttribute(309, "step", "10");
                builder.AddAttribute(310, "value", Fmt(mv.LookAtTargetMm[axis]));
                builder.AddAttribute(311, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetTarget(mv, axis, e.Value)));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(312, "div");
        builder.AddAttribute(313, "class", "glambot-acc-setting");
        builder.AddAttribute(314, "style", "display:flex;align-items:center;justify-content:space-between;gap:8px;");
        builder.OpenElement(315, "span");
        builder.AddAttribute(316, "class", "glambot-acc-setting-label");
        builder.AddAttribute(317, "style", "margin:0;");
        builder.AddContent(318, T("GlambotCameraRollMove"));
        builder.CloseElement();
        builder.AddMarkupContent(319, "\r\n                            ");
        builder.OpenElement(320, "input");
        builder.AddAttribute(321, "class", "glambot-roll-select");
        builder.AddAttribute(322, "type", "number");
        builder.AddAttribute(323, "step", "1");
        builder.AddAttribute(324, "min", "-174");
        builder.AddAttribute(325, "max", "174");
        // The placeholder shows the roll this movement inherits from the table. A table roll of
        // 12.5, for example, is inserted as "+12.5°".
        builder.AddAttribute(326, "placeholder", string.Format(T("GlambotCameraRollUseEvent"), RollLabel(table.CameraRollDeg ?? 0)));
        // Empty when the movement has no roll of its own, so the placeholder shows through.
        builder.AddAttribute(327, "value", mv.CameraRollDeg is { } moveRoll ? RollValue(moveRoll) : "");
        builder.AddAttribute(328, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetMoveRoll(mv, e.Value)));
        builder.CloseElement();
        builder.CloseElement();

        // Waypoints without joints are skipped but keep their index, so the add, remove, go and
        // play buttons address the right entry in the full list.
        for (var i = 0; i < mv.Waypoints.Count; i++)
        {
            if (mv.Waypoints[i].Joints != null)
                RenderWaypoint(builder, table, mv, i);
        }

        if (_results.TryGetValue(mv.Id, out var result) && result != null)
            RenderResult(builder, result);

        builder.OpenElement(444, "div");
        builder.AddAttribute(445, "class", "glambot-wp-head");
        builder.AddAttribute(446, "style", "border-top:none;");
        builder.AddMarkupContent(447, "<span></span>\r\n                            ");
        builder.OpenElement(448, "span");
        builder.AddAttribute(449, "class", "glambot-wp-head-actions");
        builder.OpenElement(450, "button");
        builder.AddAttribute(451, "class", "glambot-wp-chip");
        builder.AddAttribute(452, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ValidateAsync(mv)));
        builder.AddContent(453, T("GlambotMoveValidate"));
        builder.CloseElement();
        builder.AddMarkupContent(454, "\r\n                                ");
        builder.OpenElement(455, "button");
        builder.AddAttribute(456, "class", "glambot-wp-chip");
        builder.AddAttribute(457, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(mv)));
        builder.AddContent(458, T("GlambotMoveRemove"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Panel for one jointed waypoint. Only J1 to J3 are editable here, together with duration, Cp
    /// and per-point roll. The live Go, Set and Play buttons appear only when the service supports
    /// live control.
    /// </summary>
    private void RenderWaypoint(RenderTreeBuilder builder, RobotMovementTable table, RobotMovement mv, int idx)
    {
        var wp = mv.Waypoints[idx];
        var joints = wp.Joints!;

        builder.OpenElement(329, "div");
        builder.AddAttribute(330, "class", "glambot-wp");
        builder.OpenElement(331, "div");
        builder.AddAttribute(332, "class", "glambot-wp-bar");
        builder.OpenElement(333, "span");
        builder.AddAttribute(334, "class", "glambot-wp-name");
        builder.AddContent(335, string.Format(T("GlambotMovePoint"), idx + 1));
        builder.CloseElement();
        builder.AddMarkupContent(336, "\r\n                                    ");
        builder.OpenElement(337, "span");
        builder.AddAttribute(338, "class", "glambot-wp-head-actions");
        builder.OpenElement(339, "button");
        builder.AddAttribute(340, "class", "glambot-wp-chip");
        builder.AddAttribute(341, "title", T("GlambotMovePointAddDesc"));
        builder.AddAttribute(342, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddPointAfter(mv, idx)));
        builder.AddContent(343, "+ ");
        builder.AddContent(344, T("GlambotMovePointAdd"));
        builder.CloseElement();
        // Remove is offered only while more than two jointed points exist, which is the same floor
        // RemovePoint enforces.
        if (mv.Waypoints.Count(w => w.Joints != null) > 2)
        {
            builder.OpenElement(345, "button");
            builder.AddAttribute(346, "class", "glambot-wp-chip");
            builder.AddAttribute(347, "title", T("GlambotMovePointRemoveDesc"));
            builder.AddAttribute(348, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemovePoint(mv, idx)));
            builder.AddContent(349, T("GlambotMovePointRemove"));
            builder.CloseElement();
        }
        builder.CloseElement();
        if (Robotics.SupportsLiveControl)
        {
            builder.OpenElement(350, "span");
            builder.AddAttribute(351, "class", "glambot-wp-head-actions");
            builder.OpenElement(352, "button");
            builder.AddAttribute(353, "class", "glambot-wp-chip");
            builder.AddAttribute(354, "title", T("GlambotLiveGoDesc"));
            builder.AddAttribute(355, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPointAsync(mv, idx)));
            builder.AddContent(356, T("GlambotLiveGo"));
            builder.CloseElement();
            builder.AddMarkupContent(357, "\r\n                                            ");
            builder.OpenElement(358, "button");
            builder.AddAttribute(359, "class", "glambot-wp-chip accent");
            builder.AddAttribute(360, "title", T("GlambotLiveSetDesc"));
            // Set captures the waypoint object, not its index, so SetHereAsync and its undo entry
            // write to that exact object.
            builder.AddAttribute(361, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetHereAsync(mv, wp)));
            builder.AddContent(362, T("GlambotLiveSet"));
            builder.CloseElement();
            builder.AddMarkupContent(363, "\r\n                                            ");
            builder.OpenElement(364, "button");
            builder.AddAttribute(365, "class", "glambot-wp-chip");
            builder.AddAttribute(366, "title", T("GlambotLivePlayDesc"));
            builder.AddAttribute(367, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PlayFromAsync(mv, idx)));
            builder.AddMarkupContent(368, "▶ ");
            builder.AddContent(369, T("GlambotLivePlay"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The description measures against the movement's own target when it has one, and against
        // the table point otherwise.
        var description = Robotics.DescribePoint(joints, mv.LookAtTargetMm ?? table.LookAtTargetMm);
        if (description != null)
        {
            builder.OpenElement(370, "div");
            builder.AddAttribute(371, "class", "settings-label-desc");
            builder.AddAttribute(372, "style", "margin-bottom:6px;");
            builder.AddContent(373, DescribeText(description));
            builder.CloseElement();
        }

        builder.OpenElement(374, "div");
        builder.AddAttribute(375, "class", "glambot-wp-grid");
        // Only the first three joints get inputs, the same three that SetHereAsync copies from the
        // arm.
        for (var j = 0; j < 3; j++)
        {
            var joint = j;
            var limits = JointLimit(joint);
            builder.OpenElement(376, "div");
            builder.AddAttribute(377, "class", "glambot-wp-field");
            builder.OpenElement(378, "label");
            builder.AddContent(379, "J");
            builder.AddContent(380, joint + 1);
            // Limits are printed with no decimals, so a limit pair of -170.4 and 170.4 shows as
            // "J1 (-170..170)".
            builder.AddContent(381, limits != null ? $" ({limits[0]:0}..{limits[1]:0})" : "");
            builder.CloseElement();
            builder.AddMarkupContent(382, "\r\n                                            ");
            builder.OpenElement(383, "input");
            builder.AddAttribute(384, "type", "number");
            builder.AddAttribute(385, "step", "0.5");
            builder.AddAttribute(386, "min", limits?[0]);
            builder.AddAttribute(387, "max", limits?[1]);
            builder.AddAttribute(388, "value", Fmt(joints[joint]));
            builder.AddAttribute(389, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetJoint(mv, wp, joint, e.Value)));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(390, "div");
        builder.AddAttribute(391, "class", "glambot-wp-field");
        builder.OpenElement(392, "label");
        builder.AddContent(393, T("GlambotMoveDurationApprox"));
        builder.CloseElement();
        builder.AddMarkupContent(394, "\r\n                                        ");
        builder.OpenElement(395, "input");
        builder.AddAttribute(396, "type", "number");
        builder.AddAttribute(397, "step", "50");
        builder.AddAttribute(398, "min", "0");
        // Empty when the waypoint has no duration. SetDuration stores zero or negative input as
        // null as well.
        builder.AddAttribute(399, "value", wp.DurationMs?.ToString(CultureInfo.InvariantCulture) ?? "");
        builder.AddAttribute(400, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDuration(mv, wp, e.Value)));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(401, "\r\n                                    ");
        builder.OpenElement(402, "div");
        builder.AddAttribute(403, "class", "glambot-wp-field");
        builder.OpenElement(404, "label");
        builder.AddAttribute(405, "title", T("GlambotMoveCpDesc"));
        builder.AddContent(406, T("GlambotMoveCp"));
        builder.CloseElement();
        builder.AddMarkupContent(407, "\r\n                                        ");
        builder.OpenElement(408, "input");
        builder.AddAttribute(409, "type", "number");
        builder.AddAttribute(410, "step", "5");
        builder.AddAttribute(411, "min", "0");
        builder.AddAttribute(412, "max", "100");
        builder.AddAttribute(413, "placeholder", T("GlambotMoveCpDefault"));
        // An empty Cp box shows the default placeholder, and SetCp stores empty input as null.
        builder.AddAttribute(414, "value", wp.Cp?.ToString(CultureInfo.InvariantCulture) ?? "");
        builder.AddAttribute(415, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetCp(mv, wp, e.Value)));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(416, "\r\n                                    ");
        builder.OpenElement(417, "div");
        builder.AddAttribute(418, "class", "glambot-wp-field");
        builder.OpenElement(419, "label");
        builder.AddAttribute(420, "title", T("GlambotPointRollDesc"));
        builder.AddContent(421, T("GlambotPointRoll"));
        builder.CloseElement();
        builder.AddMarkupContent(422, "\r\n                                        ");
        builder.OpenElement(423, "input");
        builder.AddAttribute(424, "type", "number");
        builder.AddAttribute(425, "step", "1");
        builder.AddAttribute(426, "min", "-174");
        builder.AddAttribute(427, "max", "174");
        // The placeholder shows the roll actually inherited: the movement's roll, then the
        // table's, then 0.
        builder.AddAttribute(428, "placeholder", RollLabel(mv.CameraRollDeg ?? table.CameraRollDeg ?? 0));
        builder.AddAttribute(429, "value", wp.CameraRollDeg is { } pointRoll ? RollValue(pointRoll) : "");
        builder.AddAttribute(430, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetPointRoll(mv, wp, e.Value)));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Block for one validation result: an OK line with timings or an invalid heading, then one
    /// bullet per issue. Errors are red and warnings amber.
    /// </summary>
    private void RenderResult(RenderTreeBuilder builder, MovementValidationResult result)
    {
        builder.OpenElement(431, "div");
        builder.AddAttribute(432, "style", "margin-top:10px;font-size:13px;line-height:19px;color:" + (result.IsValid ? "#047857" : "#b91c1c") + ";");
        if (result.IsValid)
        {
            builder.OpenElement(433, "div");
            builder.AddContent(434, T("GlambotMoveOk"));
            builder.AddContent(435, " ");
            builder.AddContent(436, Times(result));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(437, "div");
            builder.AddAttribute(438, "style", "font-weight:600;");
            builder.AddContent(439, T("GlambotMoveInvalid"));
            builder.CloseElement();
        }
        foreach (var issue in result.Issues)
        {
            builder.OpenElement(440, "div");
            builder.AddAttribute(441, "style", "color:" + (issue.IsError ? "#b91c1c" : "#92400e") + ";");
            builder.AddMarkupContent(442, "• ");
            builder.AddContent(443, IssueText(issue));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Footer with add, reset to package and save as default. Save is disabled while any save is
    /// running.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(459, "div");
        builder.AddAttribute(460, "class", "glambot-wp-head");
        builder.AddAttribute(461, "style", "border-top:none;flex-wrap:wrap;");
        builder.OpenElement(462, "button");
        builder.AddAttribute(463, "class", "glambot-wp-chip");
        builder.AddAttribute(464, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddMovement));
        builder.AddContent(465, "+ ");
        builder.AddContent(466, T("GlambotMoveAdd"));
        builder.CloseElement();
        builder.AddMarkupContent(467, "\r\n            ");
        builder.OpenElement(468, "span");
        builder.AddAttribute(469, "class", "glambot-wp-head-actions");
        builder.AddAttribute(470, "style", "flex-wrap:wrap;");
        builder.OpenElement(471, "button");
        builder.AddAttribute(472, "class", "glambot-wp-chip");
        builder.AddAttribute(473, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetToPackage));
        builder.AddContent(474, T("GlambotMoveResetDefault"));
        builder.CloseElement();
        builder.AddMarkupContent(475, "\r\n                ");
        builder.OpenElement(476, "button");
        builder.AddAttribute(477, "class", "glambot-wp-chip accent");
        builder.AddAttribute(478, "disabled", _busy);
        builder.AddAttribute(479, "title", T("GlambotMoveSaveDefaultDesc"));
        builder.AddAttribute(480, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsync(true)));
        builder.AddContent(481, T("GlambotMoveSaveDefault"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Called after every edit. The order matters: flag dirty, sync the preview, bump the version,
    /// then restart the debounce. With edits at 0, 300 and 500 ms, only the timer started at 500 ms
    /// survives, and the save runs at about 1300 ms.
    /// </summary>
    private void MarkDirty()
    {
        _dirty = true;
        // Önizleme kopyası da düzenlenen tabloyla senkron kalsın.
        PreviewState.Update(_table, null);

        // The new version lets an autosave that is already writing see that this edit came in
        // after its snapshot.
        _editVersion++;
        _saveDelay?.Cancel();
        var delay = new CancellationTokenSource();
        _saveDelay = delay;
        // The continuation runs on the thread pool, outside Blazor's dispatcher, so InvokeAsync
        // brings AutoSaveAsync back onto the component's context. A cancelled delay finishes as
        // canceled and is skipped.
        _ = Task.Delay(AutoSaveDelayMs, delay.Token).ContinueWith(t =>
        {
            if (!t.IsCanceled)
            {
                _ = InvokeAsync(AutoSaveAsync);
            }
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Değişiği bekletmeden dosyaya yazar. Yanlış hareket önceden doğrulanır ve
    /// kaydedilmez; böylece Oynat hâlâ bir önceki geçerli hareketi alır.
    /// </summary>
    private async Task AutoSaveAsync()
    {
        // The timer can fire after a manual save or a Reload has already cleared _dirty; then
        // there is nothing to write.
        if (_table == null || !_dirty)
            return;
        // Another save is running. Re-arming the timer retries in 800 ms; after Dispose it is not
        // re-armed.
        if (_busy)
        {
            // Başka bir kayıt sürüyor; değişiğimiz o kayda girmiş olmayabilir,
            // bir sonraki aralıkta yazılsın.
            if (!_disposed) MarkDirty();
            return;
        }

        _busy = true;
        // The version and table are captured before any await. The version check later compares
        // against this value, and the write goes to this table even if _table is replaced
        // meanwhile.
        var version = _editVersion;
        var table = _table;
        try
        {
            // Image icon keys are completed before validation and writing, so the table saved to
            // disk holds the resolver's full key.
            foreach (var movement in table.Movements.Where(m => GlambotIconImageResolver.IsImageKey(m.IconKey)))
            {
                movement.IconKey = IconImages.CompleteKey(movement.IconKey);
            }

            // Doğrulayıcı bulunamıyorsa fiziksel denetim hiç yapılmadı demektir;
            // bunu "geçerli" diye yutmayıp kullanıcıya söyleriz.
            var validated = true;
            // Iterates over a copy of the list, because each ValidateAsync awaits and re-renders,
            // and handlers may add or remove movements in between.
            foreach (var movement in table.Movements.ToList())
            {
                var result = await ValidateAsync(movement);
                if (result == null)
                {
                    validated = false;
                    continue;
                }
                if (!result.IsValid)
                {
                    // Kaydedilmez; en son kaydedilen hâli dosyada kalır. Panel açılır
                    // ki sebebi görünsün.
                    _open.Add(movement.Id);
                    // The early return still runs finally, which clears _busy. _dirty stays set,
                    // so the next edit or Dispose tries again, and the last written file stays as
                    // it was.
                    _autoSaveFailed = true;
                    _autoSaveStatus = string.Format(T("GlambotMoveNotSavedInvalid"), Name(movement));
                    return;
                }
            }

            await Robotics.SaveMovementTableAsync(table);
            // Example: version 5 is captured and an edit during the write bumps it to 6. _dirty
            // then stays true, and the timer armed by that edit writes again.
            if (version == _editVersion)
            {
                // Yazılırken yeni bir değişiklik geldiyse o, ayrı kaydedilmeyi bekliyor.
                _dirty = false;
            }
            _autoSaveFailed = false;
            // A null result from any movement means no validator ran, and the status says so
            // instead of just saved.
            _autoSaveStatus = validated ? T("GlambotMoveSaved") : T("GlambotMoveNoValidator");
        }
        catch (Exception ex)
        {
            // Bu geri çağrıda patlayan istisna sessizce kaybolurdu; durumu ekranda gösterip loglarız.
            _autoSaveFailed = true;
            // The exception text becomes the red status line and is also written to the trace
            // output.
            _autoSaveStatus = ex.Message;
            Trace.WriteLine($"[GLAMBOT] otomatik kayit hatasi: {ex.GetType().Name} {ex.Message}");
        }
        finally
        {
            _busy = false;
            // No re-render after Dispose, for example when the flush started in Dispose finishes
            // later.
            if (!_disposed) StateHasChanged();
        }
    }

    /// <summary>
    /// Loads the table before the first render, then listens for service changes.
    /// </summary>
    protected override void OnInitialized()
    {
        Reload();
        Robotics.StateChanged += OnStateChanged;
        Robotics.ConnectionStateChanged += OnConnectionChanged;
    }

    /// <summary>
    /// The flag is set before anything else so that the flush below skips re-rendering and does not
    /// re-arm the timer. The flush runs without being awaited, so its result is seen only through
    /// the trace output.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _saveDelay?.Cancel();
        // Bu ekrandan ayrılırken elde kalan değişiği yazmadan gitmek, "kaydedildi"
        // sandığın ama diskte olmayan hareketi sessizce bırakır.
        if (_dirty) _ = AutoSaveAsync();
        Robotics.StateChanged -= OnStateChanged;
        Robotics.ConnectionStateChanged -= OnConnectionChanged;
    }

    /// <summary>
    /// Connection changes go through the same path as general state changes.
    /// </summary>
    private void OnConnectionChanged(object? sender, RobotConnectionState e)
        => OnStateChanged(sender, EventArgs.Empty);

    /// <summary>
    /// Service events may come from any thread, so the work is queued onto the dispatcher with
    /// InvokeAsync. The table is reloaded only while no edits are pending, and a live read is
    /// retried until one succeeds.
    /// </summary>
    private void OnStateChanged(object? sender, EventArgs e)
        => _ = InvokeAsync(async () =>
        {
            if (!_dirty)
            {
                Reload();
            }

            // Sayfaya girişte bağlantı henüz hazır olmayabilir; canlı eklemleri
            // durum değişince de okumayı deneriz.
            if (Robotics.SupportsLiveControl && _liveJoints == null && !_liveBusy)
                await RefreshLiveAsync();

            StateHasChanged();
        });

    /// <summary>
    /// Replaces the table with the service's editable copy and clears all results and the dirty
    /// flag. Open panels and undo entries are kept.
    /// </summary>
    private void Reload()
    {
        _table = Robotics.GetEditableMovementTable();
        _results.Clear();
        _dirty = false;
        // Önizleme kopyasını da düzenleyicinin tablosuna eşitleriz ki iki ekran aynı şeyi göstersin.
        PreviewState.Update(_table, null);
    }

    /// <summary>
    /// Looks up a localized text in the "Robotics" group.
    /// </summary>
    private string T(string key) => L10n.Text(key, "Robotics");

    /// <summary>Hareket dosyasının nereden geldiği — kullanıcı yaptığı düzenlemenin
    /// nereye işleneceğini bilsin.</summary>
    private string SourceText => Robotics.MovementTableSource switch
    {
        "event" => T("GlambotMoveSourceEvent"),
        "default" => T("GlambotMoveSourceDefault"),
        _ => T("GlambotMoveSourcePackage"),
    };

    /// <summary>Metinlerin biçimlendirildiği uygulama dili.</summary>
    private static CultureInfo UiCulture => LocalizationService.Instance?.Culture ?? CultureInfo.CurrentUICulture;

    /// <summary>Hareket adı kimlikten uygulama dilinde çözülür.</summary>
    private string Name(RobotMovement m) => RoboticsGuestContent.MovementName(m.Id, m.DisplayName, UiCulture);

    /// <summary>
    /// Rounds to two decimals with invariant formatting, so 12.3456 becomes "12.35", and the
    /// browser number input always sees a dot as the decimal separator.
    /// </summary>
    private static string Fmt(double v) => Math.Round(v, 2).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Commas become dots first, so "12,5" parses as 12.5. Null, empty or unparsable input gives
    /// null, and callers treat null as ignore or clear.
    /// </summary>
    private static double? Parse(object? value) =>
        double.TryParse(value?.ToString()?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? v : null;

    /// <summary>
    /// Each entry of the limits table is a [min, max] pair in degrees. Joints past the end of the
    /// table get null, and the callers then skip clamping and leave out the min and max attributes.
    /// </summary>
    private double[]? JointLimit(int joint)
    {
        // Nova 5 seçiliyse onun eklem sınırları, değilse FR5'inkiler.
        var limits = Robotics.SelectedRobot?.Value == "nova5"
            ? Nova5Kinematics.JointLimitsDeg
            : Fr5Kinematics.JointLimitsDeg;
        return joint < limits.Length ? limits[joint] : null;
    }

    /// <summary>
    /// HashSet.Add returns false when the id is already present, so one call both tests and opens.
    /// Opening also selects the movement in the preview; closing leaves the selection alone.
    /// </summary>
    private void Toggle(string id)
    {
        if (_open.Add(id))
            PreviewState.Select(id);
        else
            _open.Remove(id);
    }

    /// <summary>
    /// Every per-movement edit ends here, so the header dot disappears until the movement is
    /// validated again.
    /// </summary>
    private void Changed(RobotMovement m)
    {
        // Bu hareket için elimizdeki son doğrulama artık bayat.
        _results.Remove(m.Id);
        MarkDirty();
    }

    /// <summary>
    /// RollValue gives the raw invariant number for inputs. RollLabel adds a plus sign for positive
    /// values and rounds to 0.1: 5 gives "+5°", -7.46 gives "-7.5°" and 0 gives "0°".
    /// </summary>
    private static string RollValue(double deg) => deg.ToString(CultureInfo.InvariantCulture);
    private static string RollLabel(double deg) => (deg > 0 ? "+" : "") + Math.Round(deg, 1).ToString(CultureInfo.InvariantCulture) + "°";

    /// <summary>Etkinliğin genel kamera dönüş açısını ayarlar; kendi açısı olmayan
    /// hareketleri yeniden doğrular.</summary>
    private async Task SetEventRoll(object? value)
    {
        // Unparsable input is ignored. The value is rounded to 0.1 and clamped, so 200 becomes
        // 174, and 0 is stored as null, meaning no table roll.
        if (_table == null || Parse(value) is not { } raw) return;
        var deg = Math.Clamp(Math.Round(raw, 1), -MaxRollDeg, MaxRollDeg);
        _table.CameraRollDeg = deg == 0 ? null : deg;
        MarkDirty();

        // Only movements without their own roll use the table roll that ValidateAsync passes, so
        // only they are revalidated. The list is copied because each await re-renders.
        foreach (var m in _table.Movements.Where(m => m.CameraRollDeg is null).ToList())
            await ValidateAsync(m);
    }

    private void SetMoveRoll(RobotMovement m, object? value)
    {
        // An empty or unparsable value clears the movement's roll to null, so it inherits the
        // table roll. Anything else is rounded to 0.1 and clamped to ±174.
        m.CameraRollDeg = string.IsNullOrEmpty(value?.ToString()) || Parse(value) is not { } deg
            ? null
            : Math.Clamp(Math.Round(deg, 1), -MaxRollDeg, MaxRollDeg);
        Changed(m);
    }

    /// <summary>
    /// Inserts a copy of the waypoint at idx directly after it. Its joint array is cloned so
    /// editing one point does not change the other, and a missing duration becomes 1000 ms.
    /// </summary>
    private void AddPointAfter(RobotMovement m, int idx)
    {
        var src = m.Waypoints[idx];
        var list = m.Waypoints.ToList();
        list.Insert(idx + 1, new JointWaypoint
        {
            Joints = (double[]?)src.Joints?.Clone(),
            SpeedJ = src.SpeedJ, AccJ = src.AccJ,
            DurationMs = src.DurationMs ?? 1000,
            Cp = src.Cp,
            CameraRollDeg = src.CameraRollDeg,
        });
        // The movement gets a new list instead of having its current list changed in place.
        m.Waypoints = list;
        Changed(m);
    }

    private void SetPointRoll(RobotMovement m, JointWaypoint wp, object? value)
    {
        wp.CameraRollDeg = string.IsNullOrEmpty(value?.ToString()) || Parse(value) is not { } deg
            ? null
            : Math.Clamp(Math.Round(deg, 1), -MaxRollDeg, MaxRollDeg);
        Changed(m);
    }

    /// <summary>Cp yumuşatma yarıçapı (%0-100); boş bırakmak varsayılanı kullanır.</summary>
    private void SetCp(RobotMovement m, JointWaypoint wp, object? value)
    {
        // Empty or unparsable input clears Cp to null, so the default applies. Otherwise the value
        // is rounded and clamped: 37.4 gives 37 and 102 gives 100.
        var v = Parse(value);
        wp.Cp = v.HasValue ? (int)Math.Clamp(Math.Round(v.Value), 0, 100) : null;
        Changed(m);
    }

    private void RemovePoint(RobotMovement m, int idx)
    {
        // Refuses to go below two jointed waypoints, the same count that hides the remove button.
        if (m.Waypoints.Count(w => w.Joints != null) <= 2) return;
        var list = m.Waypoints.ToList();
        list.RemoveAt(idx);
        m.Waypoints = list;
        Changed(m);
    }

    private void SetJoint(RobotMovement m, JointWaypoint wp, int joint, object? value)
    {
        if (Parse(value) is not { } deg || wp.Joints == null) return;
        // Writes into the waypoint's joint array in place. Unparsable input, or a waypoint without
        // joints, changes nothing.
        wp.Joints[joint] = deg;
        Changed(m);

        // Elle girilen eklem değeri Oto Kafa ile çakışmasın diye onu durdururuz.
        if (Robotics.SupportsLiveControl)
            Robotics.StopAutoHead();
    }

    /// <summary>Hareket için kendi PNG simgesini yükler.</summary>
    private async Task UploadIconAsync(RobotMovement m)
    {
        try
        {
            // Lets the user pick a single image file; a cancelled or empty pick simply returns.
            var pick = await FilePicker.PickAsync(FileType.Image, false);
            if (!pick.Success || pick.FileResults?.FirstOrDefault() is not { } file)
                return;

            // Dosyanın okunup dönüştürülmesi UI iş parçacığını tutmasın.
            var (key, error) = await Task.Run(() => IconImages.Import(file.FullPath));
            // Import returns either a key or an error text, and the error is shown as a toast.
            if (key == null)
            {
                ToastService.Show(error ?? "", durationMs: 5000);
                return;
            }

            m.IconKey = key;
            Changed(m);
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Any failure while picking or importing is shown as a toast rather than thrown out of
            // the click handler.
            ToastService.Show(ex.Message, durationMs: 5000);
        }
    }

    private void SetSpeed(RobotMovement m, object? value)
    {
        if (Parse(value) is not { } v) return;
        // Rounded and clamped to the slider's 10 to 100 range, so 7 gives 10 and 62.4 gives 62.
        // Unparsable input is ignored.
        m.SpeedPercent = Math.Clamp((int)Math.Round(v), 10, 100);
        Changed(m);
    }

    private void SetDuration(RobotMovement m, JointWaypoint wp, object? value)
    {
        var v = Parse(value);
        // Only a positive value is kept, rounded to whole milliseconds, so 1234.6 gives 1235.
        // Zero, negative or empty input clears the duration to null.
        wp.DurationMs = v is > 0 ? (int)Math.Round(v.Value) : null;
        Changed(m);
    }

    private void SetName(RobotMovement m, object? value)
    {
        // The name is trimmed, and blank input keeps the old name. Length is limited only by the
        // input's maxlength of 40.
        if (value?.ToString()?.Trim() is not { Length: > 0 } name) return;
        m.DisplayName = name;
        Changed(m);
    }

    /// <summary>Hareket noktası X/Y/Z düzenlenince kendi hedefi olmayan hareketler yeniden
    /// doğrulanır — hedef değişince özet bayat kalamaz.</summary>
    private async Task SetPosePoint(int axis, object? value)
    {
        // A missing or short target starts from zeros, so setting Y to 500 on a table without a
        // target gives [0, 500, 0].
        if (_table == null || Parse(value) is not { } v) return;
        // Dizi kopyalanır; aynı nesneyi paylaşan anlık görüntüler değişmesin.
        var d = _table.LookAtTargetMm is { Length: > 2 } ? (double[])_table.LookAtTargetMm.Clone() : new double[3];
        d[axis] = v;
        _table.LookAtTargetMm = d;
        MarkDirty();
        // Movements with their own target do not depend on the table point, so only those with a
        // null target are revalidated.
        foreach (var m in _table.Movements.Where(m => m.LookAtTargetMm is null).ToList())
            await ValidateAsync(m);
    }

    /// <summary>Hareket noktasından bağımsız bu hareket için hedef/bakış aç.
    /// Varsayılan hareket noktasının o anki değerinden başlar.</summary>
    private void SetOverride(RobotMovement m, bool on)
    {
        // Turning the override on starts from a copy of the table point, or zeros when there is
        // none. Turning it off sets null, so the movement goes back to the table point.
        m.LookAtTargetMm = on ? (double[])(_table?.LookAtTargetMm?.Clone() ?? new double[3]) : null;
        Changed(m);
    }

    private void SetTarget(RobotMovement m, int axis, object? value)
    {
        if (Parse(value) is not { } v) return;
        var cur = m.LookAtTargetMm;
        // A missing or short own target starts from a copy of the table point before the axis is
        // written.
        var p = cur is { Length: > 2 } ? (double[])cur.Clone() : (double[])(_table?.LookAtTargetMm?.Clone() ?? new double[3]);
        p[axis] = v;
        m.LookAtTargetMm = p;
        Changed(m);
    }

    /// <summary>
    /// Adds a movement based on the first one in the list, with an id built from "Custom" and the
    /// UTC time to the second. On a clash it appends -2, -3 and so on, so two adds in the same
    /// second give the bare id and then the "-2" id.
    /// </summary>
    private void AddMovement()
    {
        if (_table == null) return;

        // source is null when the table has no movements, and then no waypoint list is passed to
        // the constructor.
        var source = _table.Movements.FirstOrDefault();
        var baseId = "Custom" + DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        var id = baseId;
        for (var n = 2; _table.Movements.Any(x => x.Id == id); n++)
            id = baseId + "-" + n.ToString(CultureInfo.InvariantCulture);
        var next = new RobotMovement(
            id,
            T("GlambotMoveNewName"),
            // Başlangıç noktaları listedeki ilk hareketten kopyalanır.
            source?.Waypoints.Select(w => new JointWaypoint
            {
                Joints = (double[]?)w.Joints?.Clone(), SpeedJ = w.SpeedJ, AccJ = w.AccJ,
                DwellMs = w.DwellMs, DurationMs = w.DurationMs,
            }).ToList())
        {
            // The target array is cloned like the waypoint joints, so editing the new movement's
            // target does not change the first movement's.
            LookAtTargetMm = (double[]?)source?.LookAtTargetMm?.Clone(),
            CameraRecommendation = source?.CameraRecommendation,
            VideoTimeline = source?.VideoTimeline,
        };
        _table.Movements.Add(next);
        // The new movement's panel opens right away, and MarkDirty starts the autosave timer.
        _open.Add(id);
        MarkDirty();
    }

    private void Remove(RobotMovement m)
    {
        // Removes the movement and its cached result. A panel id left in _open has no effect once
        // the movement is gone.
        _table?.Movements.Remove(m);
        _results.Remove(m.Id);
        MarkDirty();
    }

    private void ResetToPackage()
    {
        // Swaps in the service's package table and clears all results. It is marked dirty, so the
        // next autosave writes it over the current file.
        _table = Robotics.GetPackageMovementTable();
        _results.Clear();
        MarkDirty();
    }

    /// <summary>
    /// Validates one movement against the table-wide look-at point and roll, with 0 when no roll is
    /// set. The result, including null, replaces the cached one and triggers a re-render unless the
    /// component is disposed.
    /// </summary>
    private async Task<MovementValidationResult?> ValidateAsync(RobotMovement m)
    {
        var result = await Robotics.ValidateDataMovementAsync(m, _table?.LookAtTargetMm, _table?.CameraRollDeg ?? 0);
        _results[m.Id] = result;
        if (!_disposed) StateHasChanged();
        return result;
    }

    private async Task SaveAsync(bool asDefault)
    {
        // Returns without a message when no table is loaded or another save is running.
        if (_table == null || _busy) return;
        _busy = true;
        try
        {
            foreach (var movement in _table.Movements.Where(m => GlambotIconImageResolver.IsImageKey(m.IconKey)))
            {
                movement.IconKey = IconImages.CompleteKey(movement.IconKey);
            }

            var validated = true;
            // Same validation pass as the autosave, but it reports through toasts. The first
            // invalid movement opens its panel and stops the save, while a missing validator only
            // turns the success toast into a warning.
            foreach (var m in _table.Movements.ToList())
            {
                var result = await ValidateAsync(m);
                if (result == null)
                {
                    // Doğrulayıcı yoksa kaydederiz ama kullanıcıyı uyarırız.
                    validated = false;
                    continue;
                }
                if (!result.IsValid)
                {
                    _open.Add(m.Id);
                    ToastService.Show($"{Name(m)}: {T("GlambotMoveInvalid")}", durationMs: 5000);
                    return;
                }
            }

            // The footer always calls this with true. The default path treats a non-null return
            // from the service as an error text and shows it.
            if (asDefault)
            {
                var error = await Robotics.SaveMovementTableAsDefaultAsync(_table);
                if (error != null)
                {
                    ToastService.Show(string.Format(T("GlambotMoveDefaultFailed"), error), durationMs: 5000);
                    return;
                }

                ToastService.Show(T("GlambotMoveSavedDefault"), type: ToastType.Success, durationMs: 5000);
            }
            else
            {
                await Robotics.SaveMovementTableAsync(_table);
                ToastService.Show(
                    validated ? T("GlambotMoveSaved") : T("GlambotMoveNoValidator"),
                    type: validated ? ToastType.Success : ToastType.Warning,
                    durationMs: 5000);
            }

            // Reloads from the service after a successful save, which clears _dirty and every
            // cached result.
            Reload();
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    // ---- Canlı kontrol

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The first live read waits until after the first render. If the arm is not ready yet,
        // OnStateChanged keeps trying on later service events.
        if (firstRender && Robotics.SupportsLiveControl)
            await RefreshLiveAsync();
    }

    private async Task RefreshLiveAsync()
    {
        // A null read keeps the previous live pose. A successful one also refreshes the
        // description against the table point.
        var joints = await Robotics.ReadLiveJointsAsync();
        if (joints == null) return;
        _liveJoints = joints;
        _liveDescription = Robotics.DescribePoint(joints, _table?.LookAtTargetMm);
        StateHasChanged();
    }

    /// <summary>
    /// Turns a relative step into an absolute target from the cached angle, so J3 at 42.5 with +5
    /// aims at 47.5. Without six cached joints it does nothing.
    /// </summary>
    private Task StepAsync(int joint, double delta)
        => _liveJoints is not { Length: > 5 } live
            ? Task.CompletedTask
            : MoveJointLiveAsync(joint, live[joint] + delta);

    /// <summary>
    /// Unparsable input from the slider or number box sends no move.
    /// </summary>
    private Task SetJointLiveAsync(int joint, object? value)
        => Parse(value) is { } target ? MoveJointLiveAsync(joint, target) : Task.CompletedTask;

    /// <summary>Tek eklemi sınırlar içinde hedef açıya götürür; diğer eklemler kolun
    /// o anki değerinde kalır.</summary>
    private async Task MoveJointLiveAsync(int joint, double target)
    {
        // Ignores new requests while a live operation is running, so quick clicks never stack
        // moves.
        if (_liveBusy) return;
        _liveBusy = true;

        double[]? current;
        try
        {
            // A fresh read is preferred, so the other joints keep the arm's real angles, and the
            // cache is the fallback. If the read throws, the busy flag is cleared before the
            // exception is passed on.
            current = await Robotics.ReadLiveJointsAsync() ?? _liveJoints;
        }
        catch
        {
            _liveBusy = false;
            throw;
        }
        if (current is not { Length: > 5 })
        {
            _liveBusy = false;
            ToastService.Show(T("GlambotLiveFailed"), durationMs: 5000);
            return;
        }

        // The target is clamped to the selected robot's limits, so with limits of -175 and 175 a
        // target of 190 is sent as 175.
        if (JointLimit(joint) is { } limits)
            target = Math.Clamp(target, limits[0], limits[1]);

        // Only the chosen joint changes; the clone keeps the current array untouched in case the
        // move fails.
        var next = (double[])current.Clone();
        next[joint] = Math.Round(target, 2);

        _liveBusy = true;
        // Re-renders before the move, so the joint controls show as disabled while the arm
        // travels.
        StateHasChanged();
        try
        {
            var moved = await Robotics.MoveJointsManualAsync(next, _liveSpeed);
            // A null result means the move failed; the cached pose is left unchanged.
            if (moved == null)
            {
                ToastService.Show(T("GlambotLiveFailed"), durationMs: 5000);
                return;
            }

            _liveJoints = moved;
            _liveDescription = Robotics.DescribePoint(moved, _table?.LookAtTargetMm);
        }
        finally
        {
            _liveBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>Oto Kafa modunu açar; bakılan nokta erişilemezse kullanıcı uyarılır.</summary>
    private async Task StartAutoHeadAsync()
    {
        // The live controls are locked while auto-head starts. A successful start replaces the
        // live pose; an unreachable look-at point gives a warning toast.
        _liveBusy = true;
        StateHasChanged();
        try
        {
            try
            {
                var joints = await Robotics.StartAutoHeadAsync();
                if (joints != null)
                {
                    _liveJoints = joints;
                    _liveDescription = Robotics.DescribePoint(joints, _table?.LookAtTargetMm);
                }
            }
            catch (LookAtUnreachableException)
            {
                ToastService.Show(T("GlambotLiveUnreachable"), type: ToastType.Warning, durationMs: 5000);
            }
        }
        finally
        {
            _liveBusy = false;
            // Whatever the outcome, the unlock is followed by a fresh read, so the panel shows
            // where the arm really is.
            await RefreshLiveAsync();
        }
    }

    /// <summary>Tek eklemi verilen adım kadar oynatır.</summary>
    private async Task JogAsync(int joint, double delta)
    {
        double[]? joints;
        try
        {
            // The service jogs one joint by a relative amount and returns the resulting pose. An
            // unreachable look-at point is reported as a warning, and a null pose as a failure.
            joints = await Robotics.JogJointAsync(joint, delta);
        }
        catch (LookAtUnreachableException)
        {
            ToastService.Show(T("GlambotLiveUnreachable"), type: ToastType.Warning, durationMs: 5000);
            return;
        }

        if (joints == null)
        {
            ToastService.Show(T("GlambotLiveFailed"), durationMs: 5000);
            return;
        }

        _liveJoints = joints;
        _liveDescription = Robotics.DescribePoint(joints, _table?.LookAtTargetMm);
        StateHasChanged();
    }

    private async Task StopAsync()
    {
        // Asks the service to stop the live motion, then always shows the stopped warning.
        await Robotics.StopLiveAsync();
        ToastService.Show(T("GlambotLiveStopped"), type: ToastType.Warning, durationMs: 5000);
    }

    /// <summary>
    /// Sends the arm to the waypoint at idx of this movement, using the service's own path and
    /// speed.
    /// </summary>
    private Task GoToPointAsync(RobotMovement m, int idx) => Robotics.MoveToMovementPointAsync(m, idx);

    /// <summary>Hareketi seçilen noktadan itibaren %25 hızla oynatır.</summary>
    private Task PlayFromAsync(RobotMovement m, int idx) => Robotics.PlayFromPointAsync(m, idx, 25);

    /// <summary>Canlı kontrol varsa hareketi kendi hızıyla baştan oynatır; yoksa
    /// kayıtlı hareket olarak çalıştırır.</summary>
    private Task RunAsync(RobotMovement m) => !Robotics.SupportsLiveControl
        ? Robotics.RunDataMovementAsync(m.Id)
        : Robotics.PlayFromPointAsync(m, 0, m.SpeedPercent);

    private async Task SetHereAsync(RobotMovement m, JointWaypoint wp)
    {
        // Reads the arm's current pose. The pattern requires both Success and a joint array, so
        // any other outcome goes to the failure toast.
        var capture = await Robotics.CaptureCurrentPointAsync();
        if (capture is not { Success: true, Point.Joints: { } joints })
        {
            // Okuma başarısızsa sebebini gösteririz.
            var message = capture?.Failure switch
            {
                PointCaptureFailure.Moving => T("GlambotLiveMoving"),
                PointCaptureFailure.Stale => T("GlambotLiveStale"),
                PointCaptureFailure.Fault => T("GlambotLiveFault"),
                _ => T("GlambotLiveFailed"),
            };
            ToastService.Show(message, durationMs: 5000);
            return;
        }

        // Yazmadan önce geri alınacak değeri saklarız.
        if (wp.Joints != null)
            _undo.Push((m, wp, (double[])wp.Joints.Clone()));

        // Copies at most the first three joints, rounded to two decimals, matching the three
        // inputs each waypoint shows. The remaining entries of the array keep their values.
        for (var j = 0; j < 3 && j < joints.Length; j++)
            wp.Joints![j] = Math.Round(joints[j], 2);
        // Reuses the captured pose as the live cache, which avoids a second read.
        _liveJoints = joints;
        Changed(m);
        StateHasChanged();
    }

    private void Undo()
    {
        // Restores the whole saved array on the waypoint and marks that movement changed, so it is
        // revalidated and autosaved like any other edit.
        if (_undo.Count == 0) return;
        var (m, wp, before) = _undo.Pop();
        wp.Joints = before;
        Changed(m);
        StateHasChanged();
    }

    // ---- Tarif ve doğrulama çıktısı

    /// <summary>Noktanın hedefe göre konumunu okunur metne çevirir.</summary>
    private string DescribeText(PointDescription? d)
    {
        // Returns an empty string when no horizontal distance is known. Distances are divided by
        // 1000 into metres, so 2350 mm is shown as 2.35, and missing values count as 0.
        if (d?.HorizontalDistanceMm is not { } horizontal) return "";
        return string.Format(
            UiCulture,
            T("GlambotLiveDescribe"),
            horizontal / 1000,
            (d.HeightAboveTargetMm ?? 0) / 1000,
            d.AimErrorDeg ?? 0,
            (d.DistanceMm ?? 0) / 1000);
    }

    private string Times(MovementValidationResult r)
    {
        // Empty when the result has no robot time. Otherwise robot seconds and output video
        // seconds are formatted into the localized timing text.
        if (r.RobotSeconds is null) return "";
        return "· " + string.Format(
            UiCulture,
            T("GlambotMoveTimes"),
            r.RobotSeconds.Value,
            r.OutputVideoSeconds ?? 0);
    }

    /// <summary>Sorunu ham mesaj yerine uygulama dilinde, sayıları ayrı biçimleyerek anlatır.</summary>
    private string IssueText(MovementIssue i)
    {
        // Issue point indexes are zero-based, so one is added for display, and a missing index
        // counts as the first point. An aim drift issue at index 2 names points 2 and 3. Unknown
        // kinds fall back to the issue's own message.
        var point = (i.PointIndex ?? 0) + 1;
        return i.Kind switch
        {
            MovementIssueKind.JointLimit =>
                string.Format(UiCulture, T("GlambotIssueJointOutOfRange"), point, (i.JointIndex ?? 0) + 1, i.Value ?? 0, i.Limit ?? 0),
            MovementIssueKind.AimUnreachable =>
                string.Format(UiCulture, T("GlambotIssueLookAtUnreachable"), point),
            MovementIssueKind.WristConfigurationWarning =>
                string.Format(UiCulture, T("GlambotIssueWristSingularity"), point),
            MovementIssueKind.PointCount => T("GlambotIssueNoPoints"),
            MovementIssueKind.SpeedScaled => T("GlambotIssueSlowed"),
            MovementIssueKind.NoTarget => T("GlambotIssueNoLookAt"),
            MovementIssueKind.AimDrift =>
                string.Format(UiCulture, T("GlambotIssueAimDrift"), point - 1, point, i.Value ?? 0),
            _ => i.Message,
        };
    }

}
