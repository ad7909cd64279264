/*
 * Builds the Glambot page's markup by hand and reads every value it shows from the injected
 * GlambotViewModel. User actions go back to that view model, or to the settings store, through
 * event callbacks. OnInitialized fills the layout header, loads the view model and subscribes to
 * its PropertyChanged and to culture changes, and both of those only trigger a re-render.
 * Sections, sliders and buttons go through small helpers that wrap their markup in render-tree
 * regions, so each helper numbers its own frames from zero. Dispose detaches both handlers and
 * then disposes the view model.
 */
using System.ComponentModel;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.RoboticsLibrary.Core.Constants;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// Glambot settings page: robot choice and connection state, test poses and movements, the
/// event's video timing, and the 3D preview and movement editor. Without the
/// <c>glambotrobotarm</c> plan feature only the upgrade banner shows.
/// </summary>
[Route("/glambot")]
public class GlambotSettings : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private GlambotViewModel ViewModel { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;
    /// <summary>
    /// The settings store is read directly only for the movement offset slider's current value;
    /// every other value comes from the view model.
    /// </summary>
    [Inject] private ISettingsService Settings { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Both style components are emitted before the page div on every render, so the locked
        // banner is styled too.
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();
        builder.OpenComponent<GlambotPageStyles>(1);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "glambot-page");

        // The locked branch closes the outer glambot-page div before returning, which keeps opens
        // and closes balanced in the render tree.
        if (!ViewModel.IsGlambotAllowed)
        {
            builder.OpenComponent<PlanLockedBanner>(4);
            builder.AddComponentParameter(5, "PlanHintFeature", "glambotrobotarm");
            builder.AddComponentParameter(6, "TitleKey", "GlambotUltimateRequired");
            builder.AddComponentParameter(7, "SubKey", "GlambotUltimateRequiredSub");
            builder.AddComponentParameter(8, "ButtonKey", "UpgradeToUltimate");
            // OpenPaywall is wrapped as a parameterless Action, and the callback is created with
            // this page as receiver, so the page re-renders after the click.
            builder.AddComponentParameter(9, "OnUpgrade", EventCallback.Factory.Create(this, new Action(ViewModel.OpenPaywall)));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-card");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "settings-card-body");

        // Each AddSection call opens a region with the sequence passed here, so 14 to 17 and 24
        // only need to be unique and fixed within this frame, not in order.
        AddSection(builder, 14, "GlambotRobot", "GlambotRobotDesc", AddRobotAndStatus);

        // Pose buttons need both a live connection and a robot that reports pose support.
        if (ViewModel.IsConnected && ViewModel.SupportsPoses)
        {
            AddSection(builder, 15, "Pose", "GlambotPoseDesc", b =>
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "glambot-test-buttons");
                AddButton(b, 2, L10n["MoveToZeroPose"], ViewModel.MoveToZeroPose);
                AddButton(b, 3, L10n["MoveToPackingPose"], ViewModel.MoveToPackingPose);
                // Most buttons take their text from the L10n indexer, while the camera
                // installation pose takes it from T and its Robotics resources.
                AddButton(b, 4, T("GlambotCameraInstallationPose"), ViewModel.MoveToCameraInstallationPose);
                AddButton(b, 5, L10n["ZoomIn"], ViewModel.TestZoomIn);
                b.CloseElement();
            });
        }

        if (ViewModel.IsConnected)
        {
            AddSection(builder, 16, "GlambotTestMovements", "GlambotTestMovementsDesc", b =>
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "glambot-test-buttons");
                // A robot with its own movement table offers those; otherwise the built-in
                // movement types.
                if (ViewModel.DataMovements.Count > 0)
                {
                    foreach (var movement in ViewModel.DataMovements)
                    {
                        // Each lambda captures its own id, so every button runs the movement it
                        // was rendered for.
                        var id = movement.Id;
                        // Reusing sequence 2 inside the loop is allowed: buttons with the same
                        // sequence are diffed in order, and AddButton's region isolates their
                        // inner frames.
                        AddButton(b, 2, movement.ToString(), () => ViewModel.RunDataMovement(id));
                    }
                }
                else
                {
                    // Enum.GetValues lists every declared MovementType, ordered by underlying
                    // value.
                    foreach (var type in Enum.GetValues<MovementType>())
                    {
                        var movementType = type;
                        AddButton(b, 3, type.ToString(), () => ViewModel.RunMovement(movementType));
                    }
                }
                b.CloseElement();
            });
        }

        // A robot that runs joint sequences plays the built-in movements from their waypoints: the fine
        // adjustment added to the first joint, and each waypoint to go to.
        if (ViewModel.IsConnected && ViewModel.SupportsJointTuning)
            AddSection(builder, 24, "GlambotWaypoints", "GlambotWaypointsDesc", AddWaypoints);

        // Video timing is shown whenever the plan allows the page, connected or not.
        AddSection(builder, 17, "VideoDuration", "GlambotVideoDesc", AddVideoTiming);

        builder.CloseElement();
        builder.CloseElement();

        // The preview and editor card depends only on motion editing support, and neither
        // component takes parameters from this page.
        if (ViewModel.SupportsMotionEditing)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "settings-card");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "settings-card-body");
            builder.OpenComponent<GlambotPreview3D>(22);
            builder.CloseComponent();
            builder.OpenComponent<GlambotMovementEditor>(23);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the outer glambot-page div opened at sequence 2.
        builder.CloseElement();
    }

    private void AddRobotAndStatus(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "glambot-robot-select");
        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "class", "form-select");
        // With no robot selected the value is null; each option's selected flag below also marks
        // the current robot.
        builder.AddAttribute(4, "value", ViewModel.SelectedRobot?.Value);
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRobotChanged));
        foreach (var robot in ViewModel.Robots)
        {
            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value", robot.Value);
            // For a false boolean, Blazor leaves the selected attribute off entirely.
            builder.AddAttribute(8, "selected", robot.Value == ViewModel.SelectedRobot?.Value);
            builder.AddContent(9, robot.DisplayText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "glambot-status-row");
        // The spinner shows only while searching or connecting, next to the badge.
        if (ViewModel.IsSearchingOrConnecting)
        {
            builder.AddMarkupContent(12, "<div class=\"glambot-spinner\"></div>");
        }
        builder.OpenElement(13, "span");
        // The badge's colour comes from the view model's CSS class, appended after the base class.
        builder.AddAttribute(14, "class", "glambot-badge " + ViewModel.ConnectionStatusCssClass);
        builder.AddContent(15, ViewModel.ConnectionStatusText);
        builder.CloseElement();
        if (ViewModel.ShowClearError)
        {
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "btn btn-outline btn-sm glambot-clear-btn");
            // The Action overload of the factory ignores the mouse arguments and simply calls
            // ClearError.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ClearError));
            builder.AddContent(20, T("GlambotClearError"));
            builder.CloseElement();
        }
        builder.CloseElement();

        // While not connected: where the robot is expected, and whether its driver is missing.
        if (ViewModel.NotConnected && (!ViewModel.IsDriverAvailable || !string.IsNullOrEmpty(ViewModel.ExpectedRobotIp)))
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "glambot-hint glambot-slider-stack-gap");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "glambot-hint-title");
            // The title states the driver problem first when it exists, and otherwise the plain
            // not-connected text.
            builder.AddContent(25, T(ViewModel.IsDriverAvailable ? "GlambotNotConnected" : "GlambotDriverMissing"));
            builder.CloseElement();
            if (!string.IsNullOrEmpty(ViewModel.ExpectedRobotIp))
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "glambot-hint-desc");
                builder.AddContent(28, T("GlambotExpectedIp") + ": " + ViewModel.ExpectedRobotIp);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    private void AddVideoTiming(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "glambot-slider-group");
        // The duration is whole seconds from 1 to 30, and Math.Round uses banker's rounding, so
        // 7.6 becomes 8 and 8.5 becomes 8. The returned task is discarded and the handler returns
        // at once.
        AddSlider(builder, 2, L10n["VideoDuration"], ViewModel.VideoDuration, 1, 30, 1,
            v => _ = ViewModel.SetVideoDurationAsync((int)Math.Round(v)));
        // The slow-motion sliders' maximum follows the current duration, so shortening it to 5
        // caps both sliders at 5 on the next render. The stored start and end values are passed
        // through as they are.
        AddSlider(builder, 3, T("GlambotSlowMotionStart"), ViewModel.VideoSlowMotionStart, 0, ViewModel.VideoDuration, 0.5,
            v => _ = ViewModel.SetSlowMotionStartAsync(v));
        AddSlider(builder, 4, T("GlambotSlowMotionEnd"), ViewModel.VideoSlowMotionEnd, 0, ViewModel.VideoDuration, 0.5,
            v => _ = ViewModel.SetSlowMotionEndAsync(v));
        builder.CloseElement();
    }

    private void AddWaypoints(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "glambot-slider-group");
        // An unset offset reads as 0, and the slider allows -20 to 20 degrees in steps of 1.
        AddSlider(builder, 2, T("GlambotMovementOffset"), Settings.GetValue<double?>(RoboticsSettingsKeys.RobotMovementOffset) ?? 0, -20, 20, 1,
            v => _ = ViewModel.SetRobotMovementOffsetAsync(v), "°");
        builder.CloseElement();
        // Each movement type gets a labelled row, tagged by a data-movement attribute, with one
        // button per waypoint.
        foreach (var type in Enum.GetValues<MovementType>())
        {
            var movement = type;
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "glambot-test-buttons");
            builder.AddAttribute(5, "data-movement", movement.ToString());
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "form-label");
            builder.AddContent(8, movement.ToString());
            builder.CloseElement();
            // The waypoint list is fetched again on each loop test; an empty list leaves the row
            // with only its label.
            for (var i = 0; i < ViewModel.GetMovementWaypoints(movement).Count; i++)
            {
                // The copy is required because a for loop shares i across iterations, so without
                // it every button would capture the final count. A button reads P3 while its index
                // is 2.
                var index = i;
                AddButton(builder, 9, "P" + (index + 1), () => ViewModel.GoToWaypoint(movement, index));
            }
            builder.CloseElement();
        }
    }

    private void OnRobotChanged(ChangeEventArgs e)
    {
        // When no robot matches the chosen value, FirstOrDefault yields null and the selection is
        // cleared.
        var value = e.Value?.ToString();
        ViewModel.SelectedRobot = ViewModel.Robots.FirstOrDefault(r => r.Value == value);
    }

    private void AddSection(RenderTreeBuilder builder, int sequence, string titleKey, string descKey, Action<RenderTreeBuilder> content)
    {
        // The outer region lets each section number its own frames from 0 no matter which sequence
        // the caller passed.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, T(titleKey));
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-label-desc");
        builder.AddContent(9, T(descKey));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-cards");
        // A second region keeps the content callback's frames, which also start at 0, apart from
        // the label frames 0 to 11.
        builder.OpenRegion(12);
        content(builder);
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The unit defaults to seconds, so only the offset slider passes its own unit.
    /// </summary>
    private void AddSlider(RenderTreeBuilder builder, int sequence, string label, double value, double min, double max, double step, Action<double> onChanged, string unit = "s")
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-group");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label");
        // The "0.#" format drops a zero fraction, so 12.0 shows as 12 and 7.5 as 7.5, using the
        // current culture's separator.
        builder.AddContent(4, label + " " + value.ToString("0.#") + " " + unit);
        builder.CloseElement();
        builder.OpenComponent<FilledRangeSlider>(5);
        builder.AddComponentParameter(6, "Min", min);
        builder.AddComponentParameter(7, "Max", max);
        builder.AddComponentParameter(8, "Step", step);
        builder.AddComponentParameter(9, "Value", value);
        // Slider changes reach the caller's onChanged through an EventCallback that has this page
        // as receiver.
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<double>(this, onChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddButton(RenderTreeBuilder builder, int sequence, string text, Action onClick)
    {
        // Wrapping each button in a region lets many buttons share one caller sequence in loops.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn btn-outline btn-md");
        // The click ignores its mouse arguments and runs onClick.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>Texts come from the "Robotics" resources, falling back to Settings.</summary>
    private string T(string key) => L10n.Text(key, "Robotics");

    protected override void OnInitialized()
    {
        // The title is a literal, while the subtitle and active page are keys that the layout
        // resolves.
        Layout.PageTitle = "Glambot";
        Layout.PageSubtitle = "GlambotDescription";
        Layout.ActivePage = "glambot";
        // Load runs before the handlers are attached, so the first render already sees loaded
        // values.
        ViewModel.Load();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    /// Robot state changes arrive on the robotics service's threads, so the re-render goes through
    /// InvokeAsync.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    /// <summary>
    /// A culture change only re-renders, so every T and indexer lookup resolves again in the new
    /// language.
    /// </summary>
    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Both handlers are detached first, so a late notification cannot re-render a disposed
        // page.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // The page disposes the injected view model, so it treats that instance as its own.
        ViewModel.Dispose();
    }
}
