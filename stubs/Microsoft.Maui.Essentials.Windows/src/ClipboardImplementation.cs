// Stands in for MAUI Essentials' Windows Clipboard: there is no desktop clipboard, so the text is kept within this process.
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Microsoft.Maui.Essentials.Windows;

sealed class ClipboardImplementation : IClipboard
{
    volatile string? text;

    public bool HasText => !string.IsNullOrEmpty(text);

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? value)
    {
        text = value;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(text);
}
