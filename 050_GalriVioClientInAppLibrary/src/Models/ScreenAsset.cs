namespace GalriVio.Client.InAppLibrary.Models
{
    /// <summary>
    /// Media asset bound to a screen.
    /// </summary>
    /// <param name="Src">Resolved URL (or inline payload) ready to drop into <c>&lt;img src&gt;</c> / <c>&lt;video src&gt;</c>.</param>
    /// <param name="IsVideo">Render as <c>&lt;video&gt;</c> instead of an <c>&lt;img&gt;</c>.</param>
    public readonly record struct ScreenAsset(string Src, bool IsVideo);
}
