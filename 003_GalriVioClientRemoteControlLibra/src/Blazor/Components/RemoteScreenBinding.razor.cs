using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Small, headless component that hooks ONE Blazor screen into the remote-control system.
/// It renders nothing — it registers a <see cref="DelegateRemoteScreen"/> for the lifetime of the page
/// and sets it as the active screen.
/// </summary>
public partial class RemoteScreenBinding : ComponentBase, IDisposable
{
    [Inject] private RemoteControlService Remote { get; set; } = default!;

    /// <summary>Stable screen key.</summary>
    [Parameter, EditorRequired] public string ScreenKey { get; set; } = string.Empty;

    /// <summary>Callback that builds a fresh <see cref="KioskState"/> for this screen.</summary>
    [Parameter, EditorRequired] public Func<KioskState> Build { get; set; } = () => new KioskState();

    /// <summary>Optional settings/theme key for skin Background.</summary>
    [Parameter] public string? BackgroundKey { get; set; }

    /// <summary>Optional settings/theme key for skin Opacity.</summary>
    [Parameter] public string? OpacityKey { get; set; }

    /// <summary>Runs a remote action on the screen: action id + arguments.</summary>
    [Parameter, EditorRequired] public Func<string, IReadOnlyDictionary<string, string>, Task<bool>> Execute { get; set; }
        = (_, _) => Task.FromResult(false);

    private DelegateRemoteScreen? _screen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Intentionally emits nothing.
    }

    protected override void OnInitialized()
    {
        // The screen key and skin keys are captured once. Build is wrapped so the current
        // parameter value is read on each call.
        _screen = new DelegateRemoteScreen(ScreenKey, () => Build(), RunOnRendererAsync, BackgroundKey, OpacityKey);
        Remote.Registry.Register(_screen);
        // The binding initialized last becomes the active screen.
        Remote.Registry.SetActiveScreen(ScreenKey);
    }

    private async Task<bool> RunOnRendererAsync(string actionId, IReadOnlyDictionary<string, string> args)
    {
        // Hop onto the component's dispatcher before touching page state — WS events arrive on a background thread.
        var ok = false;
        // ok is set inside the dispatched call and returned only after Execute has finished.
        await InvokeAsync(async () => { ok = await Execute(actionId, args); });
        return ok;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Refreshes the registered screen after every render, the first included, so it follows
        // page re-renders.
        _screen?.Refresh();
    }

    public void Dispose()
    {
        // Unregisters only if OnInitialized ran and created the screen.
        if (_screen != null)
            Remote.Registry.Unregister(_screen);
    }
}
