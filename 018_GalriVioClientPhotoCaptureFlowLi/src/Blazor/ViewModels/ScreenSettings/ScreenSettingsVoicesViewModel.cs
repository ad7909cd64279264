/*
 * Exposes whether the VoiceGuidance setting is on and raises a property change for it whenever the
 * settings service reports that key changed. The constructor subscribes to the service event and
 * Dispose unsubscribes, so the instance must be disposed to stop it being notified.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings
{
	public class ScreenSettingsVoicesViewModel : SettingsViewModelBase
	{
		private readonly ISettingsService _settingsService;

		public ScreenSettingsVoicesViewModel(ISettingsService settingsService) : base(settingsService)
		{
			_settingsService = settingsService;
			_settingsService.AnyValueChanged += OnAnyValueChanged;
		}

		/// <summary>
		/// A missing or null setting counts as off, because only an explicit true passes the
		/// comparison.
		/// </summary>
		public bool IsVoiceGuidanceEnabled => _settingsService.GetValue<bool?>("VoiceGuidance") == true;

		private void OnAnyValueChanged(object? sender, SettingsLibrary.Models.SettingValueChangedEventArgs e)
		{
			if (e.Key == "VoiceGuidance")
			{
				OnPropertyChanged(nameof(IsVoiceGuidanceEnabled));
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			_settingsService.AnyValueChanged -= OnAnyValueChanged;
		}
	}
}
