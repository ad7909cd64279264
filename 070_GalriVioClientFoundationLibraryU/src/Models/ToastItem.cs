using System;
using System.Threading.Tasks;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Models;

/// <summary>
/// One toast on screen, as ToastContainer draws it.
/// </summary>
public class ToastItem
{
    public string Message { get; init; } = string.Empty;

    /// <summary>Optional thumbnail (filesystem path or URL).</summary>
    public string? ImageUrl { get; init; }

    public ToastType Type { get; init; }

    /// <summary>Label of the action button; no button without it.</summary>
    public string? ActionText { get; init; }

    public Func<Task>? Action { get; init; }

    /// <summary>Set when the fade-out animation starts, shortly before the toast is removed.</summary>
    public bool IsFadingOut { get; set; }
}
