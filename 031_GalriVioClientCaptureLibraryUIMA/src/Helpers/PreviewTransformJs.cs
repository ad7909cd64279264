/*
 * Pushes the preview's rotation, flips and digital zoom to the page script, converting the zoom
 * center for the mirror mode first, and picks the zoom state to draw for a camera.
 */
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using Microsoft.JSInterop;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;

public static class PreviewTransformJs
{
    public static async ValueTask ApplyAsync(
        IJSRuntime js, int rotation, bool flipH, bool flipV, DigitalZoom zoom, PreviewMirrorMode mirror)
    {
        var (cx, cy) = DigitalZoomMath.ToDisplayCenter(zoom, mirror);
        // A failed script call is only traced, so a missing or broken CameraPoller never
        // interrupts the caller.
        try
        {
            await js.InvokeVoidAsync("CameraPoller.setTransform",
                rotation, flipH, flipV, zoom.Zoom, cx, cy);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                $"[ZOOM] setTransform failed ({ex.GetType().Name}: {ex.Message})");
        }
    }

    /// <summary>Zoom state to draw for a camera — None for anything without digital-zoom support.</summary>
    public static DigitalZoom CameraZoom(ICaptureDevice? camera)
        => camera is { SupportsDigitalZoom: true } ? camera.DigitalZoom : DigitalZoom.None;
}
