/*
 * Renders the session playlist settings by building the render tree by hand from an injected
 * SettingsL10n and SessionSettingsPlaylistViewModel. Every displayed value is read from the view
 * model on each render, and every user action goes straight back to it. The component keeps no
 * state of its own. OnInitialized subscribes to the view model's PropertyChanged and the
 * localizer's CultureChanged, and either event triggers a re-render, so changes made inside the
 * view model (tracks, busy flag, error, preview state) appear without further calls. Dispose
 * undoes both subscriptions and also disposes the view model, so this tab acts as that view
 * model's owner.
 */
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Run.Session;

/// <summary>
/// Session playlist tab: the on/off switch, the play order, and the track list with add, preview,
/// reorder and remove.
/// </summary>
public class SessionSettingsPlaylistTab : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private SessionSettingsPlaylistViewModel ViewModel { get; set; } = default!;

    protected override void OnInitialized()
    {
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-section");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "settings-label-title");
        builder.AddContent(6, L10n["Playlist"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "settings-cards");
        builder.OpenComponent<SwitchSettingComponent>(9);
        builder.AddComponentParameter(10, "DefaultValue", ViewModel.Enabled);
        builder.AddComponentParameter(11, "TextOnKey", "On");
        builder.AddComponentParameter(12, "TextOffKey", "Off");
        // The switch only receives the current value as DefaultValue. The new value comes back
        // through ValueChanged and is written to ViewModel.Enabled, whose PropertyChanged then
        // re-renders the tab.
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => ViewModel.Enabled = v));
        builder.CloseComponent();

        // Play order: one button per PlaylistMode, the current one marked active.
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "settings-tabs");
        // Buttons follow the declaration order of PlaylistMode. Each name is both the value stored
        // in ViewModel.Mode, which is compared as a string, and the localisation key for the
        // button label.
        foreach (var mode in Enum.GetNames<PlaylistMode>())
        {
            var value = mode;
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            // Produces "settings-tab active" for the current mode and "settings-tab " with a
            // trailing space for the others.
            builder.AddAttribute(18, "class", "settings-tab " + (ViewModel.Mode == value ? "active" : ""));
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewModel.Mode = value));
            builder.AddContent(20, L10n[value]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "type", "button");
        builder.AddAttribute(23, "class", "btn btn-outline btn-md");
        // While IsBusy is true the Add button is disabled, so AddTracksAsync cannot be started a
        // second time during a run.
        builder.AddAttribute(24, "disabled", ViewModel.IsBusy);
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.AddTracksAsync));
        builder.AddContent(26, L10n["Add"]);
        builder.CloseElement();

        // The error row is rendered only for a non-empty Error; both null and "" hide it.
        if (!string.IsNullOrEmpty(ViewModel.Error))
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "field-error show");
            builder.AddContent(29, ViewModel.Error);
            builder.CloseElement();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "playlist-tracks");
        foreach (var track in ViewModel.Tracks)
        {
            // Each track gets its own region so RenderTrack can number its frames from 0 on every
            // call. Rows carry no key, so after a reorder rows are matched by position.
            builder.OpenRegion(32);
            RenderTrack(builder, track);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTrack(RenderTreeBuilder builder, PlaylistTrack track)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "slider-row");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "style", "flex:1;");
        builder.AddContent(4, track.Name);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "slider-value");
        builder.AddContent(7, SessionSettingsPlaylistViewModel.FormatDuration(track.DurationSeconds));
        builder.CloseElement();
        // The preview button shows ■ while this track is previewing and ▶ otherwise; both states
        // call TogglePreviewAsync.
        AddButton(builder, 8, ViewModel.IsPreviewing(track) ? "■" : "▶", L10n["Preview"], () => ViewModel.TogglePreviewAsync(track));
        // Moves pass a step of -1 (up) or 1 (down). The synchronous view model calls are wrapped
        // in a completed task to fit AddButton's Func<Task>.
        AddButton(builder, 9, "↑", L10n["MoveUp"], () => { ViewModel.MoveTrack(track, -1); return Task.CompletedTask; });
        AddButton(builder, 10, "↓", L10n["MoveDown"], () => { ViewModel.MoveTrack(track, 1); return Task.CompletedTask; });
        AddButton(builder, 11, "✕", L10n["Remove"], () => { ViewModel.RemoveTrack(track); return Task.CompletedTask; });
        builder.CloseElement();
    }

    /// <summary>
    /// The caller's sequence opens a region, so the button's own numbers 0 to 5 can repeat across
    /// the four buttons of a row.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, string text, string title, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn btn-outline-sm");
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The event may arrive outside the renderer's context, so the re-render is dispatched through
    /// InvokeAsync.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // The view model is disposed only after both handlers are detached.
        ViewModel.Dispose();
    }
}
