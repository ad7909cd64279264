/*
 * Full-screen service that changes no window. Both flags always report false, and every operation
 * returns a task that is already complete.
 */
namespace GalriVio.Client.InAppLibrary.UI.MAUI.Services;

using GalriVio.Client.InAppLibrary.UI.MAUI.Interfaces;
using System.Threading.Tasks;

/// <summary>
/// No-op implementation — used on platforms that don't support kiosk full-screen.
/// </summary>
public class DefaultFullScreenService : IFullScreenService
{
    public bool IsFullScreen => false;
    public bool AreSystemBarsHidden => false;

    public Task InitializeAsync() => Task.CompletedTask;
    /// <summary>
    /// applyDelayMs is ignored, so no delay is awaited.
    /// </summary>
    public Task EnterFullScreenAsync(int applyDelayMs = 0) => Task.CompletedTask;
    public Task ExitFullScreenAsync() => Task.CompletedTask;
    public Task ForceRefreshLayoutAsync() => Task.CompletedTask;
}
