using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// PhotoCaptureFlow akışındaki içerik alanını navigator'ın current step'ine
/// göre sürer. Router değil — basit dinamik render.
/// </summary>
public class CaptureFlowHost : ComponentBase, IDisposable
{
    [Inject] private ICaptureFlowNavigator Nav { get; set; } = default!;

    private string? _lastRenderedKey;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var step = Nav.CurrentStep;
        // The dialogs opened while the booth is shown, over any step.
        __builder.OpenComponent<UserDialogHost>(2);
        __builder.CloseComponent();
        // With no current step nothing is rendered; the next RouteChanged triggers another render.
        if (step == null) return;
        __builder.OpenComponent<DynamicComponent>(0);
        __builder.AddComponentParameter(1, "Type", step.ComponentType);
        // Tuple keys compare by value: step "review" at epoch 3 gives ("review", 3) and keeps its
        // instance until the epoch changes. Other steps keep their instance while Id stays the
        // same.
        __builder.SetKey(StepKey(step));
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        Nav.RouteChanged += OnRouteChanged;
    }

    /// <summary>
    /// InvokeAsync lets the navigator raise RouteChanged from any thread.
    /// </summary>
    private void OnRouteChanged(object? sender, string route)
        => InvokeAsync(StateHasChanged);

    protected override void OnAfterRender(bool firstRender)
    {
        var step = Nav.CurrentStep;
        if (step == null) return;
        var key = step.Id + "#" + Nav.NavEpoch;
        if (_lastRenderedKey != key)
        {
            _lastRenderedKey = key;
        }
    }

    // Yeniden girişte yenilenen adımlarda key Epoch'u da içerir →
    // DynamicComponent yeni instance üretir.
    private object StepKey(CaptureFlowStepInfo step)
        => step.RefreshOnReentry ? (object)(step.Id, Nav.NavEpoch) : step.Id;

    public void Dispose()
    {
        Nav.RouteChanged -= OnRouteChanged;
    }
}
