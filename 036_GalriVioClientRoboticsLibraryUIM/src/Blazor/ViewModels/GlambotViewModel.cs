/*
 * Presents the selected robot's connection state, capabilities and motion commands to a Blazor
 * page, and edits the video duration and slow-motion window kept in settings. Each robot value is
 * read live from the robotics service instead of being cached, so each StateChanged event only has
 * to raise change notifications for the properties that depend on it. Settings values are also
 * read on demand. Their changes arrive through three setting subscriptions made in the
 * constructor, and a duration change also clamps the slow-motion bounds. Most commands start the
 * service's async work and discard the task, while waypoint saves, resets and reads return their
 * tasks to the caller.
 */
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.Enums;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace GalriVio.Client.RoboticsLibrary.UI.MAUI.Blazor.ViewModels;

public class GlambotViewModel : ObservableObject, IDisposable
{
    private readonly ISettingsService _settingsService;
    private readonly IRoboticsService _roboticsService;
    private readonly IDeviceLicenseInfoManager _licenseManager;
    private readonly IPaywallService _paywallService;

    public ObservableCollection<PickerItem> Robots { get; }

    /// <summary>
    /// False when the license manager, the current license or its data is missing, so the feature
    /// stays locked until license data is present.
    /// </summary>
    public bool IsGlambotAllowed => _licenseManager?.Current?.LicenseData?.HasPlanFeature("glambotrobotarm") ?? false;

    public string CurrentPlanDisplayName => _licenseManager?.Current?.LicenseData?.GetPlanDisplayName() ?? string.Empty;

    /// <summary>
    /// The paywall task is not awaited, so this returns as soon as the paywall call starts.
    /// </summary>
    public void OpenPaywall() => _paywallService.ShowSubscriptionPaywallAsync();

    public GlambotViewModel(ISettingsService settingsService, IRoboticsService roboticsService, IDeviceLicenseInfoManager licenseManager, IPaywallService paywallService)
    {
        _settingsService = settingsService;
        _roboticsService = roboticsService;
        _licenseManager = licenseManager;
        _paywallService = paywallService;

        // Built once from AvailableRobots during construction; nothing in this class rebuilds or
        // refreshes the collection afterwards.
        Robots = new ObservableCollection<PickerItem>(
            _roboticsService.AvailableRobots.Select(r => new PickerItem(r.DisplayName, r.Value, r.IconName)));

        // Attach removes the handler before adding it, so calling it again re-registers it once,
        // with no duplicates, even after Dispose.
        Attach();
        _settingsService.SubscribeToSettingChange("VideoDuration", VideoDurationChanged);
        _settingsService.SubscribeToSettingChange("VideoSlowMotionStart", VideoSlowMotionStartChanged);
        _settingsService.SubscribeToSettingChange("VideoSlowMotionEnd", VideoSlowMotionEndChanged);
    }

    public PickerItem? SelectedRobot
    {
        // Matches by Value, ignoring letter case, against the service's current robot. The result
        // is null when nothing is selected or no entry matches.
        get => Robots.FirstOrDefault(r => string.Equals(r.Value, _roboticsService.SelectedRobot?.Value, StringComparison.OrdinalIgnoreCase));
        // Starts the async selection and discards the task. The getter reads the service live, so
        // the picker shows the new robot once the service raises StateChanged. A null item passes
        // a null value through.
        set => _ = _roboticsService.SelectRobotAsync(value?.Value!);
    }

    public bool IsConnected => _roboticsService.IsConnected;

    public bool NotConnected => !IsConnected;

    public bool SupportsJointTuning => _roboticsService.SelectedCapabilities?.JointSequences ?? false;

    public bool SupportsPoses => _roboticsService.SelectedCapabilities?.Poses ?? false;

    /// <summary>
    /// Unlike the two capability flags above, which default to false, this one defaults to true
    /// when no capabilities are known.
    /// </summary>
    public bool SupportsMotionEditing => _roboticsService.SelectedCapabilities?.EditableMotion ?? true;

    public RobotSetupGuide SetupGuide => _roboticsService.SelectedRobot?.SetupGuide ?? RobotSetupGuide.None;

    public bool IsDriverAvailable => _roboticsService.SelectedRobot?.DriverAvailable ?? false;

    public string ExpectedRobotIp => _roboticsService.SelectedRobot?.DefaultIpAddress ?? string.Empty;

    public RobotConnectionState ConnectionState => _roboticsService.ConnectionState;

    /// <summary>
    /// Connected and Ready share one label, and any state not listed falls back to Disconnected.
    /// </summary>
    public string ConnectionStatusText => ConnectionState switch
    {
        RobotConnectionState.Disconnected => "Disconnected",
        RobotConnectionState.Searching => "Searching...",
        RobotConnectionState.Connecting => "Connecting...",
        RobotConnectionState.Connected or RobotConnectionState.Ready => "Connected",
        RobotConnectionState.Error => "Error",
        _ => "Disconnected"
    };

    /// <summary>
    /// Disconnected and any state not listed get the gray class.
    /// </summary>
    public string ConnectionStatusCssClass => ConnectionState switch
    {
        RobotConnectionState.Connected or RobotConnectionState.Ready => "status-green",
        RobotConnectionState.Searching or RobotConnectionState.Connecting => "status-amber",
        RobotConnectionState.Error => "status-red",
        _ => "status-gray"
    };

    public bool IsSearchingOrConnecting => ConnectionState is RobotConnectionState.Searching or RobotConnectionState.Connecting;

    public bool IsSearching => ConnectionState == RobotConnectionState.Searching;

    /// <summary>
    /// Clearing is offered in Connected and Ready as well as Error, so a finished or live
    /// connection can also be reset.
    /// </summary>
    public bool ShowClearError => ConnectionState is RobotConnectionState.Connected or RobotConnectionState.Ready or RobotConnectionState.Error;

    /// <summary>
    /// The exposed start and end are the stored values, with no offset, so they can be compared and
    /// saved back as they are.
    /// </summary>
    public double VideoSlowMotionStart => _settingsService.GetValue<double>("VideoSlowMotionStart");

    public double VideoSlowMotionEnd => _settingsService.GetValue<double>("VideoSlowMotionEnd");

    /// <summary>
    /// When the setting is absent this returns 5, the same default VideoDurationChanged uses.
    /// </summary>
    public int VideoDuration => _settingsService.GetValue<int?>("VideoDuration") ?? 5;

    public void Attach()
    {
        _roboticsService.StateChanged -= OnRoboticsStateChanged;
        _roboticsService.StateChanged += OnRoboticsStateChanged;
    }

    /// <summary>
    /// Only raises notifications for the three video settings so a page refreshes them. The
    /// properties fetch from settings on each access, so nothing needs to be loaded here.
    /// </summary>
    public void Load()
    {
        OnPropertyChanged(nameof(VideoDuration));
        OnPropertyChanged(nameof(VideoSlowMotionStart));
        OnPropertyChanged(nameof(VideoSlowMotionEnd));
    }

    public void ClearError() => _roboticsService.ClearError();

    public void MoveToZeroPose() => _ = _roboticsService.MoveToZeroPoseAsync();

    public void MoveToPackingPose() => _ = _roboticsService.MoveToPackingPoseAsync();

    public void MoveToCameraInstallationPose() => _ = _roboticsService.MoveToCameraInstallationPoseAsync();

    public void TestZoomIn() => _ = _roboticsService.TestZoomInAsync();

    public void RunMovement(MovementType movement) => _ = _roboticsService.RunMovementAsync(movement);

    public IReadOnlyList<RobotMovement> DataMovements => _roboticsService.DataMovements;

    public void RunDataMovement(string movementId) => _ = _roboticsService.RunDataMovementAsync(movementId);

    public List<GlambotWaypointSetting> GetMovementWaypoints(MovementType movement) => _roboticsService.GetMovementWaypoints(movement);

    public List<GlambotWaypointSetting> GetDefaultMovementWaypoints(MovementType movement) => _roboticsService.GetDefaultMovementWaypoints(movement);

    public Task SaveMovementWaypointsAsync(MovementType movement, IReadOnlyList<GlambotWaypointSetting> waypoints) => _roboticsService.SaveMovementWaypointsAsync(movement, waypoints);

    public Task ResetMovementWaypointsAsync(MovementType movement) => _roboticsService.ResetMovementWaypointsAsync(movement);

    public void GoToWaypoint(MovementType movement, int index) => _ = _roboticsService.GoToWaypointAsync(movement, index);

    /// <summary>
    /// The optional callback is handed straight to the service, and null is allowed.
    /// </summary>
    public Task<JointReadResult> ReadCurrentWaypointJointsAsync(MovementType movement, Action<double[]>? onBaseJoints = null)
        => _roboticsService.ReadCurrentWaypointJointsAsync(movement, onBaseJoints);

    public async Task SetRobotMovementOffsetAsync(double value)
    {
        // Each setter returns without saving when no event is selected, so the value is dropped
        // and the caller is not told.
        if (!_settingsService.IsEventSelected()) return;
        await _settingsService.SaveSettingAsync("RobotMovementOffset", value);
    }

    public async Task SetVideoDurationAsync(int value)
    {
        if (!_settingsService.IsEventSelected()) return;
        await _settingsService.SaveSettingAsync("VideoDuration", value);
    }

    public async Task SetSlowMotionStartAsync(double value)
    {
        if (!_settingsService.IsEventSelected()) return;
        await _settingsService.SaveSettingAsync("VideoSlowMotionStart", value);
    }

    public async Task SetSlowMotionEndAsync(double value)
    {
        if (!_settingsService.IsEventSelected()) return;
        await _settingsService.SaveSettingAsync("VideoSlowMotionEnd", value);
    }

    /// <summary>
    /// Only notifies, because every robot-derived property reads the service on access. A new
    /// property that depends on service state must be added to this list or the page will not
    /// refresh it.
    /// </summary>
    private void OnRoboticsStateChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(SelectedRobot));
        OnPropertyChanged(nameof(IsConnected));
        OnPropertyChanged(nameof(NotConnected));
        OnPropertyChanged(nameof(ConnectionState));
        OnPropertyChanged(nameof(ConnectionStatusText));
        OnPropertyChanged(nameof(ConnectionStatusCssClass));
        OnPropertyChanged(nameof(IsSearchingOrConnecting));
        OnPropertyChanged(nameof(IsSearching));
        OnPropertyChanged(nameof(ShowClearError));
        OnPropertyChanged(nameof(SupportsJointTuning));
        OnPropertyChanged(nameof(SupportsPoses));
        OnPropertyChanged(nameof(SupportsMotionEditing));
        OnPropertyChanged(nameof(SetupGuide));
        OnPropertyChanged(nameof(IsDriverAvailable));
        OnPropertyChanged(nameof(ExpectedRobotIp));
    }

    private void VideoDurationChanged()
    {
        // Read as double? so it compares directly with the double bounds. An absent value becomes
        // 5.0, which matches the VideoDuration default.
        var duration = _settingsService.GetValue<double?>("VideoDuration") ?? 5.0;

        // Keeps slow motion inside the video. The comparisons use the stored values, and the
        // duration is what gets saved. For example, with duration 3 and a stored end of 4, the
        // end is saved as 3.
        if (duration < VideoSlowMotionStart) _settingsService.SaveSettingAsync("VideoSlowMotionStart", duration);
        if (duration < VideoSlowMotionEnd) _settingsService.SaveSettingAsync("VideoSlowMotionEnd", duration);
        // Runs after both bounds are checked against the duration, so the start is then kept no
        // later than the end.
        if (VideoSlowMotionEnd < VideoSlowMotionStart) _settingsService.SaveSettingAsync("VideoSlowMotionStart", VideoSlowMotionEnd);

        // The bounds are notified along with the duration because the steps above may have saved
        // new values for them.
        OnPropertyChanged(nameof(VideoDuration));
        OnPropertyChanged(nameof(VideoSlowMotionStart));
        OnPropertyChanged(nameof(VideoSlowMotionEnd));
    }

    /// <summary>
    /// Start and end changes only refresh their own property; unlike a duration change, they
    /// trigger no clamping.
    /// </summary>
    private void VideoSlowMotionEndChanged() => OnPropertyChanged(nameof(VideoSlowMotionEnd));

    private void VideoSlowMotionStartChanged() => OnPropertyChanged(nameof(VideoSlowMotionStart));

    public void Dispose()
    {
        // Detaches the handler that Attach registered; calling Attach again would register it
        // anew.
        _roboticsService.StateChanged -= OnRoboticsStateChanged;
    }
}
