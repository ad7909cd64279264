/*
 * Draws the badge as a fixed dark pill held 12px inside the safe-area insets. pointer-events none
 * lets taps reach whatever lies beneath it. The keyframes fade it in while sliding 4px down over
 * 200ms.
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Styling for <see cref="NoInternetBadge"/>: a single fixed pill at the top-right of the
/// viewport, above the booth lock (z-index 200).
/// </summary>
public class NoInternetBadgeStyles : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The font clamps to 12–16px, scaling with 1.6vmin; the icon is 1.25em of that size and
        // fills with the white text colour.
        __builder.AddMarkupContent(0, @"<style>
    .ak-noinet-badge {
        position: fixed;
        top: calc(env(safe-area-inset-top, 0px) + 12px);
        right: calc(env(safe-area-inset-right, 0px) + 12px);
        z-index: 300;
        display: inline-flex;
        align-items: center;
        gap: 6px;
        padding: 6px 12px;
        border-radius: 999px;
        background: rgba(17, 17, 17, 0.72);
        color: #fff;
        font-size: clamp(12px, 1.6vmin, 16px);
        font-weight: 600;
        line-height: 1;
        white-space: nowrap;
        pointer-events: none;
        user-select: none;
        -webkit-user-select: none;
        animation: ak-noinet-in 200ms ease-out;
    }

    .ak-noinet-icon {
        width: 1.25em;
        height: 1.25em;
        flex: 0 0 auto;
        fill: currentColor;
    }

    @keyframes ak-noinet-in {
        from { opacity: 0; transform: translateY(-4px); }
        to { opacity: 1; transform: none; }
    }
</style>");
    }
}
