/*
 * Code-behind for a Blazor modal that lets the user browse AI motion video effects, select or
 * deselect items, and delete the selected ones after a confirmation dialog. The bound ViewModel
 * holds the visibility flag, the selection and the delete action. The component tracks visibility
 * across renders to bind or tear down the JavaScript hover-video handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.Components;

public partial class AiVideoBrowseModal : ComponentBase
{
    private string?         _promptText;

    /// <summary>
    /// Visibility seen at the previous render, so teardown runs only on a visible-to-hidden change.
    /// </summary>
    private bool            _wasShowing;

    [Parameter] public AiVideoViewModel  ViewModel { get; set; } = default!;
    [Inject] private BlazorUserDialogService UserDialogs    { get; set; } = default!;
    [Inject] private IJSRuntime              JS             { get; set; } = default!;
    [Inject] private BlazorMediaHelperService MediaHelper   { get; set; } = default!;
    [Inject] private SettingsL10n             L10n          { get; set; } = default!;

    /// <summary>
    /// Setting or clearing _promptText and calling StateHasChanged re-renders the modal at once.
    /// </summary>
    private void ShowPrompt(string prompt) { _promptText = prompt; StateHasChanged(); }
    private void ClosePrompt()             { _promptText = null;   StateHasChanged(); }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var showing = ViewModel.ShowBrowseModal;
        if (showing)
        {
            // This runs after every render while the modal is shown. Interop errors are swallowed
            // so that they cannot break rendering.
            try { await JS.InvokeVoidAsync("AiAssetsUtils.bindBrowseHoverVideos", "#aiVideoBrowseModal"); }
            catch { }
        }
        else if (_wasShowing)
        {
            // For a visibility sequence of true, true, false, false, this binds, binds, destroys
            // once, then does nothing.
            try { await JS.InvokeVoidAsync("AiAssetsUtils.destroyBrowseVideos"); }
            catch { }
        }
        _wasShowing = showing;
    }

    private void OnBrowseItemClick(AiMotionVideoPopupViewModel item)
    {
        // Zaten eklenmiş bir video tekrar seçilemez.
        if (ViewModel.IsVideoAlreadyAdded(item)) return;
        ViewModel.ToggleBrowseSelection(item);
    }

    private async Task OnDeleteSelected()
    {
        // With nothing selected there is no dialog, and the count is captured for the message.
        if (ViewModel.SelectedBrowseCount == 0) return;
        var count = ViewModel.SelectedBrowseCount;
        // Deletion runs only in the confirm callback. Cancel passes null, so it does nothing.
        await UserDialogs.ShowDialogMessageAsync(
            UserDialogNotifierType.Warning,
            $"Delete {count} video effect(s) from the library? This cannot be undone.",
            "Delete Effects",
            L10n["Delete"], async () => { await ViewModel.DeleteSelectedFromLibraryAsync(); },
            L10n["Cancel"], null);
        // Re-renders after the dialog call completes to reflect any deletion.
        StateHasChanged();
    }
}
