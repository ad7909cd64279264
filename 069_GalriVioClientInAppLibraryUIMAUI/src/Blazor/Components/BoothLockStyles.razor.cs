/*
 * Emits one fixed style block, with no parameters or state, for the round operator lock button.
 * The circle's size comes from the --ak-touch-min custom property, or 48px when it is unset. The
 * icon inside is sized as a fraction of that same value, so both grow together. Colours come from
 * --booth-* properties, which BoothVariables writes on :root, each with an inline fallback so the
 * button still renders without them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Operatör erişimi kilit ikonunun stilleri. Ölçü --ak-touch-min token'ından okunur (varsayılan 48px);
/// ikon ölçüsü kapsayıcıyla orantılı kalır. Dokunmatikte :active tek görsel geri bildirimdir.
/// </summary>
public class BoothLockStyles : ComponentBase
{
    /// <summary>
    /// The whole tree is one markup frame with sequence 0 and constant text. After the first
    /// render, diffing finds nothing to change, so later re-renders never touch the DOM.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // z-index 10000 sits above the pause overlay's 9000 from PauseStyles, so the lock stays
        // reachable while paused. Worked size: with --ak-touch-min at 56px, the circle is 56px and
        // the icon is 56 × 0.42 = 23.52px. The svg has pointer-events:none, so a tap on the glyph
        // lands on the .booth-lock container and triggers its :active state.
        builder.AddMarkupContent(0, "<style>\r\n/* ===== LOCK ICON (Operator Access) ===== */\r\n/* z-index 10000: capture processing-screen (60) ve review-overlay (65) üstünde —\r\n   operatör her zaman çıkabilsin. DashboardButtonComponent bunu inline 200 ile ezer;\r\n   orada amaç booth içi katman sırası, burada \"her şeyin üstünde\" olması. */\r\n.booth-lock {\r\n  position: fixed; z-index: 10000;\r\n  /* Ölçü --ak-touch-min'den; varsayılan 48px, yani PhotoBooth'ta hiçbir şey değişmez.\r\n     Eskiden SABİT 48px'ti, oysa aynı dosyadaki .pin-cancel token'dan besleniyordu —\r\n     tek stil dosyasında iki ayrı ölçü kaynağı. Sonucu tahmin edilebilirdi: ürün\r\n     dokunma hedefini büyütünce biri büyür diğeri büyümez, sonra \"neden biri\r\n     büyüdü\" diye kovalanır. (matchinggame 3.4.1.10'da tam bunu yaşayıp override\r\n     yazmak zorunda kaldı.) */\r\n  width: var(--ak-touch-min, 48px); height: var(--ak-touch-min, 48px);\r\n  border-radius: 50%;\r\n  background: var(--booth-glass, rgba(255,255,255,0.08));\r\n  border: 1px solid var(--booth-card-border, rgba(255,255,255,0.10));\r\n  display: flex; align-items: center; justify-content: center;\r\n  cursor: pointer;\r\n  transition: background 0.2s, border-color 0.2s, transform 0.1s;\r\n  backdrop-filter: blur(8px);\r\n  /* Kiosk dokunmatik: 300ms tap gecikmesini kaldırır. */\r\n  touch-action: manipulation;\r\n}\r\n\r\n.booth-lock:hover {\r\n  background: var(--booth-glass-strong, rgba(255,255,255,0.15));\r\n  border-color: var(--booth-card-border-hover, rgba(255,255,255,0.25));\r\n}\r\n\r\n/* :active — kioskta hover YOK, dolayısıyla dokunmanın tek görsel geri bildirimi bu.\r\n   Eskiden yalnız :hover vardı; dokunmatik cihazda operatör bastığını göremiyordu. */\r\n.booth-lock:active {\r\n  background: var(--booth-glass-strong, rgba(255,255,255,0.15));\r\n  border-color: var(--booth-card-border-hover, rgba(255,255,255,0.25));\r\n  transform: scale(0.94);\r\n}\r\n\r\n.booth-lock svg {\r\n  /* Kapsayıcıyla ORANTILI kalsın, yoksa 64px daireye 20px ikon kaybolur. 0.42 bugünkü\r\n     oranı korur: 48→20.2 (bugünkü 20px), 64→26.9 (matchinggame'in elle seçtiği 26px).\r\n     Sabit bırakılsaydı ölçüyü token'a bağlamak yarım iş olurdu — daire büyür, ikon\r\n     büyümezdi. */\r\n  width: calc(var(--ak-touch-min, 48px) * 0.42);\r\n  height: calc(var(--ak-touch-min, 48px) * 0.42);\r\n  color: var(--booth-text-muted, rgba(255,255,255,0.30));\r\n  /* İkon tıklama hedefi değil; event kapsayıcıya gitsin. */\r\n  pointer-events: none;\r\n}\r\n</style>");
    }
}
