/*
 * Exposes the welcome screen to remote control. BuildState turns the view model's enabled mode
 * buttons into remote actions with the welcome title and button theme. ExecuteAsync maps an
 * incoming action id back to the matching view-model start command and runs it on the UI
 * dispatcher. Upload is offered and honored only when both the guest-media service and the label
 * provider are supplied and photo or video is enabled. NotifyChanged raises StateChanged so the
 * remote side can request fresh state.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

public sealed class WelcomeRemoteScreen : IRemoteScreen
{
    /// <summary>
    /// These ids link BuildState and ExecuteAsync; a renamed id must match on both sides.
    /// </summary>
    public const string ActionPhoto = "start_photo";
    public const string ActionGif = "start_gif";
    public const string ActionVideo = "start_video";
    public const string ActionBoomerang = "start_boomerang";
    public const string ActionUpload = "start_upload";

    private readonly WelcomeScreenViewModel _vm;
    private readonly IUiDispatcher _ui;
    private readonly RemoteGuestMediaService _guestMedia;
    private readonly Func<string> _uploadLabel;
    private readonly ISettingsService _settings;

    /// <summary>
    /// Without a dispatcher every ExecuteAsync returns false; without settings the state carries no
    /// theme; without guest media or a label provider no upload action is built.
    /// </summary>
    public WelcomeRemoteScreen(
        WelcomeScreenViewModel vm,
        RemoteGuestMediaService guestMedia = null,
        Func<string> uploadLabel = null,
        ISettingsService settings = null, IUiDispatcher ui = null)
    {
        _ui = ui;
        _vm = vm;
        _guestMedia = guestMedia;
        _uploadLabel = uploadLabel;
        _settings = settings;
    }

    public string ScreenKey => "welcomescreen";
    public string BackgroundSettingKey => "WelcomeScreenBackground";
    public string BackgroundOpacityKey => "WelcomeBgOpacity";

    public event EventHandler StateChanged;

    public void NotifyChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

    public KioskState BuildState()
    {
        // Actions are added in a fixed order: photo, GIF, video, boomerang, then upload.
        List<RemoteAction> actions = new List<RemoteAction>();
        if (_vm.IsPhotoButtonEnabled)
        {
            actions.Add(Action(ActionPhoto, _vm.WelcomePhotoText));
        }

        if (_vm.IsGifButtonEnabled)
        {
            actions.Add(Action(ActionGif, _vm.WelcomeGifText));
        }

        if (_vm.IsVideoButtonEnabled)
        {
            actions.Add(Action(ActionVideo, _vm.WelcomeVideoText));
        }

        if (_vm.IsBoomerangButtonEnabled)
        {
            actions.Add(Action(ActionBoomerang, _vm.WelcomeBoomerangText));
        }

        // The upload label is read from the provider each time state is built, and the action uses
        // secondary styling.
        if (_guestMedia != null && _uploadLabel != null)
        {
            if (_vm.IsPhotoButtonEnabled || _vm.IsVideoButtonEnabled)
            {
                actions.Add(new RemoteAction
                {
                    Id = ActionUpload,
                    Label = _uploadLabel(),
                    Style = RemoteActionStyle.Secondary,
                    Role = RemoteRole.Guest,
                    Enabled = true,
                });
            }
        }

        return new KioskState
        {
            Title = _vm.TouchToStartText,
            Actions = actions,
            Theme = BuildWelcomeTheme(),
        };
    }

    public Task<bool> ExecuteAsync(string actionId, IReadOnlyDictionary<string, string> args, CancellationToken ct)
    {
        // Unknown ids map to null and end as a false result.
        Action start = actionId switch
        {
            ActionPhoto => _vm.StartPhotoSession,
            ActionGif => _vm.StartGifSession,
            ActionVideo => _vm.StartVideoSession,
            ActionBoomerang => _vm.StartBoomerangSession,
            _ => null,
        };
        // Upload flags the next session for upload and starts photo, or video when photo is off;
        // with neither enabled, start stays null and nothing is flagged.
        if (actionId == ActionUpload && _guestMedia != null)
        {
            if (_vm.IsPhotoButtonEnabled || _vm.IsVideoButtonEnabled)
            {
                _guestMedia.RequestUploadForNextSession();
                start = _vm.IsPhotoButtonEnabled ? _vm.StartPhotoSession : _vm.StartVideoSession;
            }
        }

        if (start == null || _ui == null)
        {
            return Task.FromResult(false);
        }

        // The result is true whenever the start action did not fault; the continuation runs on the
        // default scheduler, not on the UI thread.
        return _ui.InvokeAsync(start).ContinueWith(t => !t.IsFaulted, TaskScheduler.Default);
    }

    /// <summary>
    /// Same styling as the booth welcome buttons; sent so the browser renders them.
    /// </summary>
    private RemoteTheme BuildWelcomeTheme()
    {
        if (_settings == null)
        {
            return null;
        }

        // Any value other than "Fill" or "IconOnly", including null, gives the outline style.
        RemoteModeButtonStyle style = _vm.SBStyle switch
        {
            "Fill" => RemoteModeButtonStyle.Fill,
            "IconOnly" => RemoteModeButtonStyle.IconOnly,
            _ => RemoteModeButtonStyle.Outline,
        };

        // Only fill style gets a background CSS value and icon-only gets no border color; any
        // shape other than "Square" becomes pill.
        return new RemoteTheme
        {
            TitleCss = BoothTheme.TitleCss(_settings),
            ModeButtonShape = _vm.SBShape == "Square"
                ? RemoteModeButtonShape.Square
                : RemoteModeButtonShape.Pill,
            ModeButtonStyle = style,
            ModeButtonBackgroundCss = style == RemoteModeButtonStyle.Fill ? BoothTheme.ButtonBgCss(_settings) : null,
            ModeButtonBorderColor = style == RemoteModeButtonStyle.IconOnly ? null : BoothTheme.ButtonBgColor(_settings),
            ModeButtonIconColor = _vm.SessionButtonIconColor,
            ModeButtonLabelColor = _vm.SessionButtonLabelColor,
            ModeButtonShowLabels = _vm.SBShowLabels,
        };
    }

    /// <summary>
    /// Every mode button is a primary, enabled guest action; only id and label differ.
    /// </summary>
    private static RemoteAction Action(string id, string label) => new RemoteAction
    {
        Id = id,
        Label = label,
        Style = RemoteActionStyle.Primary,
        Role = RemoteRole.Guest,
        Enabled = true,
    };
}
