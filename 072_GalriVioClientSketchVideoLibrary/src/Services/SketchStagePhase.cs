/*
 * Lists the four phases a sketch stage can be in: hidden, preparing, drawn strokes and video
 * playback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Eskiz sahnesinin asamalari.
    /// </summary>
    public enum SketchStagePhase
    {
        Hidden,
        Preparing,
        Strokes,
        Video,
    }
}
