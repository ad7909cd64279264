/*
 * Starts a capture session in a chosen output mode, either from UI calls or from kiosk key
 * messages received via WeakReferenceMessenger. Which modes are enabled and whether keys may start
 * a session are read from settings on every access, so setting changes apply at once. Start checks
 * camera video support for video and boomerang, logs telemetry, asks the session manager to start
 * and, unless the start was refused, attaches any pending lead badge scan to the new session. Key
 * input starts sessions only while the caller has set IsWelcomeActive.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Messages;
using GalriVio.Client.LeadCaptureBadgeLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.Messaging;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

public sealed class SessionStartLauncher
{
    private readonly ISettingsService _settings;
    private readonly SessionManagerService _sessionManager;
    private readonly IAppTelemetry _telemetry;
    private readonly LeadBadgeService _leadBadge;
    private readonly ICaptureService _captureService;
    private readonly IUserDialogNotifier _notifier;

    /// <summary>
    /// Only settings and telemetry are required; the rest default to null and each use is
    /// null-guarded, so with no session manager Start only logs, and with no capture service video
    /// counts as supported.
    /// </summary>
    public SessionStartLauncher(
        ISettingsService settings,
        IAppTelemetry telemetry,
        SessionManagerService sessionManager = null,
        LeadBadgeService leadBadge = null,
        ICaptureService captureService = null,
        IUserDialogNotifier notifier = null)
    {
        _settings = settings;
        _telemetry = telemetry;
        _sessionManager = sessionManager;
        _leadBadge = leadBadge;
        _captureService = captureService;
        _notifier = notifier;

        // WeakReferenceMessenger holds recipients weakly, so these registrations do not keep the
        // launcher alive.
        WeakReferenceMessenger.Default.Register<KioskKeyDownMessage>(this, (_, m) => OnKeyDown(m.Key));
        WeakReferenceMessenger.Default.Register<KioskKeyUpMessage>(this, (_, m) => OnKeyUp(m.Key));
    }

    private bool _isSpacePressed;
    private bool _isSPressed;
    private bool _isWelcomeActive;

    /// <summary>
    /// F13 starts at once when enabled. Otherwise, with the Space+S switch on, each key sets its
    /// flag, and once both are down, in either order, the start fires and both flags reset, so
    /// another start needs both set again.
    /// </summary>
    private void OnKeyDown(string key)
    {
        if (!IsWelcomeActive)
        {
            return;
        }

        if (key == "F13" && IsF13StartEnabled)
        {
            StartFirstEnabled("key_f13");
        }
        else if (IsSpaceKeyStartEnabled)
        {
            if (key == "Space")
            {
                _isSpacePressed = true;
            }
            else if (key == "S")
            {
                _isSPressed = true;
            }

            if (_isSpacePressed && _isSPressed)
            {
                _isSpacePressed = false;
                _isSPressed = false;
                StartFirstEnabled("key_space_s");
            }
        }
    }

    private void OnKeyUp(string key)
    {
        // Releases clear flags even when the welcome screen is inactive, so a key let go elsewhere
        // does not stay marked as pressed.
        if (key == "Space")
        {
            _isSpacePressed = false;
        }
        else if (key == "S")
        {
            _isSPressed = false;
        }
    }

    /// <summary>
    /// A missing capture service or selected camera counts as video-capable.
    /// </summary>
    public bool IsVideoSupportedByCamera => _captureService?.SelectedCamera?.SupportsVideo ?? true;

    /// <summary>
    /// Photo defaults to on when unset; GIF, video and boomerang default to off.
    /// </summary>
    public bool IsPhotoEnabled => _settings.GetValue<bool?>("PhotoOutputFormatActive") ?? true;

    public bool IsGifEnabled => _settings.GetValue<bool?>("GifOutputFormatActive") ?? false;

    public bool IsVideoEnabled => _settings.GetValue<bool?>("VideoOutputFormatActive") ?? false;

    public bool IsBoomerangEnabled => _settings.GetValue<bool?>("BoomerangOutputFormatActive") ?? false;

    /// <summary>
    /// For example, photo and video enabled give 2; the count is logged with each mode selection.
    /// </summary>
    public int EnabledModeCount =>
        (IsPhotoEnabled ? 1 : 0)
        + (IsGifEnabled ? 1 : 0)
        + (IsVideoEnabled ? 1 : 0)
        + (IsBoomerangEnabled ? 1 : 0);

    public bool IsTouchStartEnabled => _settings.GetValue<bool?>("TouchStartsSession") ?? true;

    public bool IsF13StartEnabled => _settings.GetValue<bool>("F13StartsSession");

    public bool IsSpaceKeyStartEnabled => _settings.GetValue<bool>("SpaceKeyStartsSession");

    public bool IsWelcomeActive { get => _isWelcomeActive; set => _isWelcomeActive = value; }

    public void Start(SessionStartModeFormat format, string source)
    {
        // Only video and boomerang need camera video support; if it is lacking, the attempt is
        // logged, an error dialog is shown without awaiting it, and no session starts.
        if (format == SessionStartModeFormat.Video || format == SessionStartModeFormat.Boomerang)
        {
            if (!IsVideoSupportedByCamera)
            {
                _telemetry.Log("session_mode_unsupported", ("mode", format.ToString().ToLowerInvariant()), ("source", source), ("camera_model", _captureService?.SelectedCamera?.Id?.Name ?? ""));
                _ = _notifier?.ShowDialogMessageAsync(
                    UserDialogNotifierType.Error,
                    "CameraErrorVideoUnsupported",
                    "CameraError",
                    "OK");
                return;
            }
        }
        _telemetry.Event("session_mode_selected");
        _telemetry.Log(
            "session_mode_selected",
            ("mode", format.ToString().ToLowerInvariant()),
            ("source", source),
            ("enabled_mode_count", EnabledModeCount));
        // With no session manager, LastStartRefused reads as false and the flow continues to the
        // badge step.
        _sessionManager?.StartNewSession(format);

        // A refused start returns before TakePending, so a pending badge stays for the next
        // successful start.
        if (_sessionManager?.LastStartRefused ?? false)
        {
            return;
        }

        // The pending badge is taken whenever this line is reached, but it is applied only when
        // rows exist and a session manager is present.
        LeadCaptureBadgeLibrary.Models.LeadBadgeScanResult badge = _leadBadge?.TakePending();
        if (badge?.Rows != null && _sessionManager != null)
        {
            _sessionManager.SetBadgeParticipant(badge.Rows, badge.RawJson);
        }
    }

    /// <summary>
    /// Priority is photo, GIF, video, boomerang; with none enabled nothing starts. Video or
    /// boomerang picked here still passes the camera check in Start.
    /// </summary>
    public void StartFirstEnabled(string source)
    {
        if (IsPhotoEnabled)
        {
            Start(SessionStartModeFormat.Photo, source);
        }
        else if (IsGifEnabled)
        {
            Start(SessionStartModeFormat.Gif, source);
        }
        else if (IsVideoEnabled)
        {
            Start(SessionStartModeFormat.Video, source);
        }
        else if (IsBoomerangEnabled)
        {
            Start(SessionStartModeFormat.Boomerang, source);
        }
    }
}
