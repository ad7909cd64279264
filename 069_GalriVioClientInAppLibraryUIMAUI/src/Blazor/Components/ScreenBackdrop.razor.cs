/*
 * Renders a screen's decorative layers from assets looked up in ScreenMedia: an optional
 * background image or looping video, a scrim, and an optional logo. The assets are resolved only
 * once, in OnInitialized, from ScreenKey, so changing ScreenKey on an existing instance does not
 * change the background. The render tree is built by hand with a fixed sequence number for each
 * element and attribute.
 */
using GalriVio.Client.InAppLibrary.Models;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

public class ScreenBackdrop : ComponentBase
{
    [Inject] private ScreenMedia Media { get; set; } = default!;

    /// <summary>Hangi ekranın dekoru bu? "Anasayfa" | "CaseHistory" | "PinEntry" gibi.</summary>
    [Parameter, EditorRequired] public string ScreenKey { get; set; } = "";

    /// <summary>
    /// Null means nothing was found for this key, and rendering then skips that layer.
    /// </summary>
    private ScreenAsset? _bg;
    private ScreenAsset? _logo;

    protected override void OnInitialized()
    {
        _bg = Media.Background(ScreenKey);
        _logo = Media.Logo();
    }

    /// <summary>
    /// The video and image branches use different sequence numbers, so the renderer's diff treats
    /// them as distinct elements when it switches between them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Arka plan: yoksa HİÇBİR ŞEY çizilmez — sayfanın kendi zemini görünür. Opak bir gradyan
        // örtüsü serbest bırakılan bu alanı geri almış olurdu.
        if (_bg is { } bg)
        {
            if (bg.IsVideo)
            {
                // muted + playsinline: kiosk/WebView'da otomatik oynatma için zorunlu bayraklar.
                __builder.OpenElement(0, "video");
                __builder.AddAttribute(1, "class", "inapp-screen__bg inapp-screen__bg--video");
                __builder.AddAttribute(2, "src", bg.Src);
                // Attributes added without a value render as boolean attributes; muted and
                // playsinline depend on this.
                __builder.AddAttribute(3, "autoplay");
                __builder.AddAttribute(4, "muted");
                __builder.AddAttribute(5, "loop");
                __builder.AddAttribute(6, "playsinline");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "inapp-screen__bg");
                // Example: a Src of bg.jpg produces style background-image: url('bg.jpg'); the
                // path is inserted unchanged inside single quotes.
                __builder.AddAttribute(9, "style", $"background-image: url('{bg.Src}');");
                __builder.CloseElement();
            }
        }

        // Zemin ile içerik arasındaki örtü. Açık arka plan üzerine bembeyaz metin kirlenirdi.
        __builder.AddMarkupContent(10, "<div class=\"inapp-screen__scrim\"></div>");

        // Logo — yalnızca görsel ise çizilir; video logo desteklenmez.
        if (_logo is { } logo && !logo.IsVideo)
        {
            __builder.OpenElement(11, "header");
            __builder.AddAttribute(12, "class", "inapp-screen__logo");
            __builder.OpenElement(13, "img");
            __builder.AddAttribute(14, "class", "inapp-logo");
            __builder.AddAttribute(15, "src", logo.Src);
            // The alt attribute is added with no value, marking the logo as decorative.
            __builder.AddAttribute(16, "alt");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
