/*
 * Holds the bindable state of a full-screen overlay: visibility flags for the overlay, the
 * inactivity countdown, a loading message and a PIN entry panel, plus a logo image. Each property
 * setter raises PropertyChanged only when the value actually changes. The logo is refreshed from
 * the current white-label settings when the loading or PIN views open, and whenever the
 * white-label service reports a change. A correct PIN either raises PinCodeValidatedForHiddenMode
 * or navigates to settings, depending on which Show method opened the panel.
 */
using System;
using System.ComponentModel;

using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.WhiteLabelingLibrary.Services;

namespace GalriVio.Client.SessionManagementLibrary.UI.MAUI.Models
{
    public class OverlayState : INotifyPropertyChanged
    {
        /// <summary>
        /// ShowCountdown raises this signal after it sets the countdown fields; the property is
        /// read-only, so every subscriber shares this one instance.
        /// </summary>
        public RefreshSignal RefreshSignal { get; } = new();

        /// <summary>
        /// Backing field for the logo; null means no white-label logo image was found, and the
        /// getter turns that into the loading animation.
        /// </summary>
        ImageSource? appLogoCollapsedSetting;

        public ImageSource? AppLogoCollapsedSetting
        {
            // A null field falls back to a file name that is converted implicitly to an
            // ImageSource, so bindings never receive null from this getter.
            get => this.appLogoCollapsedSetting ?? "loadinganimation.png";
            set
            {
                if (value != this.appLogoCollapsedSetting)
                {
                    this.appLogoCollapsedSetting = value;
                    this.OnPropertyChanged(nameof(this.AppLogoCollapsedSetting));
                }
            }
        }
        private bool _isVisible;
        public bool IsVisible { get => this._isVisible; set { if (this._isVisible != value) { this._isVisible = value; this.OnPropertyChanged(nameof(this.IsVisible)); } } }
        private bool _isCountdownVisible;
        public bool IsCountdownVisible { get => this._isCountdownVisible; set { if (this._isCountdownVisible != value) { this._isCountdownVisible = value; this.OnPropertyChanged(nameof(this.IsCountdownVisible)); } } }


        private int _countdownStartSeconds;

        /// <summary>
        /// Whole seconds the countdown starts from; ShowCountdown truncates the remaining time, so
        /// 10.9 s gives 10.
        /// </summary>
        public int CountdownStartSeconds
        {
            get => this._countdownStartSeconds;
            set
            {
                if (this._countdownStartSeconds != value)
                {
                    this._countdownStartSeconds = value;
                    this.OnPropertyChanged(nameof(this.CountdownStartSeconds));
                }
            }
        }

        private bool _isPinCodePanelVisible;
        public bool IsPinCodePanelVisible { get => this._isPinCodePanelVisible; set { if (this._isPinCodePanelVisible != value) { this._isPinCodePanelVisible = value; this.OnPropertyChanged(nameof(this.IsPinCodePanelVisible)); } } }

        private bool _isLoadingVisible;
        public bool IsLoadingVisible { get => this._isLoadingVisible; set { if (this._isLoadingVisible != value) { this._isLoadingVisible = value; this.OnPropertyChanged(nameof(this.IsLoadingVisible)); } } }

        private string? _loadingMessage;
        public string? LoadingMessage { get => this._loadingMessage; set { if (this._loadingMessage != value) { this._loadingMessage = value; this.OnPropertyChanged(nameof(this.LoadingMessage)); } } }

        /// <summary>
        /// Initial text shown until a caller sets Text; nothing in this class changes it.
        /// </summary>
        private string _text = "PIN CODE PANEL";
        public string Text { get => this._text; set { if (this._text != value) { this._text = value; this.OnPropertyChanged(nameof(this.Text)); } } }

        /// <summary>
        /// Holds the digits typed so far; a successful ValidatePinCode and ClosePinCodePanel both
        /// reset it to empty.
        /// </summary>
        private string _enteredPinCode = "";
        public string EnteredPinCode { get => this._enteredPinCode; set { if (this._enteredPinCode != value) { this._enteredPinCode = value; this.OnPropertyChanged(nameof(this.EnteredPinCode)); } } }

        /// <summary>
        /// Both texts depend on _isHiddenModeValidation, which raises no change event itself;
        /// ShowPinCodePanel raises these two names so bound labels re-read them.
        /// </summary>
        public string PinPanelTitle => this._isHiddenModeValidation ? LocalizationService.GetValue("HiddenModeTitle", "App") : LocalizationService.GetValue("LoginDashboard", "App");
        public string PinPanelDescription => this._isHiddenModeValidation ? LocalizationService.GetValue("HiddenModeDesc", "App") : LocalizationService.GetValue("EnterPinCodeDesc", "App");

        private readonly ISettingsService? _settingsService;
        private readonly ISecureNavigationService _secureNavigationService;
        private readonly WhiteLabelService _whiteLabelService;
        private readonly ImageProcessorLocalService _imageService;
        /// <summary>
        /// Cloud id of the logo last looked up; the white-label handler compares against it to
        /// avoid repeating a lookup.
        /// </summary>
        private string? _lastAppSquareLogoCloudId;


        /// <summary>
        /// Services are resolved from the container at construction, so they must be registered
        /// before the first OverlayState is created; the subscription keeps the logo in step with
        /// white-label changes.
        /// </summary>
        public OverlayState()
        {
            this._settingsService = ServiceHelper.GetService<ISettingsService>();
            this._secureNavigationService = ServiceHelper.GetService<ISecureNavigationService>();
            this._whiteLabelService = ServiceHelper.GetService<WhiteLabelService>();
            this._imageService = ServiceHelper.GetService<ImageProcessorLocalService>();
            this._whiteLabelService.WhiteLabelChanged += _whiteLabelService_WhiteLabelChanged;
        }

        private void _whiteLabelService_WhiteLabelChanged(object? sender, GalriVio.UserDataLibrary.Core.Models.Dto.WhiteLabelingDtoModel? e)
        {
            // A change is ignored only when the cloud id is unchanged and either there is no id or
            // a logo is already loaded. Example: same id, but the earlier lookup found no image
            // and left the field null, so the lookup is retried.
            var cloudId = e?.AppSquareLogo?.CloudId;
            if (string.Equals(cloudId, this._lastAppSquareLogoCloudId, StringComparison.Ordinal) &&
                (string.IsNullOrEmpty(cloudId) || this.appLogoCollapsedSetting != null))
            {
                return;
            }

            this._lastAppSquareLogoCloudId = cloudId;
            CheckLogo(e);
        }

        /// <summary>
        /// Looks the logo up in the local image repository by cloud id and stores its image source,
        /// or null when there is no id or no stored image, which brings back the loading animation.
        /// </summary>
        private void CheckLogo(GalriVio.UserDataLibrary.Core.Models.Dto.WhiteLabelingDtoModel? e)
        {
            this._lastAppSquareLogoCloudId = e?.AppSquareLogo?.CloudId;
            if (!string.IsNullOrEmpty(e?.AppSquareLogo?.CloudId))
            {
                var imageEntity = this._imageService.Repository.GetByCloudId(e?.AppSquareLogo?.CloudId!)?.ResponseObject;
                if (imageEntity != null)
                {
                    this.AppLogoCollapsedSetting = imageEntity?.GetImageSource();
                }
                else
                {
                    this.AppLogoCollapsedSetting = null;
                }
            }
            else
            {
                this.AppLogoCollapsedSetting = null;
            }
            // Raised even when the setter saw no change, so bound views re-read the getter after
            // every check.
            this.OnPropertyChanged(nameof(this.AppLogoCollapsedSetting));
        }

        public void Show()
        {
            this.IsVisible = true;
        }

        public void Hide()
        {
            this.IsVisible = false;
        }


        public event PropertyChangedEventHandler? PropertyChanged;

        public event EventHandler? PinCodeValidatedForHiddenMode;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
            => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public void ShowCountdown(TimeSpan remainingtime)
        {
            this.CountdownStartSeconds = (int)remainingtime.TotalSeconds;
            this.IsCountdownVisible = true;
            // Raised last, after the start value and visibility are already set, so listeners see
            // the new countdown values.
            this.RefreshSignal.Raise();
        }

        public void HideCountdown()
        {
            this.IsCountdownVisible = false;
        }

        public void ShowLoading(string message)
        {
            // If the lookup fails, the logo keeps its current value; ResponseObject is treated as
            // non-null whenever Success is true.
            var whiteLabeling = this._whiteLabelService.GetCurrent();
            if (whiteLabeling.Success)
            { 
                CheckLogo(whiteLabeling.ResponseObject!.GetDtoModel());
            }

            this.LoadingMessage = message;
            this.IsLoadingVisible = true;
        }

        public void HideLoading()
        {
            this.IsLoadingVisible = false;
        }

        // ---- PIN CODE PANEL LOGIC ----
        public void ShowPinCodePanel()
        {
            var whiteLabeling = this._whiteLabelService.GetCurrent();
            if (whiteLabeling.Success)
            {
                CheckLogo(whiteLabeling.ResponseObject!.GetDtoModel());
            }

            this.OnPropertyChanged(nameof(this.PinPanelTitle));
            this.OnPropertyChanged(nameof(this.PinPanelDescription));
            this.IsPinCodePanelVisible = true;
        }

        private bool _isHiddenModeValidation = false;

        /// <summary>
        /// The flag must be set before ShowPinCodePanel, because that call raises the title and
        /// description changes that read it.
        /// </summary>
        public void ShowPinCodePanelForHiddenMode()
        {
            _isHiddenModeValidation = true;
            ShowPinCodePanel();
        }

        /// <summary>
        /// Resetting hidden mode makes a later ShowPinCodePanel show the dashboard texts again.
        /// </summary>
        public void ClosePinCodePanel()
        {
            this.IsPinCodePanelVisible = false;
            this.EnteredPinCode = "";
            _isHiddenModeValidation = false;
        }

        public void ValidatePinCode()
        {
            // Without a settings service correctPin is null, so no non-empty entry can match and
            // the panel stays open.
            var correctPin = this._settingsService?.GetValue<string>("PinCode");
            if (string.IsNullOrEmpty(this.EnteredPinCode)) return;
                

            if (this.EnteredPinCode == correctPin)
            {
                this.EnteredPinCode = "";
                this.IsPinCodePanelVisible = false;
                // In hidden mode a match raises PinCodeValidatedForHiddenMode instead of
                // navigating; the flag is cleared first, so the next opening uses the normal
                // texts.
                if (_isHiddenModeValidation)
                {
                    _isHiddenModeValidation = false;
                    this.PinCodeValidatedForHiddenMode?.Invoke(this, EventArgs.Empty);
                    return;
                }
                System.Diagnostics.Trace.WriteLine($"[DashNav] source=overlay_pin pin=ok -> Settings");
                // The navigation task is not awaited, so this method returns before navigation
                // completes.
                this._secureNavigationService.NavigateToSettingsAsync();
            }
            // A wrong PIN keeps the panel open, the typed text and hidden mode.
        }
    }
}
