using System.Diagnostics;
using System.Net;
using Bunit;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Components;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.Models;
using GalriVio.Client.RoboticsLibrary.Services;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.LicensingLibrary.Core;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using RobotArm;
using SkiaSharp;

namespace GalriVio.Tests.Robotics;

/// <summary>
/// The glambot against the robot arm stand-in on loopback. The drivers use their arms' fixed ports, so these
/// tests run one at a time with the other tests that build the program's services.
/// </summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class GlambotRobotTests
{
    /// <summary>The code's default robot address is replaced by a loopback address nothing listens on: the
    /// arm is reached only through the robot address settings.</summary>
    private const string AddressSetting = "GALRIVIO_ROBOT_IP_ADDRESS";

    private static readonly double[][] Sweep = [[10, -20, 30, 0, -90, 0], [40, -30, 60, 10, -80, 5], [70, -10, 40, 0, -90, 0]];

    [Theory]
    [InlineData(RoboticsService.Nova5)]
    [InlineData(RoboticsService.Fr5)]
    [InlineData(RoboticsService.IiwaFourteen)]
    public async Task The_arm_connects_and_runs_a_table_movement_to_its_end(string robot)
    {
        using var arm = RobotArmStandIn.Start(IPAddress.Loopback);
        using var booth = await Booth.OpenAsync(robot);
        var faults = new List<RoboticsRobotFault>();
        booth.Robotics.RobotFault += (_, f) => faults.Add(f);

        booth.Robotics.SetActive(true);
        await Operator.Until(() => booth.Robotics.IsConnected, 30, "the arm to connect");

        if (robot == RoboticsService.IiwaFourteen)
        {
            // The iiwa runs its own programs (no joint feedback): the table's movement starts program 1.
            await booth.Robotics.RunDataMovementAsync("HalfCircle");
            Assert.Equal(["1"], arm.Kuka.Commands);
            Assert.Empty(faults);
            return;
        }

        await booth.Robotics.RunDataMovementAsync("sweep");

        // The slow-motion segments follow the measured arrivals at points 0, 1 and 2 (the table's 100-103 s
        // stand until a point is reached), and the record ends with the movement's measured end.
        var timing = booth.Services.GetRequiredService<IVideoMotionTimingSource>();
        var segments = timing.GetMotionEffectSegments();
        Assert.Equal(2, segments.Count);
        Assert.True(segments[0].End == segments[1].Start && segments[1].End < 100, $"points not all reached: {string.Join(" ", segments.Select(s => $"{s.Start:F2}-{s.End:F2}"))}");
        Assert.True(timing.GetMotionRecordEndSeconds() >= segments[1].End, "the movement's end was not measured");
        var joints = await booth.Robotics.ReadLiveJointsAsync();
        Assert.Equal(Sweep[^1], joints!, (a, b) => Math.Abs(a - b) < 1e-6);
        Assert.Empty(faults);
    }

    /// <summary>The Nova 5's link drops and the operator turns the robot off right after: the driver's pending
    /// reconnect must not start connecting to the arm again.</summary>
    [Fact]
    public async Task The_nova5_stays_disconnected_when_turned_off_right_after_its_link_dropped()
    {
        var arm = RobotArmStandIn.Start(IPAddress.Loopback);
        using var booth = await Booth.OpenAsync(RoboticsService.Nova5);
        try
        {
            booth.Robotics.SetActive(true);
            await Operator.Until(() => booth.Robotics.IsConnected, 30, "the arm to connect");

            arm.Dispose();
            await Task.Delay(100);
            booth.Robotics.SetActive(false);
            arm = RobotArmStandIn.Start(IPAddress.Loopback);

            for (var waited = 0; waited < 3000; waited += 100)
            {
                Assert.Equal(RobotConnectionState.Disconnected, booth.Robotics.ConnectionState);
                await Task.Delay(100);
            }
        }
        finally
        {
            arm.Dispose();
        }
    }

    [Fact]
    public async Task The_glambot_pages_test_movement_runs_the_dobots_script_to_its_last_point()
    {
        using var arm = RobotArmStandIn.Start(IPAddress.Loopback);
        using var booth = await Booth.OpenAsync(RoboticsService.Nova5, withTable: false);
        booth.Robotics.SetActive(true);
        await Operator.Until(() => booth.Robotics.IsConnected, 30, "the arm to connect");

        // The page offers the table the Dobot comes with: its movements are the scripts stored on the arm.
        var page = booth.Services.GetRequiredService<GlambotViewModel>();
        page.RunDataMovement(page.DataMovements.Single(m => m.Id == "ZoomIn").Id);

        var last = GlambotDefaultSequences.ZoomInDefaults()[^1].Joints;
        await Operator.Until(() => !arm.Dobot.Motion.Moving && arm.Dobot.Motion.Joints.SequenceEqual(last), 30, "the arm to end at the movement's last point");
        Assert.Equal(last, (await booth.Robotics.ReadLiveJointsAsync())!);
    }

    /// <summary>The glambot page's movement offset, then a point's button: the arm goes to that point of the
    /// movement with the offset added to its first joint.</summary>
    [Fact]
    public async Task The_glambot_pages_point_button_moves_the_arm_to_the_point_turned_by_the_movement_offset()
    {
        using var arm = RobotArmStandIn.Start(IPAddress.Loopback);
        using var booth = await Booth.OpenAsync(RoboticsService.Nova5, withTable: false);
        booth.Robotics.SetActive(true);
        await Operator.Until(() => booth.Robotics.IsConnected, 30, "the arm to connect");

        var page = booth.Services.GetRequiredService<GlambotViewModel>();
        await page.SetRobotMovementOffsetAsync(5);
        page.GoToWaypoint(MovementType.ZoomIn, 1);

        var point = GlambotDefaultSequences.ZoomInDefaults()[1].Joints;
        var turned = point.Select((joint, i) => i == 0 ? joint + 5 : joint).ToArray();
        await Operator.Until(() => !arm.Dobot.Motion.Moving && arm.Dobot.Motion.Joints.SequenceEqual(turned), 30, "the arm to reach the turned point");
    }

    /// <summary>The glambot page shows the event's slow motion as stored, and a video shortened to 3 s pulls a
    /// slow-motion end at 3.4 s back to the video's end.</summary>
    [Fact]
    public async Task The_glambot_page_shows_the_stored_slow_motion_and_a_shorter_video_pulls_its_end_inside()
    {
        using var booth = await Booth.OpenAsync(RoboticsService.Nova5, withTable: false);
        var settings = booth.Services.GetRequiredService<ISettingsService>();
        var page = booth.Services.GetRequiredService<GlambotViewModel>();
        await settings.SaveSettingAsync("VideoSlowMotionStart", 1.0);
        await settings.SaveSettingAsync("VideoSlowMotionEnd", 3.4);

        await page.SetVideoDurationAsync(3);

        Assert.Equal(1.0, page.VideoSlowMotionStart);
        await Operator.Until(() => settings.GetValue<double>("VideoSlowMotionEnd") == 3.0, 10, "the slow-motion end to be pulled back to 3 s");
        Assert.Equal(3.0, page.VideoSlowMotionEnd);
    }

    [Theory]
    [InlineData(RoboticsService.Nova5)]
    [InlineData(RoboticsService.Fr5)]
    public async Task A_point_beyond_a_joint_limit_is_refused_by_the_arm_and_reported(string robot)
    {
        using var arm = RobotArmStandIn.Start(IPAddress.Loopback);
        using var booth = await Booth.OpenAsync(robot, [Sweep[0], [10, -20, 170, 0, -90, 0]]);
        var faults = new List<RoboticsRobotFault>();
        booth.Robotics.RobotFault += (_, f) => faults.Add(f);
        booth.Robotics.SetActive(true);
        await Operator.Until(() => booth.Robotics.IsConnected, 30, "the arm to connect");

        await Assert.ThrowsAnyAsync<InvalidOperationException>(() => booth.Robotics.RunDataMovementAsync("sweep"));
        Assert.Contains(faults, f => f.Kind == RobotFaultKind.CommandRejected);
    }

    /// <summary>The FR5 runs the glambot's factory points (the Dobot's) as its driver sends them: the arm refuses the
    /// first beyond its joint limits (HalfCircle's third, J4 97.5° past 85°) and the operator, on the settings, is
    /// shown the fault.</summary>
    [Fact]
    public async Task The_fr5_stops_a_factory_movement_at_a_point_beyond_its_joint_limits_and_the_operator_is_shown_the_fault()
    {
        using var arm = RobotArmStandIn.Start(IPAddress.Loopback);
        var savedAddress = Environment.GetEnvironmentVariable(AddressSetting);
        Environment.SetEnvironmentVariable(AddressSetting, "127.0.0.1");
        var robotOperator = Operator.Offline();
        var sp = await robotOperator.StartWithOwnSignInAsync(ProgramServices.NewFolder(), LicenseFeatureKeys.GlambotRobotArm);
        var robotics = sp.GetRequiredService<IRoboticsService>();
        try
        {
            await robotOperator.NewEventAsync(sp, "Glambot");
            await robotics.SelectRobotAsync(RoboticsService.Fr5);
            robotics.SetActive(true);
            // Ready: connected, switched to automatic and enabled, before the operator presses the button.
            await Operator.Until(() => robotics.ConnectionState == RobotConnectionState.Ready, 30, "the arm to be ready");
            using var web = ProgramServices.Web(sp);
            var page = web.Render<GlambotSettings>();
            page.WaitForAssertion(() => Assert.Equal("Connected", page.Find(".glambot-badge").TextContent));
            var dialogs = web.Render<UserDialogHost>();

            sp.GetRequiredService<GlambotViewModel>().RunMovement(MovementType.HalfCircle);

            dialogs.WaitForAssertion(() => Assert.Contains("MoveJ(-75.3088,", dialogs.Find(".user-dialog p").TextContent), TimeSpan.FromSeconds(30));
            // The movement stopped where the refusal found it, before the refused point.
            var points = GlambotDefaultSequences.PhotoBoothDefaults().Select(w => w.Joints).ToList();
            await Operator.Until(() => !arm.Fairino.Motion.Moving, 30, "the arm to stop");
            Assert.Contains(points.Take(2), p => p.SequenceEqual(arm.Fairino.Motion.Joints));
        }
        finally
        {
            robotics.SetActive(false);
            Environment.SetEnvironmentVariable(AddressSetting, savedAddress);
        }
    }

    /// <summary>A guest's session at a glambot event through the shooting page (template, countdown, capture): the
    /// countdown runs the event's selected movement on the arm to its last point.</summary>
    [Fact]
    public async Task A_glambot_guest_session_runs_the_events_selected_movement_on_the_arm()
    {
        using var arm = RobotArmStandIn.Start(IPAddress.Loopback);
        var savedAddress = Environment.GetEnvironmentVariable(AddressSetting);
        Environment.SetEnvironmentVariable(AddressSetting, "127.0.0.1");
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var sp = await Operator.Offline().StartWithOwnSignInAsync(ProgramServices.NewFolder(), LicenseFeatureKeys.GlambotRobotArm);
        var robotics = sp.GetRequiredService<IRoboticsService>();
        try
        {
            var events = sp.GetRequiredService<EventManagementService>();
            events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Glambot" }, EventTypeSelection = new EventTypeSelection { Glambot = true } }, "")!.LocalId);
            await Operator.OpenWebcamAsync(sp);
            await robotics.SaveMovementTableAsync(new RobotMovementTable { Movements = { new RobotMovement("sweep", "Sweep", Sweep.Select(j => new JointWaypoint(j, 50, 50)).ToList()) } });
            robotics.SetActive(true);
            await Operator.Until(() => robotics.IsConnected, 30, "the arm to connect");
            var (templates, session) = (sp.GetRequiredService<TemplateService>(), sp.GetRequiredService<SessionManagerService>());
            await Operator.Until(() => templates.VideoCaptureGifTemplatesOfCurrentEvent.Count > 0, 20, "the event's templates");
            session.StartNewSession(SessionStartModeFormat.Video);
            session.SetTemplateByJuncId(Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).LocalId);
            using var web = ProgramServices.Web(sp);
            web.Render<ShootingPage>();

            await Operator.Until(() => !arm.Dobot.Motion.Moving && arm.Dobot.Motion.Joints.SequenceEqual(Sweep[^1]), 60, "the arm to end at the movement's last point");
        }
        finally
        {
            robotics.SetActive(false);
            Environment.SetEnvironmentVariable(AddressSetting, savedAddress);
        }
    }

    [Theory]
    [InlineData(RoboticsService.Nova5, "[DobotNova5] Bağlanılamadı: 127.0.0.1:30003")]
    [InlineData(RoboticsService.Fr5, "[FairinoFR5] Bağlanılamadı: 127.0.0.1:8080")]
    [InlineData(RoboticsService.IiwaFourteen, null)]
    public async Task With_the_arm_stopped_connecting_fails_with_the_drivers_error(string robot, string? connectError)
    {
        using var booth = await Booth.OpenAsync(robot);
        var faults = new List<RoboticsRobotFault>();
        booth.Robotics.RobotFault += (_, f) => faults.Add(f);
        var trace = new TraceLines();
        Trace.Listeners.Add(trace);
        try
        {
            booth.Robotics.SetActive(true);
            if (connectError is null)
            {
                // The iiwa's UDP link has no connection: its command goes unanswered.
                await booth.Robotics.RunDataMovementAsync("HalfCircle");
                Assert.Contains(faults, f => f.Command == "1");
                return;
            }

            await Operator.Until(() => trace.Has(connectError), 30, connectError);
            Assert.False(booth.Robotics.IsConnected);
            await Assert.ThrowsAsync<InvalidOperationException>(() => booth.Robotics.RunDataMovementAsync("sweep"));
        }
        finally
        {
            Trace.Listeners.Remove(trace);
        }
    }

    /// <summary>The program's services with a signed-in user whose plan has the glambot, an event whose robot
    /// is <c>robot</c> at 127.0.0.1 and, for the six-axis arms, a movement through <c>points</c> (by default
    /// three points) in the event's table (without <c>withTable</c>, the table the robot comes with).</summary>
    private sealed class Booth : IDisposable
    {
        private readonly string? _savedAddress = Environment.GetEnvironmentVariable(AddressSetting);

        private Booth(IServiceProvider services)
        {
            Services = services;
            Robotics = services.GetRequiredService<IRoboticsService>();
        }

        public IServiceProvider Services { get; }
        public IRoboticsService Robotics { get; }

        public static async Task<Booth> OpenAsync(string robot, double[][]? points = null, bool withTable = true)
        {
            Environment.SetEnvironmentVariable(AddressSetting, "127.0.0.2");
            var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
            var gate = sp.GetRequiredService<GlambotPlanGate>();
            var licence = sp.GetRequiredService<IDeviceLicenseInfoManager>();
            licence.Clear();
            Assert.False(gate.IsAllowed);
            // Sign-in holds the user's licence for this run; its plan carries the glambot.
            licence.SetValues(new LocalTokenInfo
            {
                Plan = new LicensePlan { AllowedFeaturesList = { LicenseFeatureKeys.GlambotRobotArm } },
                Subscription = new LocalSubscriptionInfo { CurrentPeriodEnd = DateTime.UtcNow.AddDays(30) },
            }, false);
            Assert.True(gate.IsAllowed);

            var events = sp.GetRequiredService<EventManagementService>();
            events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Glambot" } }, "")!.LocalId);
            var settings = sp.GetRequiredService<ISettingsService>();
            string[] octets = ["127", "0", "0", "1"];
            for (var i = 0; i < octets.Length; i++)
                await settings.SaveSettingAsync("RobotIpAddress" + (i + 1), octets[i]);

            var booth = new Booth(sp);
            await booth.Robotics.SelectRobotAsync(robot);
            if (robot != RoboticsService.IiwaFourteen && withTable)
            {
                await booth.Robotics.SaveMovementTableAsync(new RobotMovementTable
                {
                    Movements =
                    {
                        new RobotMovement("sweep", "Sweep", (points ?? Sweep).Select(j => new JointWaypoint(j, 50, 50)).ToList())
                        {
                            VideoTimeline = new VideoTimeline
                            {
                                Segments =
                                {
                                    new SlowMotionSegment { FromSeconds = 100, ToSeconds = 101, FromPointIndex = 0, ToPointIndex = 1 },
                                    new SlowMotionSegment { FromSeconds = 102, ToSeconds = 103, FromPointIndex = 1, ToPointIndex = 2 },
                                },
                            },
                        },
                    },
                });
            }
            return booth;
        }

        public void Dispose()
        {
            Robotics.SetActive(false);
            ((IDisposable)Robotics).Dispose();
            Environment.SetEnvironmentVariable(AddressSetting, _savedAddress);
        }
    }

    private sealed class TraceLines : TraceListener
    {
        private readonly List<string> _lines = new();

        public override void Write(string? message) { }

        public override void WriteLine(string? message)
        {
            lock (_lines)
                _lines.Add(message ?? "");
        }

        public bool Has(string text)
        {
            lock (_lines)
                return _lines.Any(l => l.Contains(text, StringComparison.Ordinal));
        }
    }
}
