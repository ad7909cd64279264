using Microsoft.Maui.Controls;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

/// <summary>
/// Shows one modal view at a time over the current page, on a dimmed overlay.
/// </summary>
public interface IModalManager
{
    bool IsModalOpen { get; }

    event EventHandler? ModalOpened;
    event EventHandler? ModalClosed;

    Task ShowModalAsync<T>() where T : View;
    Task ShowModalAsync<T>(ModalOptions options) where T : View;
    Task ShowModalAsync(Type modalType);
    Task ShowModalAsync(Type modalType, ModalOptions options);
    Task ShowModalAsync(View modalContent, ModalOptions options);
    Task CloseModalAsync();
    Task PreloadModalAsync<T>() where T : View;
    Task PreloadModalAsync(Type modalType);
    View? GetModalInstance(Type modalType);
}
