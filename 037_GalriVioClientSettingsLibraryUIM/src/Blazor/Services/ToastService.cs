using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FoundationToastService = GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services.ToastService;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Settings-library façade over the foundation ToastService.
/// Forwards the foundation service's PropertyChanged as its own.
/// </summary>
public class ToastService : INotifyPropertyChanged
{
    private readonly FoundationToastService _inner;

    /// <summary>
    /// Wraps the given foundation service and forwards its PropertyChanged.
    /// </summary>
    /// <param name="inner">Foundation toast service.</param>
    public ToastService(FoundationToastService inner)
    {
        _inner = inner;
        // Re-raised with this façade as sender so bindings see the façade. The lambda is never
        // removed, so the inner service keeps this object reachable.
        _inner.PropertyChanged += (_, e) => PropertyChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Currently visible toasts.
    /// </summary>
    public IReadOnlyList<ToastItem> Toasts => _inner.Toasts;

    /// <summary>
    /// Raised when Toasts contents change so Blazor UI can refresh.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Shows a toast through the foundation ToastService.
    /// </summary>
    /// <param name="message">Display text.</param>
    /// <param name="imageUrl">Optional image (filesystem path or URL).</param>
    /// <param name="type">Success / Error / Info.</param>
    /// <param name="durationMs">Display duration in milliseconds.</param>
    /// <param name="caller">Member name of the calling method (auto).</param>
    /// <param name="sourceFile">Source file path of the caller (auto).</param>
    public void Show(string message, string imageUrl = null, ToastType type = ToastType.Error, int durationMs = 5000,
        [CallerMemberName] string caller = "", [CallerFilePath] string sourceFile = "")
    {
        // The caller info is passed explicitly. Without it, the inner service's own caller
        // attributes would record this façade's method instead of the real caller.
        _inner.Show(message, imageUrl, type, durationMs, caller, sourceFile);
    }

    /// <summary>
    /// Shows a toast with a clickable action button.
    /// </summary>
    public void ShowWithAction(string message, string actionText, System.Func<Task> action,
        ToastType type = ToastType.Info, int durationMs = 8000, string imageUrl = null,
        [CallerMemberName] string caller = "", [CallerFilePath] string sourceFile = "")
    {
        // Note the parameter order differs from Show: durationMs comes before imageUrl here.
        _inner.ShowWithAction(message, actionText, action, type, durationMs, imageUrl, caller, sourceFile);
    }
}
