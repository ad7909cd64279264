using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;

/// <summary>
/// Stylesheet of the AI effect masonry grids (.effects-masonry, .browse-masonry): the grid grows
/// with its content (the surrounding modal body scrolls), and its items stay hidden while the
/// container has masonry-loading and fade in once it switches to masonry-ready. It renders only a
/// style element; its rules are global.
/// </summary>
public class AiEffectsMasonryStyles : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, @"<style>
.effects-masonry, .browse-masonry { position: relative; min-height: 200px; }
.effects-masonry.masonry-loading .masonry-item, .browse-masonry.masonry-loading .masonry-item { opacity: 0; }
.effects-masonry.masonry-ready .masonry-item, .browse-masonry.masonry-ready .masonry-item { opacity: 1; transition: opacity 0.3s ease; }
.effects-masonry .masonry-item, .browse-masonry .masonry-item { box-sizing: border-box; overflow: hidden; display: flex; flex-direction: column; cursor: pointer; }
.effects-masonry .masonry-item img, .browse-masonry .masonry-item img { width: 100%; height: 100%; object-fit: cover; display: block; pointer-events: none; border-radius: var(--radius-md); }
</style>");
    }
}
