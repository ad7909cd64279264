/*
 * Injects one fixed stylesheet into the page so that the sidebar, header, dashboard cards, modals
 * and template-editor markup adapt to viewport width. The component keeps no state and takes no
 * parameters, and every render emits the same style block. The browser applies the rules to any
 * element on the page with matching classes. Several max-width media queries overlap, so at a
 * narrow width every matching block applies at once. Among those blocks, an !important
 * declaration, higher specificity or, for equal specificity, the later block decides each value.
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Holds no fields, parameters or lifecycle overrides, and the rules exist in the document only
/// while an instance of it is rendered. The selectors depend on classes set by other markup. Below
/// 769px the sidebar's !important 280px width beats the collapsed width from the earlier 768px
/// block. The sidebar is shifted fully off-screen to the left until it also carries mobile-open.
/// The !important zero left margin on .main-content also overrides both margins set in that earlier
/// block.
/// </summary>
public class ResponsiveStyles : ComponentBase
{
    /// <summary>
    /// Adds a single markup frame with sequence number 0 and has no branches, so every render
    /// yields the identical frame. At 900px wide, only the 1366px, 1199px and both 1023px blocks
    /// match. In that case .notification-dropdown is 300px wide at right -60px. The 1199px rules
    /// reach .main-content only when a preceding sibling .sidebar lacks the collapsed class.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        // The string is added as raw markup rather than escaped text, so a real style element
        // reaches the DOM. At 700px wide, both 768px blocks and the 1023px block match. For
        // .notification-dropdown, the first 768px block's !important width and right beat the
        // 1023px block's plain 300px and -60px. The later 768px block's !important left 12px,
        // right 12px and width auto then win, leaving a panel inset 12px each side at top 60px.
        // Metric card min-width is 75vw minus 24px (501px) at 700px, and 85vw minus 20px (320px)
        // at 400px.
        __builder.AddMarkupContent(0, "<style>\r\n" +
"   /* ===== TABS HORIZONTAL SCROLL ===== */\r\n" +
".settings-tabs {\r\n" +
"  overflow-x: auto;\r\n" +
"  overflow-y: hidden;\r\n" +
"  scrollbar-width: none;\r\n" +
"  -ms-overflow-style: none;\r\n" +
"  flex-wrap: nowrap;\r\n" +
"}\r\n" +
".settings-tabs::-webkit-scrollbar { display: none; }\r\n" +
".settings-tab {\r\n" +
"  white-space: nowrap;\r\n" +
"  flex-shrink: 0;\r\n" +
"}\r\n" +
"\r\n" +
"/* Mobile floating start button — hidden on desktop, shown via mobile media query */\r\n" +
".mobile-fab-start { display: none; }\r\n" +
"\r\n" +
"\r\n" +
"   /* ===== RESPONSIVE ===== */\r\n" +
"@media (max-width: 1366px) {\r\n" +
"  .dashboard-metrics { gap: 16px; }\r\n" +
"  .dash-metric-value { font-size: 26px; }\r\n" +
"  .product-cards { gap: 16px; }\r\n" +
"  .video-grid { gap: 16px; }\r\n" +
"}\r\n" +
"\r\n" +
"@media (max-width: 768px) {\r\n" +
"  /* Daralmis menu stilleri: esik koddaki IsCollapsed esigi (genislik en fazla 768) ile ayni (Deniz, 2026-11-03; onceden 1199px'ti\r\n" +
"     ve 769-1199 bandinda stil hazir ama tetikleyen yoktu). Genel .sidebar.collapsed kurallari SidebarStyles'ta; bu blok\r\n" +
"     dar ekran tekrari. */\r\n" +
"  .sidebar.collapsed { width: var(--sidebar-width-collapsed); }\r\n" +
"  .sidebar.collapsed .sidebar-logo-app-icon { display: none; }\r\n" +
"  .sidebar.collapsed .sidebar-logo-text { display: none; }\r\n" +
"  .sidebar.collapsed .sidebar-logo-icon-img { display: block; }\r\n" +
"  .sidebar.collapsed .sidebar-logo { padding: 12px; height: auto; gap: 8px; flex-direction: column; align-items: center; justify-content: center; }\r\n" +
"  .sidebar.collapsed .nav-item-text { display: none; }\r\n" +
"  .sidebar.collapsed .nav-section-label { display: none; }\r\n" +
"  .sidebar.collapsed .nav-item { justify-content: center; padding: 10px; border-left-width: 0; gap: 0; }\r\n" +
"  .sidebar.collapsed .nav-item-icon { margin: 0; }\r\n" +
"  .sidebar.collapsed .nav-badge { display: none; }\r\n" +
"  .sidebar.collapsed .trial-card { opacity: 0; max-height: 0; padding: 0; margin: 0; border: none; }\r\n" +
"  .sidebar.collapsed .update-card { opacity: 0; max-height: 0; padding: 0; margin: 0; border: none; }\r\n" +
"  .sidebar.collapsed .trial-action-divider { display: none; }\r\n" +
"  .sidebar.collapsed .btn-run-event .btn-label { display: none; }\r\n" +
"  .sidebar.collapsed .btn-run-event { width: 44px; height: 44px; border-radius: var(--radius-md); padding: 0; margin: 0 auto; position: relative; }\r\n" +
"  .sidebar.collapsed .sidebar-action-zone { align-items: center; }\r\n" +
"  .sidebar.collapsed { overflow: visible; }\r\n" +
"  .sidebar.collapsed .sidebar-nav { overflow: visible; }\r\n" +
"  .sidebar.collapsed .nav-item:hover .tooltip { opacity: 1; }\r\n" +
"  .sidebar.collapsed .btn-run-event:hover .action-tooltip { opacity: 1; }\r\n" +
"  .sidebar.collapsed .sidebar-toggle .toggle-hamburger { display: none !important; }\r\n" +
"  .sidebar.collapsed .sidebar-toggle .toggle-arrow { display: block !important; }\r\n" +
"\r\n" +
"  .main-content { margin-left: var(--sidebar-width-collapsed); }\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content { margin-left: var(--sidebar-width-expanded); }\r\n" +
"\r\n" +
"  .user-info { display: none; }\r\n" +
"\r\n" +
"  .notification-dropdown {\r\n" +
"    position: fixed !important;\r\n" +
"    right: 12px !important;\r\n" +
"    top: 60px !important;\r\n" +
"    width: min(340px, calc(100vw - 24px)) !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  .product-cards { grid-template-columns: 1fr; }\r\n" +
"  .video-grid .video-card { min-width: calc(50% - 12px); }\r\n" +
"}\r\n" +
"\r\n" +
"@media (max-width: 1199px) {\r\n" +
"  /* Sidebar açıkken: metric 2+1, product card dikey */\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .dashboard-metrics { grid-template-columns: 1fr 1fr; gap: 12px; }\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .dashboard-metrics .dash-metric:last-child { grid-column: 1 / -1; }\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .product-card { flex-direction: column !important; }\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .product-card-img {\r\n" +
"    width: 100% !important;\r\n" +
"    height: auto !important;\r\n" +
"    aspect-ratio: 1;\r\n" +
"    border-radius: var(--radius-lg) var(--radius-lg) 0 0 !important;\r\n" +
"  }\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .product-card-content {\r\n" +
"    border-left: 1px solid var(--neutral-200) !important;\r\n" +
"    border-radius: 0 0 var(--radius-lg) var(--radius-lg) !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Sidebar açıkken: Archive table yatay scroll */\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .archive-section {\r\n" +
"    overflow-x: auto;\r\n" +
"  }\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .archive-table {\r\n" +
"    min-width: 600px;\r\n" +
"  }\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .archive-table th,\r\n" +
"  .sidebar:not(.collapsed) ~ .main-content .archive-table td {\r\n" +
"    padding: 12px 10px;\r\n" +
"    font-size: 13px;\r\n" +
"  }\r\n" +
"}\r\n" +
"\r\n" +
"@media (max-width: 1023px) {\r\n" +
"  .header { padding: 0 16px; }\r\n" +
"  .section-content { padding: 16px; }\r\n" +
"  .dashboard-metrics { grid-template-columns: 1fr 1fr 1fr; gap: 12px; }\r\n" +
"  .dash-metric-value { font-size: 24px; }\r\n" +
"  .header-title-group h1 { font-size: 16px; }\r\n" +
"  .header-title-group .subtitle { font-size: 12px; }\r\n" +
"  .header-actions { gap: 2px; }\r\n" +
"  .notification-dropdown { width: 300px; right: -60px; }\r\n" +
"  .user-dropdown { right: -10px; }\r\n" +
"  .video-grid { gap: 12px; }\r\n" +
"  .video-grid .video-card { min-width: calc(50% - 6px); }\r\n" +
"}\r\n" +
"\r\n" +
"@media (max-width: 1023px) {\r\n" +
"  .info-banners { flex-direction: column; }\r\n" +
"}\r\n" +
"\r\n" +
"/* ================================================\r\n" +
"   MOBILE RESPONSIVE — 768px (Phone Landscape)\r\n" +
"   ================================================ */\r\n" +
"@media (max-width: 768px) {\r\n" +
"  /* Sidebar: hidden off-screen, slides in as overlay */\r\n" +
"  .sidebar {\r\n" +
"    width: 280px !important;\r\n" +
"    transform: translateX(-100%);\r\n" +
"    transition: transform 300ms cubic-bezier(0.4, 0, 0.2, 1);\r\n" +
"    z-index: 200;\r\n" +
"  }\r\n" +
"  .sidebar.mobile-open {\r\n" +
"    transform: translateX(0);\r\n" +
"    overflow-y: auto !important;\r\n" +
"    overflow-x: hidden !important;\r\n" +
"  }\r\n" +
"  .sidebar.mobile-open .sidebar-logo-app-icon { display: block !important; }\r\n" +
"  .sidebar.mobile-open .sidebar-logo-text { display: flex !important; }\r\n" +
"  .sidebar.mobile-open .sidebar-logo-icon-img { display: none !important; }\r\n" +
"  .sidebar.mobile-open .sidebar-logo { height: 64px !important; flex-direction: row !important; padding: 0 16px !important; align-items: center !important; justify-content: space-between !important; }\r\n" +
"  .sidebar.mobile-open .nav-item-text { display: block !important; }\r\n" +
"  .sidebar.mobile-open .nav-section-label { display: block !important; }\r\n" +
"  .sidebar.mobile-open .nav-item { justify-content: flex-start !important; padding: 10px 16px !important; gap: 12px !important; border-left-width: 3px !important; }\r\n" +
"  .sidebar.mobile-open .trial-card,\r\n" +
"  .sidebar.mobile-open .update-card { opacity: 1 !important; max-height: 200px !important; padding: 16px !important; }\r\n" +
"  .sidebar.mobile-open .trial-action-divider { display: none !important; }\r\n" +
"  .sidebar.mobile-open .btn-run-event {\r\n" +
"    width: 100% !important;\r\n" +
"    height: 44px !important;\r\n" +
"    border-radius: 12px !important;\r\n" +
"    font-size: 14px !important;\r\n" +
"  }\r\n" +
"  .sidebar.mobile-open .btn-run-event .btn-label { display: inline !important; }\r\n" +
"  .sidebar.mobile-open .nav-item:hover .tooltip { opacity: 0 !important; }\r\n" +
"  .sidebar.mobile-open .btn-run-event .play-icon { margin-right: 8px; }\r\n" +
"  .sidebar.mobile-open .sidebar-toggle { display: none; }\r\n" +
"\r\n" +
"  /* Main content: no left margin */\r\n" +
"  .main-content {\r\n" +
"    margin-left: 0 !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Mobile floating start button — bottom-left, opens Run-the-App modal */\r\n" +
"  .mobile-fab-start {\r\n" +
"    display: flex;\r\n" +
"    align-items: center;\r\n" +
"    justify-content: center;\r\n" +
"    position: fixed;\r\n" +
"    left: 16px;\r\n" +
"    bottom: 16px;\r\n" +
"    width: 56px;\r\n" +
"    height: 56px;\r\n" +
"    border-radius: 50%;\r\n" +
"    border: none;\r\n" +
"    color: var(--brand-on-accent, #fff);\r\n" +
"    background: var(--brand-accent-gradient);\r\n" +
"    box-shadow: 0 6px 18px rgb(var(--brand-accent-500-rgb) / 0.35);\r\n" +
"    z-index: 150;\r\n" +
"    cursor: pointer;\r\n" +
"    touch-action: manipulation;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Header — dark sidebar theme on mobile */\r\n" +
"  .mobile-menu-btn {\r\n" +
"    display: flex;\r\n" +
"    margin-right: 6px;\r\n" +
"    width: 38px;\r\n" +
"    height: 38px;\r\n" +
"    min-width: 38px;\r\n" +
"    border-radius: 10px;\r\n" +
"    background: rgba(255,255,255,0.12);\r\n" +
"    border: 1px solid rgba(255,255,255,0.18);\r\n" +
"    color: #fff;\r\n" +
"  }\r\n" +
"  .mobile-menu-btn:hover { opacity: 1; background: rgba(255,255,255,0.2); }\r\n" +
"  /* Mobile-only: remove the shimmer sweep on the menu button (desktop keeps it) */\r\n" +
"  .mobile-menu-btn::after { display: none !important; }\r\n" +
"  .header {\r\n" +
"    padding: 0 12px !important;\r\n" +
"    height: 56px;\r\n" +
"    background: linear-gradient(135deg, var(--brand-surface) 0%, var(--brand-surface-deep) 100%) !important;\r\n" +
"    border-bottom: 1px solid rgba(255,255,255,0.08) !important;\r\n" +
"  }\r\n" +
"  .header-top { gap: 2px; height: 56px; }\r\n" +
"  .header-title-group { flex: 1; min-width: 0; }\r\n" +
"  .header-title-group h1 {\r\n" +
"    font-size: 15px;\r\n" +
"    white-space: nowrap;\r\n" +
"    overflow: hidden;\r\n" +
"    text-overflow: ellipsis;\r\n" +
"    color: #fff !important;\r\n" +
"  }\r\n" +
"  .header-title-group .subtitle { font-size: 11px; color: rgba(255,255,255,0.55) !important; }\r\n" +
"  .version-tag { color: rgba(255,255,255,0.45) !important; }\r\n" +
"  .header-actions { gap: 2px; }\r\n" +
"  .header-divider { display: none !important; }\r\n" +
"  .header-icon-btn { width: 36px; height: 36px; color: rgba(255,255,255,0.7) !important; }\r\n" +
"  .header-icon-btn:hover { background: rgba(255,255,255,0.1) !important; color: #fff !important; }\r\n" +
"  .header-icon-btn svg { width: 18px; height: 18px; }\r\n" +
"  .notification-dot { border-color: var(--brand-surface-deep) !important; }\r\n" +
"  .lang-selector { padding: 4px; font-size: 0; width: 36px; height: 36px; color: rgba(255,255,255,0.7) !important; border-color: transparent !important; background: none !important; }\r\n" +
"  .lang-selector:hover { background: rgba(255,255,255,0.1) !important; border-color: transparent !important; color: #fff !important; }\r\n" +
"  .lang-selector svg { width: 18px; height: 18px; }\r\n" +
"  .user-menu { margin-left: 0; }\r\n" +
"  .user-avatar { width: 30px; height: 30px; font-size: 11px; }\r\n" +
"  .user-info .user-name { color: #fff !important; }\r\n" +
"  .user-info .user-email { color: rgba(255,255,255,0.5) !important; }\r\n" +
"  .user-dropdown-info .user-name { color: var(--neutral-900) !important; }\r\n" +
"  .user-dropdown-info .user-email { color: var(--neutral-500) !important; }\r\n" +
"\r\n" +
"  /* Notification dropdown: full width fixed */\r\n" +
"  .notification-dropdown {\r\n" +
"    position: fixed !important;\r\n" +
"    left: 12px !important;\r\n" +
"    right: 12px !important;\r\n" +
"    top: 60px !important;\r\n" +
"    width: auto !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* User dropdown */\r\n" +
"  .user-dropdown {\r\n" +
"    right: -4px !important;\r\n" +
"    min-width: 220px;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Section content */\r\n" +
"  .section-content { padding: 12px !important; }\r\n" +
"\r\n" +
"  /* Welcome Banner */\r\n" +
"  .welcome-banner {\r\n" +
"    padding: 16px 14px !important;\r\n" +
"    gap: 12px;\r\n" +
"    margin-bottom: 0;\r\n" +
"    flex-direction: column;\r\n" +
"    align-items: center;\r\n" +
"    text-align: center;\r\n" +
"  }\r\n" +
"  .welcome-left { align-items: center; }\r\n" +
"  .welcome-title { font-size: 17px; }\r\n" +
"  .welcome-desc { font-size: 13px; }\r\n" +
"  .welcome-actions {\r\n" +
"    width: 100%;\r\n" +
"    flex-direction: row;\r\n" +
"    gap: 8px;\r\n" +
"  }\r\n" +
"  .welcome-actions .btn {\r\n" +
"    flex: 1;\r\n" +
"    justify-content: center;\r\n" +
"    padding: 8px 10px;\r\n" +
"    font-size: 13px;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Info Banners */\r\n" +
"  .info-banners {\r\n" +
"    flex-direction: column !important;\r\n" +
"    gap: 10px !important;\r\n" +
"    margin-bottom: 16px;\r\n" +
"  }\r\n" +
"  .info-banner {\r\n" +
"    padding: 12px 14px !important;\r\n" +
"    gap: 12px;\r\n" +
"  }\r\n" +
"  .info-banner-icon {\r\n" +
"    width: 36px;\r\n" +
"    height: 36px;\r\n" +
"    min-width: 36px;\r\n" +
"  }\r\n" +
"  .info-banner-icon svg { width: 18px; height: 18px; }\r\n" +
"  .info-banner-title { font-size: 13px; }\r\n" +
"  .info-banner-sub { font-size: 11px; }\r\n" +
"  .info-banner-btn {\r\n" +
"    white-space: nowrap;\r\n" +
"    padding: 8px 14px;\r\n" +
"    font-size: 12px;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Metric Cards: horizontal scroll */\r\n" +
"  .dashboard-metrics {\r\n" +
"    display: flex !important;\r\n" +
"    gap: 10px !important;\r\n" +
"    margin-bottom: 16px;\r\n" +
"    overflow-x: auto;\r\n" +
"    scroll-snap-type: x mandatory;\r\n" +
"    scrollbar-width: none;\r\n" +
"    -ms-overflow-style: none;\r\n" +
"    padding-bottom: 2px;\r\n" +
"  }\r\n" +
"  .dashboard-metrics::-webkit-scrollbar { display: none; }\r\n" +
"  .dash-metric {\r\n" +
"    min-width: calc(75vw - 24px);\r\n" +
"    flex-shrink: 0;\r\n" +
"    scroll-snap-align: start;\r\n" +
"  }\r\n" +
"  .dash-metric-value { font-size: 28px; }\r\n" +
"  .dash-metric-icon { width: 40px; height: 40px; }\r\n" +
"  .dash-metric-icon svg { width: 20px; height: 20px; }\r\n" +
"\r\n" +
"  /* Product Cards — 2 column compact grid */\r\n" +
"  .product-cards {\r\n" +
"    grid-template-columns: 1fr 1fr !important;\r\n" +
"    gap: 12px;\r\n" +
"  }\r\n" +
"  .product-card {\r\n" +
"    flex-direction: column !important;\r\n" +
"  }\r\n" +
"  .product-card-img {\r\n" +
"    width: 100% !important;\r\n" +
"    height: auto !important;\r\n" +
"    aspect-ratio: 1;\r\n" +
"    border-radius: 12px 12px 0 0 !important;\r\n" +
"  }\r\n" +
"  .product-card-content { padding: 10px 12px; border-radius: 0 0 12px 12px !important; }\r\n" +
"  .product-card-desc { display: none !important; }\r\n" +
"  .product-card-title { font-size: 13px; }\r\n" +
"\r\n" +
"  /* Video Grid */\r\n" +
"  .video-grid { gap: 10px !important; }\r\n" +
"  .video-grid .video-card {\r\n" +
"    width: calc(80vw - 24px) !important;\r\n" +
"    min-width: calc(80vw - 24px) !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Section Headers */\r\n" +
"  .section-header { margin-bottom: 12px; margin-left: -16px; margin-right: -16px; padding: 0 16px 12px; }\r\n" +
"  .section-header-title { font-size: 15px; }\r\n" +
"  .section-header-sub { font-size: 12px; }\r\n" +
"\r\n" +
"  /* Dashboard Card */\r\n" +
"  .dashboard-card {\r\n" +
"    padding: 16px !important;\r\n" +
"    margin-bottom: 16px;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Video Modal: fullscreen */\r\n" +
"  .video-modal {\r\n" +
"    width: 100% !important;\r\n" +
"    max-width: 100% !important;\r\n" +
"    border-radius: 0 !important;\r\n" +
"    height: 100vh;\r\n" +
"  }\r\n" +
"  .video-modal-body { flex: 1; }\r\n" +
"  .video-modal-body iframe {\r\n" +
"    width: 100% !important;\r\n" +
"    height: 100% !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Run Event Modal: bottom sheet */\r\n" +
"  .run-event-modal-overlay.open {\r\n" +
"    align-items: flex-end !important;\r\n" +
"  }\r\n" +
"  .run-event-modal {\r\n" +
"    width: 100% !important;\r\n" +
"    max-width: 100% !important;\r\n" +
"    border-radius: 20px 20px 0 0 !important;\r\n" +
"    animation: slideUp 300ms ease !important;\r\n" +
"  }\r\n" +
"  @keyframes slideUp {\r\n" +
"    from { transform: translateY(100%); }\r\n" +
"    to { transform: translateY(0); }\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Wizard modal: mobile padding fix */\r\n" +
"  .wizard-step .modal-form { padding: 0 !important; }\r\n" +
"  .wizard-modal-body { max-height: 70vh; }\r\n" +
"  .modal-subtitle { font-size: 13px; }\r\n" +
"\r\n" +
"  /* Modals: bottom sheet on mobile */\r\n" +
"  .modal-overlay.open { align-items: flex-end !important; }\r\n" +
"  .modal-overlay .modal {\r\n" +
"    width: 100% !important;\r\n" +
"    max-width: 100% !important;\r\n" +
"    max-height: 55vh;\r\n" +
"    border-radius: 20px 20px 0 0 !important;\r\n" +
"    margin: 0;\r\n" +
"    animation: slideUp 300ms ease !important;\r\n" +
"  }\r\n" +
"  .modal::before {\r\n" +
"    content: '';\r\n" +
"    display: block;\r\n" +
"    width: 36px;\r\n" +
"    height: 4px;\r\n" +
"    background: var(--neutral-300);\r\n" +
"    border-radius: 2px;\r\n" +
"    margin: 8px auto 0;\r\n" +
"  }\r\n" +
"  .modal-header { padding: 12px 20px; }\r\n" +
"  .modal-title { font-size: 17px; }\r\n" +
"  .modal-subtitle { font-size: 12px; }\r\n" +
"  .modal-body { padding: 12px 20px; overflow-y: auto; max-height: 30vh; }\r\n" +
"  .modal-footer { padding: 12px 20px; }\r\n" +
"  .changelog-list li { font-size: 13px; gap: 10px; padding: 6px 0; }\r\n" +
"  .changelog-tag { font-size: 10px; width: 50px; }\r\n" +
"  .btn-update-modal, .btn-outline-modal { font-size: 13px; min-height: 36px; padding: 6px 14px; }\r\n" +
"\r\n" +
"  /* Twilio connect card: solda yazı, sağda butonlar alt alta */\r\n" +
"  .twilio-connect-buttons {\r\n" +
"    display: flex;\r\n" +
"    flex-direction: column;\r\n" +
"    gap: 6px;\r\n" +
"    flex-shrink: 0;\r\n" +
"  }\r\n" +
"  .twilio-connect-buttons .btn-twilio-connect-manual {\r\n" +
"    margin-left: 0 !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Template Editor: bottom bar fixed, panel çakışmasın */\r\n" +
"  .te-float-bottom {\r\n" +
"    position: fixed !important;\r\n" +
"    bottom: 0 !important;\r\n" +
"    left: 0 !important;\r\n" +
"    right: 0 !important;\r\n" +
"    transform: none !important;\r\n" +
"    z-index: 150;\r\n" +
"    padding-top: 0 !important;\r\n" +
"    padding-bottom: 0 !important;\r\n" +
"  }\r\n" +
"  .te-editor {\r\n" +
"    height: calc(100vh - 56px) !important;\r\n" +
"    padding-bottom: 56px;\r\n" +
"  }\r\n" +
"  .te-canvas-area {\r\n" +
"    padding-bottom: 64px !important;\r\n" +
"  }\r\n" +
"  .te-panel-float {\r\n" +
"    bottom: 44px !important;\r\n" +
"    max-height: 45vh;\r\n" +
"    transition: max-height 200ms ease;\r\n" +
"  }\r\n" +
"  .te-panel-float::before { display: none !important; }\r\n" +
"  .te-sheet-handle {\r\n" +
"    display: flex;\r\n" +
"    align-items: center;\r\n" +
"    justify-content: center;\r\n" +
"    height: 28px;\r\n" +
"    cursor: grab;\r\n" +
"    touch-action: none;\r\n" +
"    flex-shrink: 0;\r\n" +
"  }\r\n" +
"  .te-sheet-handle::after { content: none !important; display: none !important; }\r\n" +
"  .te-sheet-handle:active { cursor: grabbing; }\r\n" +
"\r\n" +
"  /* Top toolbar: kompakt, ortada */\r\n" +
"  .te-float-toolbar {\r\n" +
"    left: 50% !important;\r\n" +
"    right: auto !important;\r\n" +
"    transform: translateX(-50%) !important;\r\n" +
"    justify-content: center !important;\r\n" +
"    gap: 2px !important;\r\n" +
"    padding: 4px 8px !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  /* Option picker: horizontal scroll on mobile */\r\n" +
"  .pos-row {\r\n" +
"    overflow-x: auto;\r\n" +
"    scrollbar-width: none;\r\n" +
"    -webkit-overflow-scrolling: touch;\r\n" +
"  }\r\n" +
"  .pos-row::-webkit-scrollbar { display: none; }\r\n" +
"}\r\n" +
"\r\n" +
"/* ================================================\r\n" +
"   MOBILE RESPONSIVE — 480px (Phone Portrait)\r\n" +
"   ================================================ */\r\n" +
"@media (max-width: 480px) {\r\n" +
"  .header { padding: 0 10px !important; }\r\n" +
"  .header-title-group h1 { font-size: 14px; }\r\n" +
"  .section-content { padding: 10px !important; }\r\n" +
"\r\n" +
"  .welcome-banner { padding: 14px 12px !important; }\r\n" +
"  .welcome-title { font-size: 16px; }\r\n" +
"  .welcome-actions .btn { padding: 7px 6px; font-size: 12px; gap: 4px; }\r\n" +
"  .welcome-actions .btn svg { width: 14px; height: 14px; }\r\n" +
"\r\n" +
"  .dash-metric { min-width: calc(85vw - 20px); }\r\n" +
"  .dash-metric-value { font-size: 24px; }\r\n" +
"\r\n" +
"  .info-banner { flex-wrap: wrap; }\r\n" +
"  .info-banner-btn {\r\n" +
"    width: 100%;\r\n" +
"    text-align: center;\r\n" +
"    margin-top: 4px;\r\n" +
"  }\r\n" +
"\r\n" +
"  .video-grid .video-card {\r\n" +
"    width: calc(90vw - 20px) !important;\r\n" +
"    min-width: calc(90vw - 20px) !important;\r\n" +
"  }\r\n" +
"\r\n" +
"  .dashboard-card { padding: 12px !important; }\r\n" +
"  .section-header { margin-left: -12px !important; margin-right: -12px !important; padding: 0 12px 10px !important; }\r\n" +
"\r\n" +
"  /* Lang selector: match header-icon-btn size */\r\n" +
"  .lang-selector { width: 32px; height: 32px; }\r\n" +
"  .lang-selector svg { width: 16px; height: 16px; }\r\n" +
"  .header-icon-btn { width: 32px; height: 32px; }\r\n" +
"  .user-avatar { width: 28px; height: 28px; font-size: 10px; }\r\n" +
"\r\n" +
"}\r\n" +
"\r\n" +
"</style>");
    }
}
