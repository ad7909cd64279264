/*
 * Supplies the welcome screen with layout values, texts, CSS strings and session-start actions,
 * reading each value from the settings service on every property get rather than caching it.
 * Missing settings fall back to fixed defaults, and texts fall back to the guest content text
 * looked up by key. Button enablement and starting sessions are handed to the session start
 * launcher. The CSS builders combine the shape and style settings with theme colours from
 * BoothTheme and ScreenThemeHelper. Touch-to-start records telemetry before it checks whether the
 * launcher allows a touch start.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Client.SettingsLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels
{
	public sealed class WelcomeScreenViewModel
	{
		private readonly ISettingsService _settings;
		private readonly SessionStartLauncher _launcher;
		private readonly IGuestContentTexts _texts;
		private readonly IAppTelemetry _telemetry;

		public WelcomeScreenViewModel(
			ISettingsService settings,
			SessionStartLauncher launcher,
			IGuestContentTexts texts,
			IAppTelemetry telemetry)
		{
			_settings = settings;
			_launcher = launcher;
			_texts = texts;
			_telemetry = telemetry;
		}

		// ============================= CTA =============================

		public int CtaPos => _settings.GetValue<int?>("WelcomeCtaPos") ?? 4;
		/// <summary>
		/// Size strings other than Large or Medium are treated as Small by the computed font size
		/// and width below.
		/// </summary>
		public string CtaSize => _settings.GetValue<string>("WelcomeCtaSize") ?? "Large";
		public string CtaAlign => _settings.GetValue<string>("WelcomeCtaAlign") ?? "Center";

		// ========================== Session buttons ========================

		public int SBPos => _settings.GetValue<int?>("WelcomeSBPos") ?? 4;
		public bool SBShowLabels => _settings.GetValue<bool?>("WelcomeSBShowLabels") ?? true;
		public string SBShape => _settings.GetValue<string>("WelcomeSBShape") ?? "Circle";
		public string SBStyle => _settings.GetValue<string>("WelcomeSBStyle") ?? "Outline";

		// ============================= Computed ============================

		public string CtaFontSize => CtaSize switch
		{
			"Large" => "clamp(28px, 8.6vw, 60px)",
			"Medium" => "clamp(20px, 6vw, 40px)",
			_ => "clamp(16px, 4.5vw, 28px)" // Small
		};

		/// <summary>
		/// Large gives 66vw and Medium gives 54vw; any other value, including a misspelt size,
		/// falls through to 44vw.
		/// </summary>
		public string CtaWidth => CtaSize switch
		{
			"Large" => "66vw",
			"Medium" => "54vw",
			_ => "44vw" // Small
		};

		// ============================= Welcome texts ==========================

		public string TouchToStartText => _settings.GetValue<string>("TouchToStartText") ?? _texts.Get("TouchToStart");
		/// <summary>
		/// Only a null setting falls back to the guest text for the given key; any non-null setting
		/// value is used as it stands.
		/// </summary>
		public string WelcomePhotoText => _settings.GetValue<string>("WelcomePhotoText") ?? _texts.Get("Photo");
		public string WelcomeGifText => _settings.GetValue<string>("WelcomeGifText") ?? _texts.Get("GIF");
		public string WelcomeVideoText => _settings.GetValue<string>("WelcomeVideoText") ?? _texts.Get("Video");
		public string WelcomeBoomerangText => _settings.GetValue<string>("WelcomeBoomerangText") ?? _texts.Get("Boomerang");

		// ============================= Session button state ========================

		public bool IsPhotoButtonEnabled => _launcher.IsPhotoEnabled;
		public bool IsGifButtonEnabled => _launcher.IsGifEnabled;
		public bool IsVideoButtonEnabled => _launcher.IsVideoEnabled;
		public bool IsBoomerangButtonEnabled => _launcher.IsBoomerangEnabled;
		public int EnabledModeCount => _launcher.EnabledModeCount;

		/// <summary>
		/// Evaluated once, when the type is first used, so the phone check stays fixed for the rest
		/// of the process.
		/// </summary>
		private static readonly bool _isMobile = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;

		/// <summary>
		/// Builds the CSS class string for session-buttons from settings.
		/// </summary>
		public string SessionButtonsClass
		{
			get
			{
				// Any shape other than Square, including an unknown value, yields the circle
				// class.
				var shape = SBShape == "Square" ? "shape-square" : "shape-circle";
				var style = SBStyle switch
				{
					"Fill" => "style-fill",
					"IconOnly" => "style-icon-only",
					_ => "style-outline"
				};
				var labels = SBShowLabels ? "show-labels" : "";
				// When labels are hidden, Trim removes the trailing space left by the empty labels
				// part, giving for example "session-buttons shape-circle style-outline".
				return $"session-buttons {shape} {style} {labels}".Trim();
			}
		}

		/// <summary>
		/// Builds inline style for .session-button-icon (shape + fill/outline/icon-only).
		/// </summary>
		public string SessionButtonIconStyle
		{
			get
			{
				// Square uses an 18px radius, while 50% turns any other shape into a circle.
				var shape = SBShape == "Square" ? "18px" : "50%";
				// IconOnly returns early with no background and no border.
				if (SBStyle == "IconOnly")
				{
					return $"border-radius: {shape}; background: transparent; border: none;";
				}

				// Only Outline is transparent; Fill and any unknown style take the theme button
				// background. The border always uses the button colour.
				var bg = SBStyle == "Outline"
					? "transparent"
					: BoothTheme.ButtonBgCss(_settings);
				var border = $"2px solid {BoothTheme.ButtonBgColor(_settings)}";
				return $"border-radius: {shape}; background: {bg}; border: {border};";
			}
		}

		/// <summary>Resolved label color (semantic CSS var) — accepts user override.</summary>
		public string SessionButtonLabelColor => ScreenThemeHelper.ResolveSessionLabelColor(
			BoothTheme.ThemeName(_settings),
			BoothTheme.ButtonTextColor(_settings),
			BoothTheme.PrimaryColor1Raw(_settings));

		/// <summary>Resolved icon color (semantic CSS var) — accepts user override.</summary>
		public string SessionButtonIconColor => ScreenThemeHelper.ResolveSessionIconColor(
			BoothTheme.ThemeName(_settings),
			SBStyle,
			BoothTheme.ButtonTextColor(_settings),
			BoothTheme.PrimaryColor1Raw(_settings));

		/// <summary>
		/// Builds inline style for .session-button-label.
		/// </summary>
		public string SessionButtonLabelStyle
		{
			get
			{
				// The smaller label font applies only on phones with four or more enabled modes.
				// For example, a phone with three enabled modes keeps the default size.
				if (!_isMobile || EnabledModeCount < 4)
				{
					return $"color: {SessionButtonLabelColor};";
				}

				return $"color: {SessionButtonLabelColor}; font-size: 11px;";
			}
		}

		public string CtaTextStyle => BoothTheme.CtaTextStyle(_settings);

		/// <summary>
		/// Each button start passes "button" as the source, which keeps it apart from the overlay
		/// source used by touch-to-start.
		/// </summary>
		public void StartPhotoSession() => _launcher.Start(SessionStartModeFormat.Photo, "button");
		public void StartGifSession() => _launcher.Start(SessionStartModeFormat.Gif, "button");
		public void StartVideoSession() => _launcher.Start(SessionStartModeFormat.Video, "button");
		public void StartBoomerangSession() => _launcher.Start(SessionStartModeFormat.Boomerang, "button");

		public void HandleTouchToStart(string source = "overlay")
		{
			// The event and the log are recorded even when touch start is disabled, so taps on a
			// disabled overlay are still counted.
			_telemetry.Event("welcome_touch_start");
			_telemetry.Log("welcome_touch_start", ("source", source), ("enabled_mode_count", EnabledModeCount), ("is_touch_start_enabled", _launcher.IsTouchStartEnabled));

			if (!_launcher.IsTouchStartEnabled)
			{
				return;
			}

			// The launcher decides which mode starts, and the source is passed on unchanged.
			_launcher.StartFirstEnabled(source);
		}

	}
}
