/*
 * An observable view model that holds no state and whose disposal does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels.ScreenSettings
{
	public class ScreenSettingsAnimationsViewModel : ObservableObject, IDisposable
	{
		public void Dispose() { }
	}
}
