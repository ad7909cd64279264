/*
 * Renders one fixed global stylesheet into the page by emitting a constant style block as raw
 * markup from a Blazor component. The CSS resets element defaults and lays out the app as a flex
 * row. The main content area is offset by the sidebar width. When the app root carries the no-anim
 * class, animation and transition timing drops to zero, while the named loading spinners are
 * re-enabled. It reads custom properties such as --neutral-50 and the sidebar widths but never
 * defines them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Has no parameters or state, so every render yields identical output; the style element applies
/// to the whole document wherever the component is placed.
/// </summary>
public class BaseStyles : ComponentBase
{
    /// <summary>
    /// A raw string literal, so CSS quotes and braces need no escaping. The two .main-content rules
    /// merge, and the second only adds bottom padding. The collapsed-sidebar margin applies only
    /// when the sidebar is an earlier sibling of the main content. Each spinner rule under no-anim
    /// is also !important but more specific than the universal selector, so its animation shorthand
    /// wins over the zero durations.
    /// </summary>
    private const string Markup = """
<style>
/* ===== RESET & BASE ===== */
*, *::before, *::after { box-sizing: border-box; margin: 0; padding: 0; }
html { font-size: 16px; -webkit-font-smoothing: antialiased; -moz-osx-font-smoothing: grayscale; }
body {
  font-family: -apple-system, BlinkMacSystemFont, "Segoe UI", Roboto, "Helvetica Neue", Arial, sans-serif;
  background: var(--neutral-50);
  color: var(--neutral-900);
  line-height: 1.5;
  overflow-x: hidden;
}
a { text-decoration: none; color: inherit; }
button { font-family: inherit; cursor: pointer; border: none; background: none; }
img { display: block; max-width: 100%; }

/* ===== APP LAYOUT ===== */
.app {
  display: flex;
  min-height: 100vh;
}

/* ===== MAIN CONTENT ===== */
.main-content {
  flex: 1;
  overflow-y: auto;
  /* Scrollbar gutter'ı her zaman rezerve et — içerik yüksekliği viewport eşiğinde
     dalgalandığında scrollbar bir belirip bir kaybolarak sayfayı yatayda oynatıyordu.
     stable → gutter kalıcı, yatay jump biter (WebView2/Chromium destekli). */
  scrollbar-gutter: stable;
  /* İnce ve saydam kaydırma çubuğu (Selin, 2026-10-13): iz saydam, tutamaç yarı saydam koyu.
     AI Drawing'in ayar sayfasındaki çubukla aynı değerler. Kabuğun ORTAK kaydırıcısı olduğu için
     tüm ayar sayfalarında ve bu kabuğu kullanan tüm ürünlerde geçerli. */
  scrollbar-width: thin;
  scrollbar-color: rgba(16, 24, 40, .22) transparent;
  background: var(--neutral-50);
  margin-left: var(--sidebar-width-expanded);
  transition: margin-left 350ms cubic-bezier(0.4, 0, 0.2, 1);
}
.sidebar.collapsed ~ .main-content { margin-left: var(--sidebar-width-collapsed); }

/* ===== APP LAYOUT ADJUSTMENT (status bar) ===== */
.main-content {
  padding-bottom: 40px; /* above status bar + breathing room */
}

/* ===== ANDROID: kill all decorative animations & GPU-heavy filters ===== */
.app.no-anim *,
.app.no-anim *::before,
.app.no-anim *::after {
  animation-duration: 0s !important;
  animation-delay: 0s !important;
  transition-duration: 0s !important;
  transition-delay: 0s !important;
  backdrop-filter: none !important;
  -webkit-backdrop-filter: none !important;
}
.app.no-anim .sidebar-anim-bg,
.app.no-anim .login-bg::before,
.app.no-anim .loading-bg::before {
  filter: none !important;
  opacity: 0 !important;
}

/* Functional spinners (loading/progress) — fonksiyonel animasyon, decorative değil.
   Yukarıdaki "kill all" kuralından muaf tut, yoksa loading spinner'ları durur.
   NOT: `animation-duration: revert` ÇALIŞMIYOR — CSS spec'te revert animation-duration için
   user-agent default'una (0s) düşer, kill kuralını ezmez. Spesifik shorthand ile her birini
   yeniden tanımlamak gerekir (specificity ile üstteki * kuralını ezer). */
.app.no-anim .spinner          { animation: spin       0.7s linear                        infinite !important; }
.app.no-anim .android-spinner  { animation: android-spin 1.2s linear                       infinite !important; }
.app.no-anim .orbital-ring-1   { animation: orbitSpin    1.2s cubic-bezier(0.5,0,0.5,1)   infinite !important; }
.app.no-anim .orbital-ring-2   { animation: orbitSpin    1.6s cubic-bezier(0.5,0,0.5,1)   infinite reverse !important; }
.app.no-anim .orbital-ring-3   { animation: orbitSpin    2s   cubic-bezier(0.5,0,0.5,1)   infinite !important; }
.app.no-anim .orbital-center   { animation: centerPulse  1.5s ease-in-out                infinite !important; }
.app.no-anim .spinner-icon     { animation: spinnerRotate 0.8s linear                     infinite !important; }

  </style>
""";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence number 0 is fixed because this is the only frame emitted; the markup is
        // inserted unencoded, which lets the style element take effect.
        builder.AddMarkupContent(0, Markup);
    }
}
