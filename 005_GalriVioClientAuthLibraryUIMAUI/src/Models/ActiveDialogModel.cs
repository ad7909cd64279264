/*
 * Immutable, init-only data for a notification dialog: title, message, dialog type and optional
 * button texts.
 */
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Models;

/// <summary>
/// Simple notification dialog model consumed by auth views.
/// </summary>
public sealed class ActiveDialogModel
{
    public string Title { get; init; } = "";
    public string Message { get; init; } = "";
    public UserDialogNotifierType Type { get; init; }
    public string? PrimaryText { get; init; }
    public string? SecondaryText { get; init; }
    public bool ShowSecondary { get; init; }
    /// <summary>
    /// The Type enum member name, lower-cased with the invariant culture and recomputed on each
    /// read.
    /// </summary>
    public string TypeCss => Type.ToString().ToLowerInvariant();
}
