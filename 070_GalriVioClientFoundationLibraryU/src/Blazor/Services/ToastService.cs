using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Holds the toasts on screen. Each toast stays for its duration, fades out and is removed;
/// every change raises PropertyChanged(Toasts) so ToastContainer re-renders.
/// </summary>
public class ToastService : INotifyPropertyChanged
{
    // Length of the fade-out animation in ToastContainer (toastFadeOut, 400ms).
    private const int FadeOutMs = 400;

    private readonly object _gate = new();
    private readonly List<ToastItem> _toasts = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Currently visible toasts (a snapshot).</summary>
    public IReadOnlyList<ToastItem> Toasts
    {
        get
        {
            lock (_gate)
                return _toasts.ToArray();
        }
    }

    /// <summary>Shows a toast; the caller info goes to the trace log only.</summary>
    public void Show(string message, string? imageUrl = null, ToastType type = ToastType.Error, int durationMs = 5000,
        [CallerMemberName] string caller = "", [CallerFilePath] string sourceFile = "")
    {
        Add(new ToastItem { Message = message ?? string.Empty, ImageUrl = imageUrl, Type = type }, durationMs, caller, sourceFile);
    }

    /// <summary>Shows a toast with a clickable action button.</summary>
    public void ShowWithAction(string message, string actionText, Func<Task> action,
        ToastType type = ToastType.Info, int durationMs = 8000, string? imageUrl = null,
        [CallerMemberName] string caller = "", [CallerFilePath] string sourceFile = "")
    {
        Add(new ToastItem
        {
            Message = message ?? string.Empty,
            ImageUrl = imageUrl,
            Type = type,
            ActionText = actionText,
            Action = action
        }, durationMs, caller, sourceFile);
    }

    /// <summary>Runs the toast's action and closes the toast.</summary>
    public async Task InvokeActionAsync(ToastItem toast)
    {
        Remove(toast);
        if (toast.Action != null)
            await toast.Action();
    }

    private void Add(ToastItem toast, int durationMs, string caller, string sourceFile)
    {
        Trace.WriteLine($"[TOAST] {toast.Type} from {Path.GetFileNameWithoutExtension(sourceFile)}.{caller}: {toast.Message}");
        lock (_gate)
            _toasts.Add(toast);
        RaiseChanged();
        _ = ExpireAsync(toast, durationMs);
    }

    private async Task ExpireAsync(ToastItem toast, int durationMs)
    {
        await Task.Delay(Math.Max(0, durationMs));
        lock (_gate)
        {
            if (!_toasts.Contains(toast))
                return;
            toast.IsFadingOut = true;
        }
        RaiseChanged();
        await Task.Delay(FadeOutMs);
        Remove(toast);
    }

    private void Remove(ToastItem toast)
    {
        bool removed;
        lock (_gate)
            removed = _toasts.Remove(toast);
        if (removed)
            RaiseChanged();
    }

    private void RaiseChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Toasts)));
}
