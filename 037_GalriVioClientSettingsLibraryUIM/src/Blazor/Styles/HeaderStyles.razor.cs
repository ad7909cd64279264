/*
 * Supplies the stylesheet for the application header as a Blazor component that emits one fixed
 * style element. The rules cover the sticky header bar, its title and version text, the icon
 * buttons with hover tooltips, and the language, user and notification dropdowns, plus an
 * online/offline connection button. A style element is not scoped, so the rules apply to every
 * matching element in the page while the component is rendered and stop applying when it is
 * removed. Stacking comes from z-index: the header is 100, tooltips and the notification panel are
 * 200, the click-away backdrop is 299, and the language and user dropdowns are 300.
 */
namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Takes no parameters, injects nothing and keeps no state, so every render produces the same
/// output. One instance anywhere in the layout styles all header markup on the page. Colors, radii,
/// shadows and transition timings come from CSS custom properties such as --neutral-200 and
/// --transition-fast. A var() that does not resolve makes its declaration invalid at computed time,
/// so that property falls back to its inherited or initial value. Some compact-header choices are
/// made here in CSS alone. The language selector has font-size 0, so its text nodes collapse and
/// only its 20px icon shows. The user menu hides .user-info, leaving just the 34px avatar.
/// </summary>
public class HeaderStyles : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Writes the render tree directly and produces a single markup frame. Sequence number 0 is the
    /// only sequence number used, and the content is a constant string. Blazor's diff therefore
    /// finds nothing to change when the component renders again. Header tooltips sit 32px below
    /// their button. They are centered with left 50% and translateX(-50%): on a 40px button the
    /// tooltip's middle lands at x = 20px whatever its width. A 5px bordered ::before triangle,
    /// raised 4px, forms the arrow pointing back at the button. Tooltips have pointer-events none,
    /// so hovering where one would appear does not keep it open.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The string goes in as raw markup, not encoded text, so the CSS reaches the browser
        // exactly as written. Hidden dropdowns keep their place in the layout. Opacity 0 with
        // visibility hidden makes them invisible and removes them from pointer hit-testing. The
        // move from translateY(-4px) to 0 gives a short slide-in when they are shown. The language
        // and notification panels open either with the .open class or when the pointer hovers
        // their wrapper. The user panel opens only through .open, which is why the full-screen
        // backdrop sits one level under it, at 299. The notification dot and the offline wifi icon
        // animate without end. The bell swings once per hover, taking 0.5s.
        __builder.AddMarkupContent(0, @"<style>
    /* ===== HEADER ===== */
.header {
  background: #fff;
  border-bottom: 1px solid var(--neutral-200);
  padding: 0 24px;
  flex-shrink: 0;
  position: sticky;
  top: 0;
  z-index: 100;
}
.header-top {
  display: flex;
  align-items: center;
  justify-content: space-between;
  height: 64px;
}
.header-title-group {
  display: flex;
  flex-direction: column;
  justify-content: center;
  gap: 2px;
  min-width: 0;
}
.header-title-group h1 {
  font-size: 18px;
  font-weight: 700;
  color: var(--neutral-900);
  letter-spacing: -0.02em;
  margin: 0;
  line-height: 1.3;
}
.header-title-group .subtitle {
  font-size: 13px;
  color: var(--neutral-500);
  margin: 0;
  line-height: 1.3;
}
.version-tag {
  display: inline;
  font-size: 13px;
  font-weight: 400;
  color: var(--neutral-400);
  background: none;
  padding: 0;
  border-radius: 0;
  vertical-align: baseline;
  letter-spacing: 0;
}
.update-link {
  font-size: 11px;
  font-weight: 600;
  color: var(--brand-primary-500);
  cursor: pointer;
  margin-left: 6px;
  vertical-align: middle;
  transition: color 150ms ease;
}
.update-link:hover { color: var(--brand-primary-700); text-decoration: underline; }

.header-actions {
  display: flex;
  align-items: center;
  gap: 2px;
}
.header-icon-btn {
  width: 40px;
  height: 40px;
  border-radius: 10px;
  display: flex;
  align-items: center;
  justify-content: center;
  color: var(--neutral-400);
  transition: background 150ms ease, color 150ms ease;
  position: relative;
  cursor: pointer;
  touch-action: manipulation;
}
.header-icon-btn:hover { background: var(--neutral-100); color: var(--neutral-600); }
.header-icon-btn svg { width: 20px; height: 20px; }

.header-divider {
  width: 1px;
  height: 20px;
  background: var(--neutral-200);
  margin: 0 6px;
}
.lang-selector {
  display: flex;
  align-items: center;
  justify-content: center;
  padding: 6px;
  border-radius: 10px;
  font-size: 0;
  color: var(--neutral-400);
  cursor: pointer;
  transition: background 150ms ease, color 150ms ease;
  height: 40px;
  width: 40px;
  border: none;
  background: none;
  touch-action: manipulation;
}
.lang-selector:hover { background: var(--neutral-100); color: var(--neutral-600); }
.lang-selector svg { width: 20px; height: 20px; }

.user-menu {
  display: flex;
  align-items: center;
  gap: 0;
  padding: 3px;
  border-radius: 50%;
  cursor: pointer;
  transition: box-shadow 150ms ease;
  margin-left: 2px;
  touch-action: manipulation;
}
.user-menu:hover { box-shadow: 0 0 0 3px var(--neutral-100); }
.user-menu .user-info { display: none; }
.user-avatar {
  width: 34px; height: 34px;
  border-radius: 50%;
  background: linear-gradient(135deg, var(--brand-accent-400), var(--brand-primary-400));
  display: flex; align-items: center; justify-content: center;
  color: #fff; font-size: 13px; font-weight: 600; flex-shrink: 0;
}
.user-info { line-height: 1.3; }
.user-name { font-size: 14px; font-weight: 600; color: var(--neutral-800); }
.user-email { font-size: 12px; color: var(--neutral-500); }

/* Header tooltips */
.header-icon-btn .header-tooltip {
  position: absolute;
  bottom: -32px;
  left: 50%;
  transform: translateX(-50%);
  background: var(--neutral-900);
  color: #fff;
  font-size: 12px;
  font-weight: 500;
  padding: 4px 10px;
  border-radius: var(--radius-sm);
  white-space: nowrap;
  pointer-events: none;
  opacity: 0;
  transition: opacity var(--transition-fast);
  z-index: 200;
}
.header-icon-btn .header-tooltip::before {
  content: '';
  position: absolute;
  top: -4px;
  left: 50%;
  transform: translateX(-50%);
  border-left: 5px solid transparent;
  border-right: 5px solid transparent;
  border-bottom: 5px solid var(--neutral-900);
}
.header-icon-btn:hover .header-tooltip { opacity: 1; }

/* Language Dropdown */
.lang-wrapper { position: relative; }
.lang-dropdown {
  position: absolute;
  top: calc(100% + 8px);
  right: 0;
  width: 160px;
  background: #fff;
  border-radius: var(--radius-lg);
  box-shadow: var(--shadow-lg);
  border: 1px solid var(--neutral-200);
  padding: 6px;
  opacity: 0;
  visibility: hidden;
  transform: translateY(-4px);
  transition: opacity var(--transition-fast), visibility var(--transition-fast), transform var(--transition-fast);
  z-index: 300;
}
.lang-dropdown.open { opacity: 1; visibility: visible; transform: translateY(0); }
.lang-wrapper:hover .lang-dropdown { opacity: 1; visibility: visible; transform: translateY(0); }
.lang-option {
  display: flex;
  align-items: center;
  gap: 10px;
  padding: 8px 12px;
  border-radius: var(--radius-sm);
  font-size: 14px;
  color: var(--neutral-700);
  cursor: pointer;
  transition: background var(--transition-fast);
  width: 100%;
  background: none;
  border: none;
  text-align: left;
  font-family: inherit;
}
.lang-option:hover { background: var(--neutral-50); }
.lang-option.active { background: var(--brand-accent-50); color: var(--brand-accent-600); font-weight: 500; }
.lang-option .lang-flag { font-size: 18px; line-height: 1; }

/* User Menu Dropdown */
.user-menu-wrapper { position: relative; }
.user-dropdown {
  position: absolute;
  top: calc(100% + 8px);
  right: 0;
  width: 240px;
  background: #fff;
  border-radius: var(--radius-lg);
  box-shadow: var(--shadow-lg);
  border: 1px solid var(--neutral-200);
  padding: 0;
  opacity: 0;
  visibility: hidden;
  transform: translateY(-4px);
  transition: opacity var(--transition-fast), visibility var(--transition-fast), transform var(--transition-fast);
  z-index: 300;
  overflow: hidden;
}
.user-dropdown.open { opacity: 1; visibility: visible; transform: translateY(0); }
/* Tıkla-aç/kapat: dropdown dışına basınca kapatan görünmez tam-ekran katman.
   z-index dropdown'ın (300) altında, diğer her şeyin üstünde. */
.dropdown-backdrop { position: fixed; inset: 0; z-index: 299; }
.user-dropdown-header {
  padding: 16px;
  border-bottom: 1px solid var(--neutral-100);
  display: flex;
  align-items: center;
  gap: 12px;
}
.user-dropdown-header .user-avatar { width: 40px; height: 40px; font-size: 15px; }
.user-dropdown-info .user-name { font-size: 14px; font-weight: 600; color: var(--neutral-900); }
.user-dropdown-info .user-email { font-size: 12px; color: var(--neutral-500); margin-top: 2px; }
.user-dropdown-links { padding: 6px; }
.user-dropdown-link {
  display: flex;
  align-items: center;
  gap: 10px;
  padding: 10px 12px;
  border-radius: var(--radius-sm);
  font-size: 14px;
  color: var(--neutral-700);
  cursor: pointer;
  transition: background var(--transition-fast);
  width: 100%;
  background: none;
  border: none;
  text-align: left;
  font-family: inherit;
}
.user-dropdown-link:hover { background: var(--neutral-50); }
.user-dropdown-link svg { width: 18px; height: 18px; color: var(--neutral-400); flex-shrink: 0; }
.user-dropdown-divider { height: 1px; background: var(--neutral-100); margin: 0; }
.user-dropdown-footer { padding: 6px; }
.user-dropdown-link.danger { color: var(--error-500); }
.user-dropdown-link.danger svg { color: var(--error-500); }
.user-dropdown-link.danger:hover { background: var(--error-50); }

/* page-title-row kept for backward compat but hidden — title now in header */
.page-title-row { display: none; }
.page-title-row .subtitle a {
  color: var(--brand-primary-500);
  font-weight: 600;
}
.page-title-row .subtitle a:hover { color: var(--brand-primary-600); }

/* Notification */
.notification-dot {
  position: absolute;
  top: 6px;
  right: 6px;
  width: 10px;
  height: 10px;
  background: var(--brand-accent-500);
  border: 2px solid #fff;
  border-radius: 50%;
  animation: notif-pulse 2s ease-in-out infinite;
}
@keyframes notif-pulse {
  0%, 100% { transform: scale(1); }
  50% { transform: scale(1.2); }
}
.notification-btn:hover svg {
  animation: bell-swing 0.5s ease-in-out;
}
@keyframes bell-swing {
  0% { transform: rotate(0); }
  15% { transform: rotate(12deg); }
  30% { transform: rotate(-10deg); }
  45% { transform: rotate(6deg); }
  60% { transform: rotate(-4deg); }
  75% { transform: rotate(2deg); }
  100% { transform: rotate(0); }
}

/* Notification Dropdown */
.notification-dropdown {
  position: absolute;
  top: calc(100% + 8px);
  right: 0;
  width: 340px;
  background: #fff;
  border: 1px solid var(--neutral-200);
  border-radius: 12px;
  box-shadow: 0 12px 24px -4px rgba(16,24,40,0.12), 0 4px 8px -2px rgba(16,24,40,0.06);
  z-index: 200;
  opacity: 0;
  visibility: hidden;
  transform: translateY(-4px);
  transition: opacity 200ms ease, visibility 200ms ease, transform 200ms ease;
  overflow: hidden;
}
.notification-dropdown.open,
.notification-wrapper:hover .notification-dropdown {
  opacity: 1;
  visibility: visible;
  transform: translateY(0);
}
.notif-header {
  padding: 16px;
  border-bottom: 1px solid var(--neutral-100);
  display: flex;
  align-items: center;
  justify-content: space-between;
}
.notif-header-title { font-size: 15px; font-weight: 700; color: var(--neutral-900); }
.notif-badge {
  font-size: 11px;
  font-weight: 600;
  padding: 2px 8px;
  border-radius: 10px;
  background: var(--brand-accent-50);
  color: var(--brand-accent-600);
}
.notif-list { max-height: 300px; overflow-y: auto; }
.notif-item {
  padding: 14px 16px;
  border-bottom: 1px solid var(--neutral-50);
  display: flex;
  gap: 12px;
  transition: background 150ms;
  cursor: pointer;
}
.notif-item:hover { background: var(--neutral-25); }
.notif-item:last-child { border-bottom: none; }
.notif-item.unread { background: var(--brand-accent-50); }
.notif-item.unread:hover { background: var(--brand-accent-100); }
.notif-icon {
  width: 36px;
  height: 36px;
  border-radius: 50%;
  display: flex;
  align-items: center;
  justify-content: center;
  flex-shrink: 0;
  font-size: 18px;
}
.notif-icon.update { background: linear-gradient(135deg, var(--brand-accent-50), var(--brand-accent-100)); color: var(--brand-accent-500); }
.notif-icon.credit { background: linear-gradient(135deg, var(--brand-primary-50), var(--brand-primary-100)); color: var(--brand-primary-500); }
.notif-icon.event { background: var(--success-50); color: var(--success-500); }
.notif-content { flex: 1; min-width: 0; }
.notif-text { font-size: 13px; color: var(--neutral-700); line-height: 1.4; }
.notif-text strong { font-weight: 600; color: var(--neutral-900); }
.notif-time { font-size: 12px; color: var(--neutral-400); margin-top: 4px; }

/* WiFi Status */
.wifi-status-wrapper { position: relative; display: flex; align-items: center; }
.wifi-btn.online { color: var(--success-500); }
.wifi-btn.online:hover { background: var(--success-50); color: var(--success-600); }
.wifi-btn.offline { color: var(--error-500); }
.wifi-btn.offline:hover { background: var(--error-50); color: var(--error-600); }
.wifi-btn.offline svg { animation: wifi-blink 2s ease-in-out infinite; }
@keyframes wifi-blink {
  0%, 100% { opacity: 1; }
  50% { opacity: 0.4; }
}

  </style>");
    }
}
