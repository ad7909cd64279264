/*
 * Renders one fixed style block of @font-face rules, so that each listed font family resolves to a
 * bundled TrueType file under the relative fonts/ path. The component takes no parameters and
 * keeps no state, so every render emits the same markup. Within one family, separate rules for
 * weight 400 or 700 and for normal or italic style let the browser pick the matching file when
 * text is bold or italic. A layer's FontFamily string only uses one of these files when it matches
 * a family name here exactly, since CSS matches family names literally.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Components
{
    public class TemplateFontFaces : ComponentBase
    {
        /// <summary>
        /// Builds the render tree by hand instead of from Razor markup, so the whole output is a
        /// single markup frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence number 0 is the only frame, so it never shifts between renders.
            // AddMarkupContent inserts the string as raw markup rather than escaped text, which
            // the style tag needs. font-display: block briefly hides text until its font file
            // loads, so text is not first drawn in a fallback face. The @font-face rules are
            // document-wide CSS, so one rendered copy of this component covers every element on
            // the page.
            builder.AddMarkupContent(0,
                "<style>@font-face { font-family: 'Amatic SC';   src: url('fonts/AmaticSC-Regular.ttf') format('truetype');      font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Amatic SC';   src: url('fonts/AmaticSC-Bold.ttf') format('truetype');         font-weight: 700; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Bad Script';  src: url('fonts/BadScript-Regular.ttf') format('truetype');     font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Great Vibes'; src: url('fonts/GreatVibes-Regular.ttf') format('truetype');    font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Monomakh';    src: url('fonts/Monomakh-Regular.ttf') format('truetype');      font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Montserrat';  src: url('fonts/Montserrat-Regular.ttf') format('truetype');    font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Montserrat';  src: url('fonts/Montserrat-Bold.ttf') format('truetype');       font-weight: 700; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Montserrat';  src: url('fonts/Montserrat-Italic.ttf') format('truetype');     font-weight: 400; font-style: italic; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Montserrat';  src: url('fonts/Montserrat-BoldItalic.ttf') format('truetype'); font-weight: 700; font-style: italic; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Oi';          src: url('fonts/Oi-Regular.ttf') format('truetype');            font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Orelega One'; src: url('fonts/OrelegaOne-Regular.ttf') format('truetype');    font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Oswald';      src: url('fonts/Oswald-Regular.ttf') format('truetype');        font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Oswald';      src: url('fonts/Oswald-Bold.ttf') format('truetype');           font-weight: 700; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Playfair Display'; src: url('fonts/PlayfairDisplay-Regular.ttf') format('truetype');    font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Playfair Display'; src: url('fonts/PlayfairDisplay-Bold.ttf') format('truetype');       font-weight: 700; font-style: normal; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Playfair Display'; src: url('fonts/PlayfairDisplay-Italic.ttf') format('truetype');     font-weight: 400; font-style: italic; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Playfair Display'; src: url('fonts/PlayfairDisplay-BoldItalic.ttf') format('truetype'); font-weight: 700; font-style: italic; font-display: block; }\r\n" +
                "    @font-face { font-family: 'Yeseva One';  src: url('fonts/YesevaOne-Regular.ttf') format('truetype');     font-weight: 400; font-style: normal; font-display: block; }\r\n" +
                "</style>");
        }
    }
}
