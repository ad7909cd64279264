/*
 * Injects one fixed style sheet for the booth screens. It styles the template-selection page: a
 * full-screen scrolling column, a pulsing gradient title, and a four-column grid of cards that
 * lift on hover. It also controls when masonry effect items become visible. The component has no
 * parameters or state, so each render produces the same single markup frame.
 */
#pragma warning disable 1591

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles
{
    #nullable restore
public class BoothTemplatesStyles : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// The whole style block goes in as one markup frame at sequence 0. Since that frame never
        /// changes, a re-render finds nothing to update.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // In a content box 1000px wide, the four columns with three 24px gaps get (1000 − 72)
            // / 4 = 232px each. The bottom gradient is added only to cards that contain a name
            // label. It sits at z-index 1, under the label's 2, so the text stays on top. Masonry
            // items stay at opacity 0 while their container has the masonry-loading class, and
            // fade in over 0.3s once it has masonry-ready. Nothing in this component switches
            // those classes.
            __builder.AddMarkupContent(0, "<style>\r\n/* ===== TEMPLATE SELECTION ===== */\r\n.tpl-screen {\r\n  position: fixed; inset: 0;\r\n  z-index: 5;\r\n  display: flex; flex-direction: column; align-items: stretch; justify-content: flex-start;\r\n  padding: 32px 40px 40px;\r\n  overflow-y: auto;\r\n}\r\n.tpl-title {\r\n  font-size: 56px; font-weight: 800; letter-spacing: -0.02em;\r\n  text-align: center; margin-top: 64px; margin-bottom: 32px;\r\n  background: var(--booth-cta-gradient);\r\n  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;\r\n  animation: ctaPulse 3s ease-in-out infinite;\r\n}\r\n.tpl-grid { display: grid; grid-template-columns: repeat(4, 1fr); gap: 24px; width: 100%; align-content: start; }\r\n.tpl-card {\r\n  border-radius: 16px; overflow: hidden; cursor: pointer; position: relative;\r\n  transition: all 0.3s ease; animation: fadeSlideUp 0.5s ease both;\r\n  box-sizing: border-box;\r\n}\r\n.tpl-card:hover { transform: translateY(-6px); box-shadow: 0 12px 40px rgba(0,0,0,0.3); }\r\n.tpl-card-img {\r\n  width: 100%; height: 100%; display: block;\r\n  object-fit: contain;\r\n  border-radius: 16px;\r\n  pointer-events: none;\r\n  -webkit-user-drag: none;\r\n  user-select: none;\r\n}\r\n.tpl-card-preview {\r\n  width: 100%; height: 100%; display: flex; align-items: flex-end; justify-content: center;\r\n  padding-bottom: 20px;\r\n}\r\n.tpl-card-mosaic {\r\n  display: grid; grid-template-columns: 1fr 1fr; gap: 2px;\r\n  width: 100%; height: 100%; position: absolute; inset: 0;\r\n}\r\n.tpl-card-mosaic img {\r\n  width: 100%; height: 100%; object-fit: cover; border-radius: 0;\r\n  pointer-events: none;\r\n}\r\n.tpl-card-name {\r\n  font-size: 16px; font-weight: 800; color: #fff; text-transform: uppercase;\r\n  letter-spacing: 0.05em; text-shadow: 0 2px 8px rgba(0,0,0,0.4);\r\n  position: absolute; bottom: 20px; left: 0; right: 0; text-align: center; z-index: 2;\r\n}\r\n.tpl-card:has(.tpl-card-name)::after {\r\n  content: ''; position: absolute; bottom: 0; left: 0; right: 0; height: 50%;\r\n  background: linear-gradient(to top, rgba(0,0,0,0.6), transparent);\r\n  border-radius: 0 0 16px 16px; pointer-events: none; z-index: 1;\r\n}\r\n@keyframes ctaPulse {\r\n  0%, 100% { opacity: 1; transform: scale(1); }\r\n  50% { opacity: 0.85; transform: scale(1.02); }\r\n}\r\n@keyframes fadeSlideUp {\r\n  from { opacity: 0; transform: translateY(24px); }\r\n  to { opacity: 1; transform: translateY(0); }\r\n}\r\n\r\n/* ===== EFFECT MASONRY (AI Effect / AI Video Effect) ===== */\r\n.masonry-container.masonry-loading .masonry-item { opacity: 0; }\r\n.masonry-container.masonry-ready .masonry-item { opacity: 1; transition: opacity 0.3s ease; }\r\n.masonry-container .masonry-item {\r\n  box-sizing: border-box;\r\n  overflow: hidden;\r\n  cursor: pointer;\r\n}\r\n.effects-masonry.masonry-loading .masonry-item { opacity: 0; }\r\n.effects-masonry.masonry-ready .masonry-item { opacity: 1; transition: opacity 0.3s ease; }\r\n.effects-masonry .masonry-item {\r\n  box-sizing: border-box;\r\n  overflow: hidden;\r\n  cursor: pointer;\r\n}\r\n.effects-masonry .masonry-item .tpl-card-preview {\r\n  width: 100%;\r\n  height: 100%;\r\n}\r\n</style>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
