/*
 * Blazor component that shows a large 3D preview of the selected robot, plans the chosen movement
 * and plays it back inside a JavaScript module, with a second canvas for the camera view.
 * Rendering builds a toolbar with a movement selector, a play button, a time slider and a time
 * label, and sits above a stage with two canvases. After the first render the module is imported
 * and given both canvases. Every later change from the shared preview state or the robotics
 * service runs RefreshAsync, which loads model meshes, picks a movement, debounces and plans it
 * off the UI thread, and pushes the result to JS. Playback time flows back through the two
 * JSInvokable callbacks.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.Services;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Diagnostics;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Components
{
    /// <summary>
    /// Büyük 3D önizleme: atanmış link mesh'lerinin yüklenmesi, seçili hareketin
    /// planlanıp oynatılması, oynatım bandı ve ikinci bir canlı kamera görünümü.
    /// Oynatım JS modülünde sürülür.
    /// </summary>
    public class GlambotPreview3D : ComponentBase, IAsyncDisposable
    {
        [Inject] private SettingsL10n L10n { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        /// <summary>
        /// Shared preview state: it supplies the movement table and the wanted movement id, and its
        /// Changed event triggers a refresh.
        /// </summary>
        [Inject] private GlambotPreviewState Preview { get; set; }
        [Inject] private GalriVio.Client.RoboticsLibrary.Interfaces.IRoboticsService Robotics { get; set; }

        /// <summary>
        /// Canvas references are captured during rendering, so they are only usable after the first
        /// render.
        /// </summary>
        private ElementReference _scene;
        private ElementReference _cam;
        private IJSObjectReference _module;
        private DotNetObjectReference<GlambotPreview3D> _self;
        /// <summary>
        /// Handle returned by the module's create call and passed to every later module call.
        /// </summary>
        private int _id;

        /// <summary>
        /// Key of the model last sent to JS; comparing against it avoids resending the model and
        /// its meshes on every refresh.
        /// </summary>
        private string _modelKey;
        private string _movementId;
        private GlambotScenePlan _plan;
        /// <summary>
        /// Mirror playback state in JS; JS updates them through OnPlaybackTime and OnPlaybackEnded.
        /// </summary>
        private bool _playing;
        private double _time;
        private string _message;

        /// <summary>
        /// Together these drop stale work: the token cancels a pending debounce or plan, the
        /// version rejects late results, and the signature skips replanning unchanged input.
        /// </summary>
        private int _planVersion;
        private CancellationTokenSource _planCts;
        private string _planSignature;

        /// <summary>
        /// Emitted as raw markup at the end of every render.
        /// </summary>
        private const string Styles = """
<style>
    .g3d-hero { background:#15171c; border-radius:14px; overflow:hidden; margin-bottom:18px; }
    .g3d-bar { display:flex; align-items:center; gap:10px; padding:10px 12px; background:#1c1f26; }
    .g3d-select { background:#262a33; color:#e6e8ee; border:1px solid #3a3f4a; border-radius:8px; padding:6px 10px; font-size:13px; }
    .g3d-btn { background:#2f3542; color:#fff; border:none; border-radius:8px; width:38px; height:32px; font-size:13px; cursor:pointer; touch-action:manipulation; }
    .g3d-btn:disabled { opacity:.4; }
    .g3d-range { flex:1; }
    .g3d-time { color:#aab0bd; font-size:12px; min-width:84px; text-align:right; font-variant-numeric:tabular-nums; }
    .g3d-stage { position:relative; display:flex; height:360px; }
    .g3d-scene { flex:1; width:100%; height:100%; display:block; touch-action:none; }
    .g3d-cam { width:220px; padding:8px 10px; border-left:1px solid #262a33; display:flex; flex-direction:column; gap:6px; }
    .g3d-cam-title { color:#e6e8ee; font-size:12px; font-weight:600; }
    .g3d-camcanvas { width:100%; aspect-ratio:3/4; max-height:300px; background:#0e0f13; border-radius:6px; display:block; }
    .g3d-msg { position:absolute; left:12px; bottom:10px; color:#f3c06b; font-size:12px; background:rgba(0,0,0,.45); padding:4px 8px; border-radius:6px; }
</style>
""";

        private string T(string key) => L10n.Text(key, "Robotics");
        /// <summary>
        /// Zero when there is no plan, so the slider range collapses to 0..0.
        /// </summary>
        private double Max => _plan?.TotalSeconds ?? 0;
        /// <summary>
        /// Falls back to the service's editable table when the shared state has none.
        /// </summary>
        private RobotMovementTable Table => Preview.Table ?? Robotics.GetEditableMovementTable();

        private IEnumerable<RobotMovement> Movements => Table?.Movements ?? Enumerable.Empty<RobotMovement>();

        private string MoveName(RobotMovement m) =>
        GalriVio.Client.RoboticsLibrary.Localization.RoboticsGuestContent.MovementName(
            m.Id, m.DisplayName, System.Globalization.CultureInfo.CurrentUICulture);

        /// <summary>
        /// The sequence numbers are fixed per source position for diffing; keep each one unique and
        /// stable when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var hasFrames = (_plan?.Frames.Count ?? 0) > 0;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "g3d-hero");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "g3d-bar");

            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "class", "g3d-select");
            // Binding value to _movementId keeps the dropdown in step after RefreshAsync changes
            // the selection.
            builder.AddAttribute(6, "value", _movementId);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMovementChanged));
            foreach (var movement in Movements)
            {
                builder.OpenElement(8, "option");
                builder.AddAttribute(9, "value", movement.Id);
                builder.AddContent(10, MoveName(movement));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n        ");

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "g3d-btn");
            // Play and seek are disabled until a plan with at least one frame exists.
            builder.AddAttribute(14, "disabled", !hasFrames);
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePlay));
            builder.AddContent(16, _playing ? "❚❚" : "▶");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n        ");

            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "class", "g3d-range");
            builder.AddAttribute(20, "type", "range");
            builder.AddAttribute(21, "min", "0");
            // Invariant culture keeps a dot as the decimal separator, so 12.5 is written as "12.5"
            // and not "12,5", matching the parse in OnSeek.
            builder.AddAttribute(22, "max", Max.ToString(inv));
            builder.AddAttribute(23, "step", "0.01");
            builder.AddAttribute(24, "value", _time.ToString(inv));
            builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSeek));
            builder.AddAttribute(26, "disabled", !hasFrames);
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n        ");

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "g3d-time");
            // The label reads, for example, "3.2 / 12.5 s".
            builder.AddContent(30, _time.ToString("0.0", inv));
            builder.AddContent(31, " / ");
            builder.AddContent(32, Max.ToString("0.0", inv));
            builder.AddContent(33, " s");
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(34, "\r\n    ");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "g3d-stage");

            builder.OpenElement(37, "canvas");
            builder.AddAttribute(38, "class", "g3d-scene");
            builder.AddElementReferenceCapture(39, r => _scene = r);
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n        ");

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "g3d-cam");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "g3d-cam-title");
            builder.AddContent(45, T("Glambot3DCameraView"));
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n            ");
            builder.OpenElement(47, "canvas");
            builder.AddAttribute(48, "class", "g3d-camcanvas");
            builder.AddElementReferenceCapture(49, r => _cam = r);
            builder.CloseElement();
            builder.CloseElement();

            // The overlay appears only while a setup error, planner error or missing-model notice
            // is set.
            if (_message != null)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "g3d-msg");
                builder.AddContent(52, _message);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n\r\n");
            builder.AddMarkupContent(54, Styles);
        }

        protected override void OnInitialized()
        {
            // Both handlers are removed again in DisposeAsync.
            Preview.Changed += OnPreviewChanged;
            Robotics.StateChanged += OnRoboticsChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Set up only once, because the canvas references exist only after the first render.
            if (!firstRender)
                return;
            try
            {
                _module = await JS.InvokeAsync<IJSObjectReference>("import", "./js/glambot3d/glambot3d.js");
                _self = DotNetObjectReference.Create(this);
                // Passing the .NET reference lets the module call OnPlaybackTime and
                // OnPlaybackEnded on this instance.
                _id = await _module.InvokeAsync<int>("create", _scene, _cam, _self);
                await RefreshAsync();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // A failure here leaves _module unusable, so the error is shown in the overlay and
                // traced.
                _message = ex.Message;
                Trace.WriteLine($"[GLAMBOT3D] acilis hatasi: {ex.GetType().Name} {ex.Message}");
                StateHasChanged();
            }
        }

        /// <summary>
        /// InvokeAsync moves the refresh onto the renderer's context; the returned task is
        /// discarded.
        /// </summary>
        private void OnPreviewChanged(object s, EventArgs e) => _ = InvokeAsync(RefreshAsync);

        private void OnRoboticsChanged(object s, EventArgs e)
        {
            // Robotics changes that keep the same model key are ignored here.
            var key = GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.ModelFor(Robotics.SelectedRobot?.Value)?.Key;
            if (key == _modelKey)
                return;
            // When the model changes, the shared state is reset to a fresh editable table with no
            // movement, and the signature is cleared so a new plan is forced.
            Preview.Update(Robotics.GetEditableMovementTable(), null);
            _planSignature = null;
            _ = InvokeAsync(RefreshAsync);
        }

        private async Task RefreshAsync()
        {
            // A no-op until the module exists; the first render calls it once setup is done.
            if (_module == null)
                return;
            var robot = Robotics.SelectedRobot?.Value;

            var key = GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.ModelFor(robot)?.Key;
            // On a model change, the model description is sent first, then one mesh per link that
            // has one, keyed by link index.
            if (key != _modelKey)
            {
                _modelKey = key;
                var model = GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.DescribeModel(robot);
                if (model != null)
                {
                    await _module.InvokeVoidAsync("setModel", _id, model);
                    for (var i = 0; i < model.Links.Count; i++)
                    {
                        if (!model.Links[i].HasMesh)
                            continue;
                        var bytes = GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.ReadMesh(robot, i);
                        if (bytes != null)
                            await _module.InvokeVoidAsync("setMesh", _id, i, bytes);
                    }
                }
            }

            var table = Table;
            var wanted = Preview.MovementId;
            // Selection order: the shared state's id if the table contains it, else the current id
            // if still present, else the first movement. Example: the shared id "b" was deleted
            // and the current id is "a", so "a" is kept.
            if (table != null && (wanted == null || table.Find(wanted) == null))
                wanted = _movementId != null && table.Find(_movementId) != null ? _movementId : table.Movements?.FirstOrDefault()?.Id;
            _movementId = wanted;

            // The signature joins the model key, movement id and serialized table; it is stored
            // only after a plan completes, so an interrupted plan is retried.
            var signature = $"{key}|{wanted}|{table?.ToJson()}";
            if (signature == _planSignature)
                return;

            // Cancel any pending refresh, then wait 300 ms, so a burst of edits plans only the
            // last one.
            _planCts?.Cancel();
            var cts = _planCts = new CancellationTokenSource();
            var version = ++_planVersion;
            try
            {
                await Task.Delay(300, cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            var movement = wanted != null ? table?.Find(wanted) : null;
            // Nothing can be planned: clear the plan, show a notice only when there is no model,
            // and send a scene with a 1200 mm pedestal when there is no table.
            if (table == null || movement == null || key == null)
            {
                _plan = null;
                _message = key == null ? T("Glambot3DNoModel") : null;
                await _module.InvokeVoidAsync("setScene", _id, new { PedestalMm = table?.PedestalHeightMm ?? 1200.0, TargetMm = table?.LookAtTargetMm });
                await _module.InvokeVoidAsync("setPlan", _id, null);
                if (key != null)
                {
                    var model = GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.ModelFor(robot);
                    // With a model but no movement, the robot is posed with every joint at zero.
                    var pose = model == null ? null : GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.PoseFrame(robot, new double[model.JointCount]);
                    if (pose != null)
                        await _module.InvokeVoidAsync("setPose", _id, (object)pose);
                }
                StateHasChanged();
                return;
            }

            GlambotScenePlan plan;
            try
            {
                // Planning runs on a pool thread and observes the same token as the debounce.
                plan = await Task.Run(() => GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.PlanAsync(robot, table, movement, cts.Token), cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            // A newer refresh may have started while planning; its result wins, so this one is
            // dropped.
            if (version != _planVersion || cts.IsCancellationRequested)
                return;

            _plan = plan;
            _planSignature = signature;
            // Known error codes map to localized text, other codes are shown as they are, and a
            // null error falls through to null and clears the overlay.
            _message = plan.Error switch
            {
                "unreachable" => T("Glambot3DUnreachable"),
                "model" => T("Glambot3DNoModel"),
                _ => plan.Error
            };
            // Playback is stopped and rewound before the new scene and plan are sent.
            _playing = false;
            _time = 0;
            await _module.InvokeVoidAsync("play", _id, false);
            await _module.InvokeVoidAsync("setScene", _id, new { plan.PedestalMm, plan.TargetMm, plan.VerticalFovDeg, plan.Aspect });
            await _module.InvokeVoidAsync("setPlan", _id, plan);
            // An empty plan still shows the first waypoint that has joints, as a static pose.
            if (plan.Frames.Count == 0)
            {
                var joints = movement.Waypoints.FirstOrDefault(w => w.Joints != null)?.Joints;
                if (joints != null)
                {
                    var model = GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.ModelFor(robot);
                    double[] pose = null;
                    if (model != null)
                    {
                        pose = new double[model.JointCount];
                        // The copy is fitted to the model's joint count: with 4 waypoint joints
                        // and 6 model joints, the last two stay 0; extra waypoint joints are
                        // dropped.
                        Array.Copy(joints, pose, Math.Min(joints.Length, pose.Length));
                        pose = GalriVio.Client.RoboticsLibrary.Services.GlambotScenePlanner.PoseFrame(robot, pose);
                    }
                    if (pose != null)
                        await _module.InvokeVoidAsync("setPose", _id, pose);
                }
            }
            StateHasChanged();
        }

        private void OnMovementChanged(ChangeEventArgs e)
        {
            var id = e.Value?.ToString();
            // Empty values are ignored; the selection is not stored locally but goes to the shared
            // preview state.
            if (!string.IsNullOrEmpty(id))
                Preview.Select(id);
        }

        private async Task TogglePlay()
        {
            if (_module == null)
                return;
            _playing = !_playing;
            // Pressing play at the end restarts from zero. Example: with Max 12.5 and _time
            // 12.495, the check 12.495 >= 12.49 holds, so playback rewinds.
            if (_playing && _time >= Max - 0.01)
            {
                _time = 0;
                await _module.InvokeVoidAsync("seek", _id, 0.0);
            }
            await _module.InvokeVoidAsync("play", _id, _playing);
        }

        private async Task OnSeek(ChangeEventArgs e)
        {
            // Parsed with the invariant culture to match how the slider value is written.
            if (_module == null || !double.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var t))
                return;
            _time = t;
            // Scrubbing pauses playback so JS does not overwrite the position the user chose.
            if (_playing)
            {
                _playing = false;
                await _module.InvokeVoidAsync("play", _id, false);
            }
            await _module.InvokeVoidAsync("seek", _id, t);
        }

        [JSInvokable]
        public void OnPlaybackTime(double t)
        {
            _time = t;
            StateHasChanged();
        }

        [JSInvokable]
        public void OnPlaybackEnded()
        {
            _playing = false;
            _time = Max;
            StateHasChanged();
        }

        public async ValueTask DisposeAsync()
        {
            // Handlers are detached first so no refresh starts during teardown, and any pending
            // debounce or plan is cancelled.
            Preview.Changed -= OnPreviewChanged;
            Robotics.StateChanged -= OnRoboticsChanged;
            _planCts?.Cancel();
            try
            {
                // The JS side may already be gone while the component is being disposed, so those
                // two exceptions are swallowed.
                if (_module != null)
                {
                    await _module.InvokeVoidAsync("dispose", _id);
                    await _module.DisposeAsync();
                }
            }
            catch (JSDisconnectedException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // The .NET reference is released last, after the module can no longer call back.
            _self?.Dispose();
        }
    }
}
