using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

public partial class TemplateEditorCanvas : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Undoes what OnInitialized and the first render set up: the view model and localizer
    /// subscriptions, the saved-badge timer and the reference handed to JavaScript.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        if (_disposed) return ValueTask.CompletedTask;
        _disposed = true;

        ViewModel.PropertyChanged -= OnVmChanged;
        ViewModel.AutoSaved -= OnAutoSaved;
        L10n.CultureChanged -= OnCultureChanged;

        _savedBadgeCts?.Cancel();
        _savedBadgeCts?.Dispose();
        _savedBadgeCts = null;

        _dotNetRef?.Dispose();
        _dotNetRef = null;
        return ValueTask.CompletedTask;
    }
}
