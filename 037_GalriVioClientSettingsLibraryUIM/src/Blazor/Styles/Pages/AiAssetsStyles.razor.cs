/*
 * Renders one style element holding the stylesheet for the AI asset pages. It styles the gallery
 * cards, gallery folders, processing and face-detection overlays, the shared modal system, the
 * new-gallery and edit-gallery modals, the selectable grids, the AI creation modals and the
 * responsive breakpoints. The component has no parameters, fields or branching, so every render
 * emits the same markup. The rules only react to classes and attributes that other markup sets,
 * such as active, dragging, drag-over, loading, success, error, selected or data-drag-index; this
 * code never sets them. Colours, radii, shadows and transitions come from custom properties such
 * as --neutral-*, --brand-primary-* and --radius-*, which this stylesheet reads but never defines.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;

/// <summary>
/// A component whose only job is to inject the stylesheet. A style element inside the body applies
/// to the whole document, so while this component is rendered its rules reach any element carrying
/// a matching class, even outside the page that hosts it. When the component leaves the render
/// tree, its element is removed and the rules stop applying. Other components that use these class
/// names therefore depend on an instance being mounted somewhere on screen.
/// </summary>
public class AiAssetsStyles : ComponentBase
{
    /// <summary>
    /// The tree has a single markup frame and nothing varies between renders. A re-render therefore
    /// produces identical content, and Blazor's diff leaves the existing style element alone.
    /// Because the rules sit in one block, source order decides ties of equal specificity. For
    /// example, the max-width 600px query appears after the base .gallery-action-btn rule, so on a
    /// narrow phone the buttons shrink from 26px to 22px. Moving a block earlier would let the base
    /// rule win again. Several breakpoint blocks repeat selectors, and the later copy takes
    /// precedence where both match.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Markup content is written into the DOM as raw HTML, not encoded text, and 0 is its
        // sequence number within this tree. Inside the verbatim string, a doubled quote yields one
        // quote in the CSS, as in the select arrow's url(...) and the quoted words inside
        // comments. A single quote added during an edit would end the string early. As a worked
        // example, .gallery-grid uses auto-fill with minmax(200px, 1fr) and a 20px gap: an 860px
        // container fits floor((860+20)/220) = 4 columns, below 1023px the grid is forced to 3
        // columns, and at 768px and below it is forced to 2.
        __builder.AddMarkupContent(0, @"<style>

    /* ===== AI ASSETS PAGES ===== */
/* AI Face Swap, AI Effects, Background Removal, AI Video */

/* ===== SETTINGS CARD & FOOTER ===== */
.btn-coral {
  display: inline-flex; align-items: center; gap: 6px;
  padding: 9px 20px; border-radius: var(--radius-md);
  font-size: 14px; font-weight: 600; cursor: pointer;
  white-space: nowrap; min-height: 40px; font-family: inherit;
  background: var(--brand-accent-gradient); color: var(--brand-on-accent, #fff);
  border: none; transition: all 150ms ease;
  box-shadow: 0 1px 3px rgb(var(--brand-accent-500-rgb) / 0.25);
}
.btn-coral:hover { box-shadow: 0 4px 12px rgb(var(--brand-accent-500-rgb) / 0.35); transform: translateY(-1px); }

/* ===== AI ASSETS PAGE SPECIFIC ===== */
.ai-section { margin-bottom: 32px; }
.ai-section-header {
  display: flex; align-items: flex-start; gap: 20px; flex-wrap: wrap;
  margin-bottom: 24px;
}
.ai-section-header-text { flex: 1; min-width: 240px; }
.ai-section-header-text h2 { font-size: 20px; font-weight: 700; color: var(--neutral-900); margin-bottom: 4px; }
.ai-section-header-text p { font-size: 14px; color: var(--neutral-500); line-height: 1.5; }
.ai-section-header-actions { display: flex; gap: 10px; flex-shrink: 0; align-items: flex-start; }

/* Toggle Row */
/* Settings Section (label-left + cards-right layout) */

/* Gallery Grid */
.gallery-grid-wrapper { position: relative; }
.gallery-grid-dropzone {
  display: none; position: absolute; inset: 0; z-index: 10;
  background: rgb(var(--brand-primary-500-rgb) / 0.08); border: 2px dashed var(--brand-primary-400);
  border-radius: var(--radius-lg); align-items: center; justify-content: center;
  pointer-events: none;
}
.gallery-grid-dropzone.active { display: flex; }
.gallery-grid-dropzone-inner {
  display: flex; flex-direction: column; align-items: center; gap: 8px;
  padding: 24px; background: rgba(255,255,255,0.95); border-radius: 12px;
  box-shadow: var(--shadow-md);
}
.gallery-grid-dropzone-inner svg { width: 32px; height: 32px; color: var(--brand-primary-500); }
.gallery-grid-dropzone-inner span { font-size: 14px; font-weight: 600; color: var(--brand-primary-600); }
.gallery-grid {
  display: grid; grid-template-columns: repeat(auto-fill, minmax(200px, 1fr)); gap: 20px;
  align-items: start;
}
.gallery-upload-card {
  border: 2px dashed var(--neutral-300) !important; background: var(--neutral-50) !important;
  padding: 0 !important; cursor: pointer; transition: all 150ms ease;
  height: 100%; display: flex;
}
.gallery-upload-card:hover {
  border-color: var(--brand-primary-400) !important; background: var(--brand-primary-50) !important;
  transform: translateY(-2px); box-shadow: var(--shadow-md);
}
.gallery-upload-card:hover .gallery-upload-title,
.gallery-upload-card.drag-hover .gallery-upload-title { color: var(--brand-primary-600); }
.gallery-upload-card:hover svg,
.gallery-upload-card.drag-hover svg { color: var(--brand-primary-500); }
.gallery-upload-card.drag-hover {
  border-color: var(--brand-primary-500) !important; background: var(--brand-primary-50) !important;
}
.gallery-upload-area {
  display: flex; flex-direction: column; align-items: center; justify-content: center;
  gap: 8px; padding: 24px; height: 100%; min-height: 200px;
  /* Card display:flex (row) — area'yı tüm genişliğe yay ki içerik yatayda gerçekten ortalansın
     (yoksa flex-item content-width kadar kalıp sola yaslanıyor). */
  flex: 1 1 auto; width: 100%; box-sizing: border-box;
}
.gallery-upload-area svg { width: 32px; height: 32px; color: var(--neutral-400); transition: color 150ms ease; }
.gallery-upload-title { font-size: 14px; font-weight: 600; color: var(--neutral-600); transition: color 150ms ease; }
.gallery-upload-hint { font-size: 12px; color: var(--neutral-400); text-align: center; line-height: 1.4; }

/* Card entrance animation */
@keyframes cardReveal {
  0% { opacity: 0; transform: translateY(12px) scale(0.97); }
  100% { opacity: 1; transform: translateY(0) scale(1); }
}
.gallery-card.card-reveal {
  animation: cardReveal 0.2s ease-out both;
}

/* Card processing states */
.gallery-card-processing { pointer-events: none; }
.gallery-card-processing .gallery-card-image { min-height: 180px; background: var(--neutral-100); }
.card-process-overlay {
  position: absolute; inset: 0; z-index: 3;
  display: flex; flex-direction: column; align-items: center; justify-content: center; gap: 10px;
  background: rgba(255,255,255,0.85); backdrop-filter: blur(2px);
  border-radius: var(--radius-md); transition: background 300ms ease;
}
.card-process-spinner {
  width: 28px; height: 28px; border: 3px solid var(--neutral-200);
  border-top-color: var(--brand-primary-500); border-radius: 50%;
  animation: spin 700ms linear infinite;
}
.card-process-label {
  font-size: 12px; font-weight: 600; color: var(--neutral-600);
  transition: color 200ms ease;
}

/* Scanning animation */
.card-process-overlay.scanning::before {
  content: ''; position: absolute; top: 0; left: 0; right: 0; height: 3px;
  background: linear-gradient(90deg, transparent, var(--brand-primary-500), transparent);
  animation: scanLine 1.2s ease infinite;
}
@keyframes scanLine {
  0% { top: 0; opacity: 1; }
  100% { top: 100%; opacity: 0.3; }
}

/* Success state */
.card-process-overlay.success { background: rgba(255,255,255,0.7); }
.card-process-overlay.success .card-process-spinner {
  border-color: var(--success-500); border-top-color: var(--success-500);
  animation: none; width: 28px; height: 28px;
  background: var(--success-500); position: relative;
}
.card-process-overlay.success .card-process-spinner::after {
  content: ''; position: absolute; top: 7px; left: 5px;
  width: 16px; height: 9px; border-left: 2.5px solid #fff; border-bottom: 2.5px solid #fff;
  transform: rotate(-45deg);
}
.card-process-overlay.success .card-process-label { color: var(--success-500); }

/* Error state */
.card-process-overlay.error { background: rgba(254,243,242,0.9); }
.card-process-overlay.error .card-process-spinner {
  border-color: var(--error-500); border-top-color: var(--error-500);
  animation: none; width: 28px; height: 28px;
  background: var(--error-500); position: relative; border-radius: 50%;
}
.card-process-overlay.error .card-process-spinner::before,
.card-process-overlay.error .card-process-spinner::after {
  content: ''; position: absolute; top: 50%; left: 50%;
  width: 14px; height: 2.5px; background: #fff; border-radius: 2px;
}
.card-process-overlay.error .card-process-spinner::before { transform: translate(-50%, -50%) rotate(45deg); }
.card-process-overlay.error .card-process-spinner::after { transform: translate(-50%, -50%) rotate(-45deg); }
.card-process-overlay.error .card-process-label { color: var(--error-500); }
.gallery-card {
  border: 1px solid var(--neutral-200); border-radius: var(--radius-lg);
  padding: 10px; background: #fff; transition: all var(--transition-fast);
  user-select: none; -webkit-user-select: none; touch-action: none;
}
.gallery-card:hover { box-shadow: var(--shadow-md); }
.gallery-card-image {
  position: relative; border-radius: var(--radius-md); overflow: visible;
  -webkit-user-drag: none; user-drag: none; user-select: none;
}
.gallery-card-image * { -webkit-user-drag: none; user-drag: none; }
.gallery-card-image img { width: 100%; aspect-ratio: 2/3; object-fit: cover; display: block; pointer-events: none; border-radius: var(--radius-md); -webkit-user-drag: none; user-select: none; }
.gallery-card-video { position: relative; border-radius: var(--radius-md); }
.gallery-card-video > img {
  width: 100%; aspect-ratio: 2/3; object-fit: cover; display: block;
  pointer-events: none; -webkit-user-drag: none; user-select: none;
  border-radius: var(--radius-md);
}
.gallery-card-video > video {
  position: absolute; inset: 0; width: 100%; height: 100%;
  object-fit: cover; pointer-events: none; z-index: 1;
  border-radius: var(--radius-md);
}
.gallery-card-video > .video-loader {
  position: absolute; inset: 0; z-index: 2; display: none;
  align-items: center; justify-content: center;
  background: rgba(0,0,0,0.3); border-radius: var(--radius-md);
}
.gallery-card-video > .video-loader::after {
  content: ''; width: 24px; height: 24px;
  border: 3px solid rgba(255,255,255,0.3); border-top-color: #fff;
  border-radius: 50%; animation: spin 600ms linear infinite;
}
.gallery-card-video.loading > .video-loader { display: flex; }
.selectable-grid-cover.gallery-card-video > img { width: 100%; height: 100%; aspect-ratio: auto; }
/* Play icon */
.video-play-icon {
  position: absolute; inset: 0; display: flex; align-items: center; justify-content: center;
  pointer-events: none; z-index: 2;
  transition: opacity 150ms ease;
}
.video-play-icon svg { filter: drop-shadow(0 2px 4px rgba(0,0,0,0.4)); opacity: 0.9; }
.gallery-card-image .face-box { pointer-events: auto; cursor: pointer; }
/* Action buttons — individual pills (matches AI Effects) */
.gallery-card-actions {
  position: absolute; top: 6px; right: 6px;
  display: flex; gap: 4px;
  z-index: 3;
}
.gallery-card-badge {
  position: absolute; top: 6px; left: 6px; z-index: 3;
  display: inline-flex; align-items: center; justify-content: center;
  width: 26px; height: 26px; border-radius: 7px;
  color: #fff; background: rgba(20,18,40,0.78); backdrop-filter: blur(8px);
  -webkit-backdrop-filter: blur(8px);
  box-shadow: 0 2px 8px rgba(0,0,0,0.18);
  pointer-events: none;
}
.gallery-card-badge svg { width: 13px; height: 13px; }
.gallery-action-btn {
  position: relative;
  width: 26px; height: 26px; border-radius: 7px;
  display: flex; align-items: center; justify-content: center;
  border: none; cursor: pointer;
  background: rgba(255,255,255,0.88); backdrop-filter: blur(8px);
  -webkit-backdrop-filter: blur(8px);
  color: var(--neutral-400);
  box-shadow: 0 2px 8px rgba(0,0,0,0.18), 0 0 0 0.5px rgba(0,0,0,0.08);
  transition: all 150ms ease;
}
.gallery-action-btn:hover { background: rgba(255,255,255,0.95); }
.gallery-action-btn.move { cursor: grab; user-select: none; -webkit-user-select: none; touch-action: none; }
.gallery-action-btn.move:hover { color: var(--brand-primary-500); }
.gallery-action-btn.edit:hover { color: var(--brand-primary-500); }
.gallery-action-btn.clone:hover { color: var(--brand-primary-500); }
.gallery-action-btn.delete:hover { color: var(--error-500); }
.gallery-action-btn.remove:hover { color: var(--error-500); }
.gallery-action-btn svg { width: 13px; height: 13px; }
/* Divider between action groups */
.gallery-action-btn.remove { margin-left: 1px; border-left: 1px solid rgba(0,0,0,0.06); }
/* Tooltips */
.gallery-action-btn::after {
  content: attr(data-tooltip);
  position: absolute; top: calc(100% + 6px); left: 50%; transform: translateX(-50%) translateY(2px);
  padding: 4px 8px; border-radius: 6px;
  background: var(--neutral-900); color: #fff;
  font-size: 10px; font-weight: 500; white-space: nowrap; letter-spacing: 0.01em;
  opacity: 0; pointer-events: none;
  transition: all 120ms ease; z-index: 20;
}
.gallery-action-btn::before {
  content: '';
  position: absolute; top: calc(100% + 2px); left: 50%; transform: translateX(-50%);
  border: 4px solid transparent; border-bottom-color: var(--neutral-900);
  opacity: 0; pointer-events: none;
  transition: all 120ms ease; z-index: 20;
}
.gallery-action-btn:hover::after { opacity: 1; transform: translateX(-50%) translateY(0); }
.gallery-action-btn:hover::before { opacity: 1; }
@media (hover: none) {
  .gallery-action-btn::after, .gallery-action-btn::before { display: none; }
}

/* Favorite heart */
.gallery-card-fav {
  position: absolute; bottom: 6px; right: 6px; width: 28px; height: 28px;
  border-radius: 50%; border: none; cursor: pointer;
  background: rgba(255,255,255,0.88); backdrop-filter: blur(8px);
  -webkit-backdrop-filter: blur(8px);
  display: flex; align-items: center; justify-content: center;
  box-shadow: 0 1px 4px rgba(0,0,0,0.10), 0 0 0 0.5px rgba(0,0,0,0.04);
  transition: all 150ms ease;
  color: var(--neutral-400); z-index: 3;
}
.gallery-card-fav:hover { background: rgba(255,255,255,0.95); color: var(--brand-accent-500); transform: scale(1.08); }
.gallery-card-fav.active { color: var(--brand-accent-500); }
.gallery-card-fav.active svg { fill: var(--brand-accent-500); }
.gallery-card-fav svg { width: 14px; height: 14px; transition: all 150ms ease; }
/* Heart animations */
@keyframes heartPop {
  0% { transform: scale(1); }
  15% { transform: scale(1.3); }
  30% { transform: scale(0.95); }
  45% { transform: scale(1.15); }
  100% { transform: scale(1); }
}
@keyframes heartShrink {
  0% { transform: scale(1); }
  50% { transform: scale(0.6); }
  100% { transform: scale(1); }
}
.gallery-card-fav.anim-add svg { animation: heartPop 500ms cubic-bezier(0.175, 0.885, 0.32, 1.275); }
.gallery-card-fav.anim-remove svg { animation: heartShrink 300ms ease; }

.gallery-card-input {
  display: flex; align-items: center;
  margin-top: 10px; padding: 10px 12px;
  border: 1px solid var(--neutral-200); border-radius: var(--radius-md);
  background: #fff;
}
.gallery-card-input input {
  border: none; outline: none; font-size: 14px; font-weight: 400;
  color: var(--neutral-900); width: 100%; background: transparent; font-family: inherit;
  user-select: none; -webkit-user-select: none;
}
.gallery-card-input input:focus { color: var(--neutral-900); user-select: text; -webkit-user-select: text; }

/* Drag & Drop */
.gallery-card[data-drag-index] { cursor: grab; }
.gallery-card[data-drag-index]:active { cursor: grabbing; }
.gallery-card.dragging { opacity: 0.35; box-shadow: none; transition: all 150ms ease; }
.gallery-card.drag-over { border-color: var(--brand-primary-400); box-shadow: 0 0 0 2px rgb(var(--brand-primary-500-rgb) / 0.2); }
.gallery-grid.drag-active .gallery-card:not(.dragging) { transition: transform 0.2s ease; }

/* Count Badge */
.count-badge {
  display: inline-flex; align-items: center; justify-content: center;
  min-width: 24px; height: 22px; padding: 0 8px;
  border-radius: 11px; background: var(--brand-primary-100); color: var(--brand-primary-700);
  font-size: 12px; font-weight: 700; margin-left: 8px;
  vertical-align: middle; position: relative; top: -2px;
  line-height: 1;
}

/* Gallery Folders */
.gallery-folders-grid {
  display: grid; grid-template-columns: repeat(auto-fill, minmax(180px, 1fr)); gap: 16px;
  margin-bottom: 0;
}
.gallery-folder {
  border: 1px solid var(--neutral-200); border-radius: var(--radius-lg);
  padding: 8px; background: #fff; cursor: pointer;
  transition: all var(--transition-fast); position: relative;
  user-select: none; -webkit-user-select: none; touch-action: none;
}
.gallery-folder:hover { transform: translateY(-2px); box-shadow: var(--shadow-md); }
.gallery-folder.selected { border-color: var(--brand-primary-500); box-shadow: 0 0 0 2px rgb(var(--brand-primary-500-rgb) / 0.15); }
.gallery-folder-cover {
  position: relative; border-radius: var(--radius-md); overflow: visible;
  aspect-ratio: 2 / 3; background: var(--neutral-100);
  display: flex; align-items: center; justify-content: center;
}
.gallery-folder-cover > img { border-radius: var(--radius-md); }
.gallery-folder-cover .folder-mosaic { border-radius: var(--radius-md); overflow: hidden; }
.gallery-folder-cover > img { width: 100%; height: 100%; object-fit: cover; position: absolute; inset: 0; }
/* Cover img/svg: native image-drag'i kapat ki pointer event karta gitsin → kartın her yerinden sürüklenebilsin
   (masonry .gallery-card-image img ile aynı; sadece move butonuna bağımlılığı kaldırır, görsel değişmez). */
.gallery-folder-cover img { pointer-events: none; -webkit-user-drag: none; user-drag: none; user-select: none; }
.gallery-folder-cover .folder-mosaic {
  display: grid; grid-template-columns: 1fr 1fr; gap: 2px;
  width: 100%; height: 100%; position: absolute; inset: 0;
}
.gallery-folder-cover .folder-mosaic img { width: 100%; height: 100%; object-fit: cover; border-radius: 0; }
.gallery-folder-cover .folder-placeholder {
  width: 32px; height: 32px; color: var(--neutral-300);
}
.gallery-folder-info {
  display: flex; align-items: center; justify-content: space-between;
  padding: 10px 4px 4px; min-width: 0;
}
.gallery-folder-name {
  font-size: 14px; font-weight: 600; color: var(--neutral-800);
  white-space: nowrap; overflow: hidden; text-overflow: ellipsis;
  display: block; max-width: 100%;
}
.gallery-folder-count {
  position: absolute; top: 6px; left: 6px; z-index: 2;
  display: flex; align-items: center; justify-content: center;
  min-width: 24px; height: 24px; padding: 0 7px;
  border-radius: 6px; background: rgba(255,255,255,0.92); backdrop-filter: blur(4px);
  font-size: 11px; font-weight: 700; color: var(--neutral-700);
  box-shadow: var(--shadow-xs); line-height: 1;
}
.gallery-folder-actions {
  position: absolute; top: 6px; right: 6px; z-index: 3;
  display: flex; gap: 4px;
}
.gallery-folder-actions .gallery-action-btn {
  width: 26px; height: 26px; border-radius: 7px;
  padding: 0;
}
.gallery-folder-actions .gallery-action-btn svg { width: 13px; height: 13px; display: block; }
.gallery-folder.selected .gallery-folder-name { color: var(--brand-primary-700); }
/* Gallery folder drag */
.gallery-folder[data-drag-index] { cursor: grab; }
.gallery-folder.dragging { opacity: 0.4; transform: scale(0.95); }
.gallery-folder.drag-over { border-color: var(--brand-primary-400); box-shadow: 0 0 0 2px rgb(var(--brand-primary-500-rgb) / 0.2); }
/* Add Gallery Card */
.gallery-folder.add-folder {
  border-style: dashed; border-color: var(--neutral-300); background: var(--neutral-25);
  display: flex; flex-direction: column;
}
.gallery-folder.add-folder:hover { border-color: var(--brand-primary-400); background: var(--brand-primary-50); }
.gallery-folder.add-folder .gallery-folder-cover {
  background: transparent; color: var(--neutral-400); flex-direction: column; gap: 6px;
  flex: 1; aspect-ratio: auto;
}
.gallery-folder.add-folder:hover .gallery-folder-cover { color: var(--brand-primary-500); }
.gallery-folder.add-folder .gallery-folder-cover svg { width: 28px; height: 28px; }
.gallery-folder.add-folder .gallery-folder-cover span { font-size: 13px; font-weight: 500; }

/* Face Detect Legend */
.face-detect-legend {
  display: flex; align-items: center; gap: 20px; flex-wrap: wrap;
  padding: 12px 16px; margin-bottom: 20px;
  background: var(--neutral-50); border: 1px solid var(--neutral-200);
  border-radius: var(--radius-md);
}
.face-detect-legend-item {
  display: flex; align-items: center; gap: 6px;
  font-size: 13px; font-weight: 600; color: var(--neutral-700);
}
.face-detect-legend-swatch {
  width: 14px; height: 14px; border-radius: 3px; border: 2px solid;
}
.face-detect-legend-swatch.enabled { border-color: #12B76A; background: rgba(18,183,106,0.1); }
.face-detect-legend-swatch.disabled { border-color: #F04438; background: rgba(240,68,56,0.1); }
.face-detect-legend-desc {
  font-size: 13px; font-weight: 400; color: var(--neutral-500);
  margin-left: auto;
}

/* Face Detect Boxes */
.face-box {
  position: absolute; border: 3px solid #12B76A; border-radius: 4px;
  cursor: pointer; transition: all var(--transition-fast);
  z-index: 1;
}
.face-box::after {
  content: ''; position: absolute; inset: 0;
  background: rgba(18,183,106,0.08); border-radius: 2px;
  transition: background var(--transition-fast);
}
.face-box.disabled { border-color: #F04438; }
.face-box.disabled::after { background: rgba(240,68,56,0.12); }
.face-box:hover { transform: scale(1.02); }

/* ===== MODAL SYSTEM (shared) ===== */
.modal-overlay {
  display: none; position: fixed; inset: 0; z-index: 1000;
  background: rgba(16, 24, 40, 0.55); backdrop-filter: blur(4px);
  align-items: center; justify-content: center;
}
.modal-overlay.open { display: flex; }
.modal {
  background: white; border-radius: 16px;
  box-shadow: 0 24px 48px -12px rgba(16, 24, 40, 0.25);
  width: 90%; max-width: 520px; display: flex; flex-direction: column;
  overflow: hidden; animation: modalIn 200ms ease; max-height: 90vh;
}
@keyframes modalIn {
  from { opacity: 0; transform: translateY(16px) scale(0.98); }
  to { opacity: 1; transform: translateY(0) scale(1); }
}
.modal-header {
  display: flex; align-items: flex-start; justify-content: space-between;
  padding: 24px; border-bottom: 1px solid var(--neutral-200);
}
.modal-header-left { flex: 1; }
.modal-title { font-size: 20px; font-weight: 700; color: var(--neutral-900); margin-bottom: 4px; }
.modal-subtitle { font-size: 14px; color: var(--neutral-500); }
.modal-close {
  width: 36px; height: 36px; border-radius: var(--radius-md);
  border: 1px solid var(--neutral-200); background: white; color: var(--neutral-500);
  cursor: pointer; display: flex; align-items: center; justify-content: center;
  transition: all 150ms ease; flex-shrink: 0;
}
.modal-close:hover { background: var(--neutral-50); color: var(--neutral-700); border-color: var(--neutral-300); }
.modal-body { padding: 24px; overflow-y: auto; max-height: 60vh; }
.modal-footer {
  display: flex; align-items: center; justify-content: flex-end; gap: 12px;
  padding: 16px 24px; border-top: 1px solid var(--neutral-200); background: var(--neutral-25);
}
.modal-form { display: flex; flex-direction: column; gap: 20px; }
.modal-form .form-group { display: flex; flex-direction: column; gap: 6px; }
.modal-form .form-input {
  width: 100%; padding: 10px 14px; border: 1px solid var(--neutral-300);
  border-radius: var(--radius-md); font-size: 14px; font-family: inherit;
  color: var(--neutral-800); background: #fff; min-height: 44px;
  outline: none; transition: all 150ms ease;
}
.modal-form .form-input:focus { border-color: var(--brand-accent-500); box-shadow: 0 0 0 3px rgb(var(--brand-accent-500-rgb) / 0.1); }
.modal-form .form-input::placeholder { color: var(--neutral-400); }
.modal-form .form-label .required { color: var(--brand-accent-500); }

/* New Gallery Modal — custom parts */

/* Step 1: Option Cards */
.newgallery-options { display: grid; grid-template-columns: 1fr 1fr; gap: 12px; }
.newgallery-option {
  display: flex; flex-direction: column; align-items: center; gap: 12px;
  padding: 24px 16px; border: 2px solid var(--neutral-200); border-radius: 12px;
  cursor: pointer; transition: all 150ms ease; background: #fff; text-align: center;
}
.newgallery-option:hover { border-color: var(--brand-primary-300); background: var(--brand-primary-50); }
.newgallery-option-icon {
  width: 48px; height: 48px; border-radius: 12px; display: flex;
  align-items: center; justify-content: center;
  background: var(--brand-primary-50); color: var(--brand-primary-500);
}
.newgallery-option-icon svg { width: 24px; height: 24px; }
.newgallery-option-title { font-size: 14px; font-weight: 600; color: var(--neutral-900); }
.newgallery-option-desc { font-size: 12px; color: var(--neutral-500); line-height: 1.4; }

/* Step 2: Create New form — uses .modal-form classes */

/* Cover upload */
.newgallery-cover-upload {
  display: flex; align-items: center; gap: 16px;
}
.newgallery-cover-preview {
  width: 60px; aspect-ratio: 2 / 3; border-radius: 8px; overflow: hidden;
  border: 2px dashed var(--neutral-300); background: var(--neutral-50);
  display: flex; align-items: center; justify-content: center;
  color: var(--neutral-400); flex-shrink: 0; position: relative; cursor: pointer;
}
.newgallery-cover-preview.has-image { border-style: solid; border-color: var(--neutral-200); }
.newgallery-cover-preview img { width: 100%; height: 100%; object-fit: cover; position: absolute; inset: 0; }
.newgallery-cover-preview svg { width: 20px; height: 20px; }
.newgallery-cover-info { flex: 1; }
.newgallery-cover-info .cover-label { font-size: 13px; font-weight: 500; color: var(--neutral-700); }
.newgallery-cover-info .cover-hint { font-size: 12px; color: var(--neutral-400); margin-top: 2px; }

/* Bulk upload dropzone */
.newgallery-dropzone {
  border: 2px dashed var(--neutral-300); border-radius: 12px;
  padding: 32px 24px; text-align: center; cursor: pointer;
  transition: all 150ms ease; background: var(--neutral-25);
}
.newgallery-dropzone:hover, .newgallery-dropzone.dragover,
body.dragging-files .newgallery-dropzone { border-color: var(--brand-primary-400); background: var(--brand-primary-50); }
.newgallery-dropzone-icon {
  width: 44px; height: 44px; border-radius: 10px; margin: 0 auto 12px;
  display: flex; align-items: center; justify-content: center;
  background: var(--brand-primary-50); color: var(--brand-primary-500);
}
.newgallery-dropzone-icon svg { width: 22px; height: 22px; }
.newgallery-dropzone-text { font-size: 14px; color: var(--neutral-600); font-weight: 500; }
.newgallery-dropzone-text span { color: var(--brand-primary-500); }
.newgallery-dropzone-hint { font-size: 12px; color: var(--neutral-400); margin-top: 4px; }

/* Upload file list */
.newgallery-files { display: flex; flex-wrap: wrap; gap: 8px; margin-top: 12px; }
.newgallery-file-thumb {
  width: 56px; aspect-ratio: 2 / 3; border-radius: 8px; overflow: hidden;
  border: 1px solid var(--neutral-200); position: relative; background: var(--neutral-100);
}
.newgallery-file-thumb img { width: 100%; height: 100%; object-fit: cover; display: none; }
.newgallery-file-thumb img.loaded { display: block; }
.newgallery-file-thumb .remove-thumb {
  position: absolute; top: 2px; right: 2px; width: 18px; height: 18px;
  border-radius: 50%; background: rgba(0,0,0,0.6); color: #fff;
  display: flex; align-items: center; justify-content: center;
  cursor: pointer; border: none; font-size: 10px; line-height: 1;
  opacity: 0; transition: opacity 150ms ease;
}
.newgallery-file-thumb:hover .remove-thumb { opacity: 1; }
.newgallery-file-count { font-size: 12px; color: var(--neutral-500); margin-top: 4px; }

/* Upload progress */
.newgallery-file-thumb .thumb-progress {
  position: absolute; bottom: 0; left: 0; right: 0; height: 3px;
  background: var(--neutral-200); border-radius: 0 0 6px 6px; overflow: hidden;
}
.newgallery-file-thumb .thumb-progress-bar {
  height: 100%; background: var(--brand-primary-500); border-radius: 0 0 6px 6px;
  width: 0; transition: width 300ms ease;
}
.newgallery-file-thumb.uploading { opacity: 0.7; }
.newgallery-file-thumb.uploading img { filter: brightness(0.8); }
.newgallery-file-thumb .thumb-check {
  position: absolute; top: 50%; left: 50%; transform: translate(-50%, -50%);
  width: 20px; height: 20px; border-radius: 50%; background: var(--success-500);
  display: none; align-items: center; justify-content: center;
  animation: thumbCheckIn 300ms ease;
}
.newgallery-file-thumb.uploaded .thumb-check { display: flex; }
.newgallery-file-thumb.uploaded .thumb-progress { display: none; }
@keyframes thumbCheckIn { from { transform: translate(-50%, -50%) scale(0); } to { transform: translate(-50%, -50%) scale(1); } }

/* Thumb face detection states */
.newgallery-file-thumb .thumb-face-overlay {
  position: absolute; inset: 0; display: flex; flex-direction: column;
  align-items: center; justify-content: center; gap: 4px;
  background: rgba(255,255,255,0.85); backdrop-filter: blur(2px);
}
.newgallery-file-thumb .thumb-face-spinner {
  width: 16px; height: 16px; border: 2px solid var(--neutral-200);
  border-top-color: var(--brand-primary-500); border-radius: 50%;
  animation: spin 700ms linear infinite; position: relative;
}
.newgallery-file-thumb .thumb-face-label {
  font-size: 8px; font-weight: 600; color: var(--neutral-600);
  text-align: center; line-height: 1.2; padding: 0 4px;
}
.newgallery-file-thumb .thumb-face-overlay.scanning::before {
  content: ''; position: absolute; left: 0; right: 0; height: 2px;
  background: linear-gradient(90deg, transparent, var(--brand-primary-400), transparent);
  animation: thumbScanLine 1.2s ease-in-out infinite;
}
@keyframes thumbScanLine {
  0% { top: 10%; opacity: 0; }
  10% { opacity: 1; }
  90% { opacity: 1; }
  100% { top: 90%; opacity: 0; }
}
.newgallery-file-thumb .thumb-face-overlay.success .thumb-face-spinner {
  border: none; background: var(--success-500); animation: none;
}
.newgallery-file-thumb .thumb-face-overlay.success .thumb-face-spinner::after {
  content: ''; position: absolute; top: 50%; left: 50%;
  width: 6px; height: 3px; border-left: 2px solid #fff; border-bottom: 2px solid #fff;
  transform: translate(-50%, -60%) rotate(-45deg);
}
.newgallery-file-thumb .thumb-face-overlay.error .thumb-face-spinner {
  border: none; background: var(--error-500); animation: none;
}
.newgallery-file-thumb .thumb-face-overlay.error .thumb-face-spinner::before,
.newgallery-file-thumb .thumb-face-overlay.error .thumb-face-spinner::after {
  content: ''; position: absolute; top: 50%; left: 50%;
  width: 8px; height: 2px; background: #fff; border-radius: 1px;
}
.newgallery-file-thumb .thumb-face-overlay.error .thumb-face-spinner::before {
  transform: translate(-50%, -50%) rotate(45deg);
}
.newgallery-file-thumb .thumb-face-overlay.error .thumb-face-spinner::after {
  transform: translate(-50%, -50%) rotate(-45deg);
}
.newgallery-file-thumb.face-error {
  animation: thumbShake 0.4s ease;
}
.newgallery-file-thumb.face-error .thumb-face-overlay.error {
  background: rgba(254, 243, 242, 0.9);
}
@keyframes thumbShake {
  0%, 100% { transform: translateX(0); }
  20%, 60% { transform: translateX(-3px); }
  40%, 80% { transform: translateX(3px); }
}

/* Cover upload loading */
.newgallery-cover-preview .cover-loader {
  position: absolute; inset: 0; background: rgba(255,255,255,0.8);
  display: none; align-items: center; justify-content: center; z-index: 2;
}
.newgallery-cover-preview.loading .cover-loader { display: flex; }
.cover-spinner {
  width: 20px; height: 20px; border: 2px solid var(--neutral-200);
  border-top-color: var(--brand-primary-500); border-radius: 50%;
  animation: spin 600ms linear infinite;
}
@keyframes spin { to { transform: rotate(360deg); } }

/* Android-safe spinner — Android WebView (MAUI embedding) border'lı bir div'in
   transform:rotate CSS animasyonunu translateZ/will-change'e rağmen çalıştırmıyor
   (Windows WebView2'de sorun yok). Çözüm: CSS keyframe yerine SVG SMIL animateTransform
   kullan — SMIL, CSS compositing'den ve main-thread state'inden bağımsız çalışır.
   Renkler tema değişkenleriyle CSS stroke üzerinden gelir (var() stroke'ta desteklenir). */
.ae-spinner-svg { width: 24px; height: 24px; display: block; }
.ae-spinner-svg .ae-spinner-track { stroke: var(--neutral-200); }
.ae-spinner-svg .ae-spinner-arc { stroke: var(--brand-primary-500); }


/* Button loading state */
.btn-loading { position: relative; color: transparent !important; pointer-events: none; }
.btn-loading::after {
  content: ''; position: absolute; top: 50%; left: 50%;
  width: 18px; height: 18px; margin: -9px 0 0 -9px;
  border: 2px solid rgba(255,255,255,0.3); border-top-color: #fff;
  border-radius: 50%; animation: spin 600ms linear infinite;
}

/* Overall upload progress bar (modal footer) */
.ng-upload-progress {
  display: none; flex-direction: column; gap: 6px; width: 100%;
}
.ng-upload-progress.active { display: flex; }
.ng-upload-progress-label {
  font-size: 12px; color: var(--neutral-600); font-weight: 500;
  display: flex; justify-content: space-between;
}
.ng-upload-progress-bar-wrap {
  width: 100%; height: 6px; background: var(--neutral-200);
  border-radius: 3px; overflow: hidden;
}
.ng-upload-progress-bar {
  height: 100%; background: linear-gradient(135deg, var(--brand-primary-500), var(--brand-accent-500));
  border-radius: 3px; width: 0; transition: width 200ms ease;
}

/* Selectable grid loading skeleton */
.selectable-grid-card.skeleton {
  pointer-events: none;
}
.selectable-grid-card.skeleton .selectable-grid-cover {
  background: linear-gradient(90deg, var(--neutral-100) 25%, var(--neutral-200) 50%, var(--neutral-100) 75%);
  background-size: 200% 100%;
  animation: shimmer 1.5s ease infinite;
}
.selectable-grid-card.skeleton .selectable-grid-name,
.selectable-grid-card.skeleton .selectable-grid-count {
  background: var(--neutral-200); color: transparent; border-radius: 4px;
  animation: shimmer 1.5s ease infinite;
  background-size: 200% 100%;
  background-image: linear-gradient(90deg, var(--neutral-100) 25%, var(--neutral-200) 50%, var(--neutral-100) 75%);
}
@keyframes shimmer { 0% { background-position: 200% 0; } 100% { background-position: -200% 0; } }

/* Form validation */
.form-error { font-size: 12px; color: var(--error-500); margin-top: 4px; animation: fadeIn 200ms ease; }
@keyframes fadeIn { from { opacity: 0; transform: translateY(-4px); } to { opacity: 1; transform: translateY(0); } }

/* Confirm modal (unified) */
.confirm-body {
  display: flex; flex-direction: column; align-items: center;
  padding: 32px 24px; text-align: center;
}
.confirm-icon {
  width: 48px; height: 48px; border-radius: 50%;
  display: flex; align-items: center; justify-content: center;
  margin-bottom: 16px;
}
.confirm-icon.danger { background: #FEF3F2; color: var(--error-500); }
.confirm-icon svg { width: 24px; height: 24px; }
.confirm-title { font-size: 18px; font-weight: 700; color: var(--neutral-900); margin-bottom: 8px; }
.confirm-desc { font-size: 14px; color: var(--neutral-500); line-height: 1.5; }
.confirm-desc strong { font-weight: 600; color: var(--neutral-800); }
.confirm-preview {
  width: 64px; height: 80px; border-radius: var(--radius-md); object-fit: cover;
  margin-top: 16px; border: 1px solid var(--neutral-200);
}

/* Edit gallery modal */
.edit-gallery-images {
  display: grid; grid-template-columns: repeat(auto-fill, minmax(72px, 1fr)); gap: 8px;
  max-height: 280px; overflow-y: auto; padding: 4px;
}
.edit-gallery-thumb {
  position: relative; width: 100%; aspect-ratio: 2 / 3; border-radius: 8px; overflow: hidden;
  border: 1px solid var(--neutral-200); transition: all 150ms ease;
}
.edit-gallery-thumb img { width: 100%; height: 100%; object-fit: cover; display: block; }
/* WebKit (iOS Safari, macOS WKWebView/Mac Catalyst): aspect-ratio inside grid 1fr cells is
   unreliable — rows can collapse and items render overlapping at the same Y position.
   Use explicit grid-auto-rows to bypass aspect-ratio entirely. Windows Chromium WebView2
   skips this block (no -webkit-touch-callout support), so its existing layout stays intact. */
@supports (-webkit-touch-callout: none) {
  .edit-gallery-images { grid-auto-rows: 108px; }
  .edit-gallery-images > .edit-gallery-thumb,
  .edit-gallery-images > .edit-gallery-add-btn { aspect-ratio: auto; }
}
.edit-gallery-thumb .thumb-remove {
  position: absolute; top: 2px; right: 2px; width: 18px; height: 18px;
  border-radius: 50%; background: rgba(0,0,0,0.6); color: #fff;
  display: flex; align-items: center; justify-content: center;
  font-size: 10px; line-height: 1; border: none; cursor: pointer;
  opacity: 0; transition: opacity 150ms ease;
}
.edit-gallery-thumb:hover .thumb-remove { opacity: 1; }
.edit-gallery-thumb.removing {
  animation: thumbRemove 300ms ease forwards;
}
@keyframes thumbRemove {
  to { opacity: 0; transform: scale(0.7); }
}
/* Edit gallery face detection */
.edit-gallery-thumb .thumb-face-overlay {
  position: absolute; inset: 0; display: flex; flex-direction: column;
  align-items: center; justify-content: center; gap: 4px;
  background: rgba(255,255,255,0.85); backdrop-filter: blur(2px);
}
.edit-gallery-thumb .thumb-face-spinner {
  width: 18px; height: 18px; border: 2px solid var(--neutral-200);
  border-top-color: var(--brand-primary-500); border-radius: 50%;
  animation: spin 700ms linear infinite; position: relative;
}
.edit-gallery-thumb .thumb-face-label {
  font-size: 9px; font-weight: 600; color: var(--neutral-600);
  text-align: center; line-height: 1.2; padding: 0 4px;
}
.edit-gallery-thumb .thumb-face-overlay.scanning::before {
  content: ''; position: absolute; left: 0; right: 0; height: 2px;
  background: linear-gradient(90deg, transparent, var(--brand-primary-400), transparent);
  animation: thumbScanLine 1.2s ease-in-out infinite;
}
.edit-gallery-thumb .thumb-face-overlay.success .thumb-face-spinner {
  border: none; background: var(--success-500); animation: none;
}
.edit-gallery-thumb .thumb-face-overlay.success .thumb-face-spinner::after {
  content: ''; position: absolute; top: 50%; left: 50%;
  width: 7px; height: 4px; border-left: 2px solid #fff; border-bottom: 2px solid #fff;
  transform: translate(-50%, -60%) rotate(-45deg);
}
.edit-gallery-thumb .thumb-face-overlay.error .thumb-face-spinner {
  border: none; background: var(--error-500); animation: none;
}
.edit-gallery-thumb .thumb-face-overlay.error .thumb-face-spinner::before,
.edit-gallery-thumb .thumb-face-overlay.error .thumb-face-spinner::after {
  content: ''; position: absolute; top: 50%; left: 50%;
  width: 8px; height: 2px; background: #fff; border-radius: 1px;
}
.edit-gallery-thumb .thumb-face-overlay.error .thumb-face-spinner::before {
  transform: translate(-50%, -50%) rotate(45deg);
}
.edit-gallery-thumb .thumb-face-overlay.error .thumb-face-spinner::after {
  transform: translate(-50%, -50%) rotate(-45deg);
}
/* Processing overlay scaled down for small thumbs */
.edit-gallery-thumb .card-process-overlay { gap: 4px; }
.edit-gallery-thumb .card-process-spinner { width: 16px; height: 16px; border-width: 2px; }
.edit-gallery-thumb .card-process-label { font-size: 8px; line-height: 1.1; padding: 0 2px; text-align: center; }
.edit-gallery-thumb .card-process-overlay.success .card-process-spinner,
.edit-gallery-thumb .card-process-overlay.error .card-process-spinner { width: 16px; height: 16px; }
.edit-gallery-thumb .card-process-overlay.success .card-process-spinner::after {
  top: 4px; left: 3px; width: 8px; height: 5px; border-width: 2px;
}
.edit-gallery-thumb .card-process-overlay.error .card-process-spinner::before,
.edit-gallery-thumb .card-process-overlay.error .card-process-spinner::after { width: 8px; height: 2px; }
.edit-gallery-thumb.face-processing .thumb-remove { display: none !important; }
.edit-gallery-thumb.face-error {
  animation: thumbShake 0.4s ease;
  border-color: var(--error-300);
}
.edit-gallery-add-btn {
  aspect-ratio: 2 / 3; border-radius: 8px; border: 2px dashed var(--neutral-300);
  background: var(--neutral-50); display: flex; flex-direction: column;
  align-items: center; justify-content: center; gap: 2px;
  cursor: pointer; transition: all 150ms ease; color: var(--neutral-400);
}
.edit-gallery-add-btn:hover { border-color: var(--brand-primary-400); background: var(--brand-primary-50); color: var(--brand-primary-500); }
.edit-gallery-add-btn svg { width: 18px; height: 18px; }
.edit-gallery-add-btn span { font-size: 10px; font-weight: 500; }
.edit-gallery-count {
  font-size: 12px; color: var(--neutral-500); margin-top: 8px;
}
.edit-cover-row {
  display: flex; align-items: center; gap: 12px;
}
.edit-cover-preview {
  width: 60px; aspect-ratio: 2 / 3; border-radius: 8px; overflow: hidden;
  background: var(--neutral-100); border: 2px dashed var(--neutral-300);
  display: flex; align-items: center; justify-content: center;
  cursor: pointer; transition: all 150ms ease; flex-shrink: 0; position: relative;
}
.edit-cover-preview.has-image { border-style: solid; border-color: var(--neutral-200); }
.edit-cover-preview img { width: 100%; height: 100%; object-fit: cover; position: absolute; inset: 0; }
.edit-cover-preview svg { width: 18px; height: 18px; color: var(--neutral-300); }
.edit-cover-preview .cover-loader { position: absolute; inset: 0; background: rgba(255,255,255,0.8); display: none; align-items: center; justify-content: center; z-index: 2; }
.edit-cover-preview.loading .cover-loader { display: flex; }
.edit-cover-actions { display: flex; flex-direction: column; gap: 4px; }
.edit-cover-actions .cover-label { font-size: 13px; font-weight: 500; color: var(--neutral-700); }
.edit-cover-actions .cover-hint { font-size: 12px; color: var(--neutral-400); }
.edit-cover-change {
  font-size: 12px; font-weight: 500; color: var(--brand-primary-500); cursor: pointer;
  background: none; border: none; padding: 0; font-family: inherit; text-align: left;
}
.edit-cover-change:hover { color: var(--brand-primary-600); text-decoration: underline; }

/* Selectable Grid — shared card grid for browse/existing selections */
.selectable-grid { display: grid; grid-template-columns: repeat(3, 1fr); gap: 12px; max-height: 420px; overflow-y: auto; padding: 4px; margin: -4px; }
.selectable-grid-card {
  border: 2px solid var(--neutral-200); border-radius: 12px; padding: 8px;
  cursor: pointer; transition: all 150ms ease; background: #fff; position: relative;
  min-width: 0; /* grid item'ın content min-width'i column'u patlatmasın → nowrap başlık ellipsis ile kesilir, kartlar eşit kalır */
}
.selectable-grid-card:hover { border-color: var(--brand-primary-300); box-shadow: var(--shadow-md); }
.selectable-grid-card.selected { border-color: var(--brand-primary-500); box-shadow: 0 0 0 2px rgb(var(--brand-primary-500-rgb) / 0.15); }
.selectable-grid-card .existing-check {
  position: absolute; top: 12px; right: 12px; width: 22px; height: 22px;
  border-radius: 6px; border: 2px solid var(--neutral-300); background: #fff;
  display: flex; align-items: center; justify-content: center; z-index: 2;
  transition: all 150ms ease;
}
.selectable-grid-card.selected .existing-check {
  background: var(--brand-primary-500); border-color: var(--brand-primary-500);
}
.selectable-grid-card .existing-check svg { opacity: 0; transition: opacity 150ms ease; }
.selectable-grid-card.selected .existing-check svg { opacity: 1; }
.selectable-grid-cover {
  width: 100%; aspect-ratio: 2/3; border-radius: 8px; overflow: hidden;
  background: var(--neutral-100); display: flex; align-items: center; justify-content: center;
}
.selectable-grid-cover img { width: 100%; height: 100%; object-fit: cover; }
.selectable-grid-cover svg { width: 32px; height: 32px; color: var(--neutral-300); }
.selectable-grid-info { padding: 8px 4px 4px; }
.selectable-grid-name { font-size: 13px; font-weight: 600; color: var(--neutral-800); white-space: nowrap; overflow: hidden; text-overflow: ellipsis; }
.selectable-grid-count { font-size: 11px; color: var(--neutral-400); margin-top: 2px; }

/* Inner divider for sections */
.ai-section-divider { border: none; border-top: 1px solid var(--neutral-200); margin: 28px 0; }

/* Delete Confirm Modal */

/* Buttons */
.btn-outline {
  display: inline-flex; align-items: center; gap: 6px;
  padding: 9px 16px; border-radius: var(--radius-md);
  font-size: 14px; font-weight: 600; cursor: pointer; white-space: nowrap;
  background: #fff; border: 1px solid var(--neutral-300); color: var(--neutral-700);
  transition: all var(--transition-fast);
}
.btn-outline:hover { background: var(--neutral-50); border-color: var(--neutral-400); }
.btn-outline svg { width: 18px; height: 18px; }
.btn-purple-solid {
  display: inline-flex; align-items: center; gap: 6px;
  padding: 9px 16px; border-radius: var(--radius-md);
  font-size: 14px; font-weight: 600; cursor: pointer; white-space: nowrap;
  background: var(--brand-primary-500); color: #fff;
  border: 2px solid rgba(255,255,255,0.12);
  transition: all var(--transition-fast);
}
.btn-purple-solid:hover { background: var(--brand-primary-600); }
.btn-purple-solid svg { width: 18px; height: 18px; }
.btn-purple-solid.shimmer::after {
  content: ''; position: absolute; top: 0; left: -100%;
  width: 60%; height: 100%;
  background: linear-gradient(105deg, transparent 30%, rgba(255,255,255,0.25) 50%, transparent 70%);
  animation: btnShimmer 3s ease-in-out infinite;
  pointer-events: none;
}
@keyframes btnShimmer { 0% { left: -100%; } 50% { left: 150%; } 100% { left: 150%; } }

/* Tab placeholder content */
.tab-placeholder {
  text-align: center; padding: 80px 40px;
  color: var(--neutral-400); font-size: 16px;
}
.tab-placeholder svg { width: 48px; height: 48px; margin: 0 auto 16px; opacity: 0.3; }
.tab-placeholder h3 { font-size: 18px; font-weight: 600; color: var(--neutral-600); margin-bottom: 8px; }
.tab-placeholder p { max-width: 400px; margin: 0 auto; line-height: 1.6; }

/* ===== UPDATE MODAL ===== */

/* ===== RESPONSIVE ===== */

@media (max-width: 1023px) {
  .gallery-grid { grid-template-columns: repeat(3, 1fr) !important; gap: 16px; }
}

/* Mobile */
@media (max-width: 768px) {
  /* Gallery folders — horizontal scroll on mobile */
  .gallery-folders-grid {
    display: flex !important; overflow-x: auto; -webkit-overflow-scrolling: touch;
    scroll-snap-type: x mandatory; gap: 12px;
    padding: 4px 4px 8px; margin: -4px -4px 0; margin-bottom: 0;
  }
  .gallery-folders-grid::-webkit-scrollbar { display: none; }
  .gallery-folder { min-width: 160px; max-width: 180px; flex-shrink: 0; scroll-snap-align: start; }
  .gallery-folder.add-folder { min-width: 120px; max-width: 140px; }
  /* Gallery cards — horizontal scroll on mobile */
  .gallery-grid { grid-template-columns: repeat(2, 1fr) !important; gap: 12px; }
  .ai-section-header { gap: 12px; }
  .ai-section-header-text h2 { font-size: 18px; }
  .ai-section-header-text p { font-size: 13px; }
  .ai-section-header-actions { width: 100%; }
  .ai-section-header-actions .btn-outline, .ai-section-header-actions .btn-purple-solid { flex: 1; justify-content: center; font-size: 13px; padding: 8px 12px; }
  .face-detect-legend { flex-wrap: wrap; align-items: flex-start; gap: 8px; padding: 10px 12px; font-size: 12px; }
  .face-detect-legend-desc { width: 100%; margin-left: 0; font-size: 11px; }
  .count-badge { height: 20px; min-width: 22px; font-size: 11px; padding: 0 6px; }
  /* Modals bottom sheet */
  .modal-overlay.open { align-items: flex-end !important; }
  .modal-overlay .modal { width: 100% !important; max-width: 100% !important; max-height: 85vh; border-radius: 20px 20px 0 0 !important; animation: slideUp 300ms ease !important; }
  .modal-overlay .modal::before { content: ''; display: block; width: 36px; height: 4px; background: var(--neutral-300); border-radius: 2px; margin: 8px auto 0; }
  .modal-header { padding: 16px 20px; }
  .modal-title { font-size: 17px; }
  .modal-subtitle { font-size: 13px; }
  .newgallery-options { grid-template-columns: 1fr; }
  .selectable-grid { grid-template-columns: 1fr 1fr; max-height: 50vh; }
}

@media (max-width: 480px) {
  .gallery-card { min-width: 180px; max-width: 220px; }
  .gallery-folder { min-width: 140px; max-width: 160px; }
  .gallery-folder.add-folder { min-width: 100px; max-width: 120px; }
  .gallery-folder-name { font-size: 12px; }
  .ai-section-header-text h2 { font-size: 16px; }
  .ai-section-header-actions .btn-outline, .ai-section-header-actions .btn-purple-solid { font-size: 12px; padding: 7px 10px; }
}

.main-content { padding-bottom: 24px; }

/* ================================================
   AI EFFECTS — ai-assets-effects.html additions
   ================================================ */
/* ===== ADD EFFECTS MODAL ===== */
.modal-form .form-select {
  width: 100%; padding: 10px 14px; border: 1px solid var(--neutral-300);
  border-radius: var(--radius-md); font-size: 14px; font-family: inherit;
  color: var(--neutral-800); background: #fff; min-height: 44px;
  outline: none; transition: all 150ms ease;
  appearance: none; background-image: url(""data:image/svg+xml,%3Csvg width='12' height='8' viewBox='0 0 12 8' fill='none' xmlns='http://www.w3.org/2000/svg'%3E%3Cpath d='M1 1.5L6 6.5L11 1.5' stroke='%23667085' stroke-width='1.5' stroke-linecap='round' stroke-linejoin='round'/%3E%3C/svg%3E"");
  background-repeat: no-repeat; background-position: right 14px center; cursor: pointer;
}
.modal-form .form-select:focus { border-color: var(--brand-accent-500); box-shadow: 0 0 0 3px rgb(var(--brand-accent-500-rgb) / 0.1); }

/* Browse Modal Tabs */
.browse-tabs {
  display: flex; gap: 2px;
  border-bottom: 1px solid var(--neutral-200);
  margin: 20px 24px 0;
}
.browse-tab {
  padding: 10px 16px; font-size: 13px; font-weight: 500; color: var(--neutral-500);
  border: none; background: none; cursor: pointer; white-space: nowrap;
  border-bottom: 2px solid transparent; margin-bottom: -1px;
  border-radius: 6px 6px 0 0; font-family: inherit;
  transition: all 150ms ease; letter-spacing: -0.005em;
}
.browse-tab:hover { color: var(--brand-primary-600); background: rgb(var(--brand-primary-500-rgb) / 0.04); }
.browse-tab.active { color: var(--brand-primary-700); border-bottom-color: var(--brand-primary-500); font-weight: 600; background: var(--brand-primary-50); }

/* Added badge & disabled state for browse grid items */
.selectable-grid-card.is-added {
  opacity: 0.55; pointer-events: none;
}
.selectable-grid-card .added-badge {
  position: absolute; top: 12px; left: 12px; z-index: 2;
  padding: 2px 8px; font-size: 10px; font-weight: 600; letter-spacing: 0.02em;
  color: #fff; background: var(--brand-primary-500); border-radius: 6px;
  pointer-events: none;
}

/* Cover upload (matches newgallery-cover pattern) */
.neweffect-cover-upload { display: flex; align-items: center; gap: 16px; }
.neweffect-cover-preview {
  width: 60px; aspect-ratio: 2 / 3; border-radius: 8px; overflow: hidden;
  border: 2px dashed var(--neutral-300); background: var(--neutral-50);
  display: flex; align-items: center; justify-content: center;
  color: var(--neutral-400); flex-shrink: 0; position: relative; cursor: pointer;
}
.neweffect-cover-preview.has-image { border-style: solid; border-color: var(--neutral-200); }
.neweffect-cover-preview img { width: 100%; height: 100%; object-fit: cover; position: absolute; inset: 0; }
.neweffect-cover-preview svg { width: 20px; height: 20px; }
.neweffect-cover-info { flex: 1; }
.neweffect-cover-info .cover-label { font-size: 13px; font-weight: 500; color: var(--neutral-700); }
.neweffect-cover-info .cover-hint { font-size: 12px; color: var(--neutral-400); margin-top: 2px; }

/* Create Step 2: Effect Preview
   Kutular HER ZAMAN yan yana (Emre, 2026-11-04: ""hep yan yana daha iyi duruyor, yükseklikleri değişken""). Kutu oranı
   giriş medyasının kendisi: --ae-ar C#'tan entity Width/Height ile gelir (PreviewAspectExtensions), medya yüklenince
   AiAssetsUtils.fitPreviewRow tarayıcının gördüğü piksel oranıyla düzeltir (EXIF'li foto, Windows'ta rotation'sız tutulan
   video boyutu, ilk teste kadar import edilmeyen örnek foto). Görüntü contain → kırpma yok; yükseklik fotoğrafa göre
   değişir; değer yoksa eski görünüm 2/3. Kart sütunu doldurur; tek sınır 60vh — bağlayınca tarayıcı sınırı orandan
   GENİŞLİĞE aktarır (blok kutu, width:auto) ve margin:auto kutuyu kartın içinde ortalar (ölçüldü: 933px kartta 899px).
   Satırdaki data-orient=""landscape|portrait"" şu an CSS'te KULLANILMIYOR (C#/JS yine de yazar): Selin'in ""yataysa altlı
   üstlü"" dizilimi istenirse `.ae-preview-row[data-orient=""landscape""] { grid-template-columns: 1fr; }` tek satır.
   2026-11-04'te denendi: alt alta iki kutu yüksekliği bölüştüğü için resim küçük kalıyordu (dizüstü 242×182 ↔ yan yana
   367×275) ve dar pencere Windows'ta ""dikey ekran"" sayılıyordu; Emre her yerde yan yanayı seçti. Oran 0.5..3 kıskaçlı. */
.ae-preview-row { display: grid; grid-template-columns: 1fr 1fr; gap: 16px; margin-bottom: 20px; }
.ae-preview-box {
  border: 1px solid var(--neutral-200); border-radius: 12px;
  overflow: hidden; background: var(--neutral-50);
}
.ae-preview-box-img { aspect-ratio: var(--ae-ar, 2/3); max-height: 60vh; margin: 0 auto; display: flex; align-items: center; justify-content: center; overflow: hidden; position: relative; }
.ae-preview-box-img img, .ae-preview-box-img video { width: 100%; height: 100%; object-fit: contain; }

/* AI oluşturma modalları (AiEffect / AiVideo / VideoToAiVideo; .ae-create-modal): genişlik ekranla orantılı (Selin,
   2026-11-02): tasarımdaki 600px taban, ekranın ~yarısı, en çok 1000px (1920 → 998, 1536 → 799, 1366 → 710, ≤1153 → 600;
   eskiden razor'da satır içi 600px). Sabit 1000px denendi ve geri alındı — kutular her ekranda büyüyordu. Gövde 60vh
   sabiti yerine kalan yüksekliği alır: .modal zaten flex sütun ve 90vh tavanlı; başlık/altlık (min-height:auto) kendi
   içeriğinin altına inmez, yalnız gövde (min-height:0) daralıp kaydırır. */
.modal.ae-create-modal { max-width: clamp(600px, 52vw, 1000px); }
.ae-create-modal .modal-body { max-height: none; flex: 1 1 auto; min-height: 0; }
/* Ortak kontrol stilinin .form-input / .select-wrapper 560px tavanı (Foundation ControlStyles) 600px modalda görünmüyordu; modal
   genişleyince ad kutusu, model seçimi ve prompt 560'ta kalıp çözünürlük düğmeleri/referans satırıyla hizasız
   kalıyordu (Emre, 2026-11-04). Bu modalda form alanları satırı doldurur. */
.modal.ae-create-modal .form-input, .modal.ae-create-modal .select-wrapper { max-width: none; }

/* Alçak ekran (telefon YATAY, ör. 844×390): gövdeye ~200px kalıyor. Kutu yüksekliğini ekrana bağla (contain görüntüyü
   kutunun içinde ortalar), boşlukları kıs. Genişlik koşulu bilerek yok: 667×375 gibi küçük telefon yatayda alt-sayfa
   (≤768) kurallarıyla birlikte uygulanır. */
@media (max-height: 520px) {
  .ae-preview-row { gap: 10px; margin-bottom: 12px; }
  .ae-preview-row .ae-preview-box-img { max-height: max(90px, calc(90vh - 230px)); }
  .ae-create-modal .modal-body { padding: 12px 20px; }
}
.ae-preview-box-img .ae-placeholder {
  display: flex; flex-direction: column; align-items: center; gap: 8px;
  color: var(--neutral-400); font-size: 13px;
}
.ae-preview-box-img .ae-placeholder svg { width: 32px; height: 32px; }
.ae-preview-box-footer { padding: 10px 12px; border-top: 1px solid var(--neutral-200); text-align: center; }
.ae-preview-box-footer button {
  width: 100%; padding: 8px 16px; border-radius: var(--radius-md);
  font-size: 13px; font-weight: 600; cursor: pointer;
  transition: all 150ms ease; font-family: inherit;
}
.ae-upload-btn {
  background: #fff; color: var(--neutral-700); border: 1px solid var(--neutral-300);
}
.ae-upload-btn:hover { background: var(--neutral-50); border-color: var(--neutral-400); }
.ae-test-btn {
  background: var(--brand-primary-500); color: #fff; border: none;
}
.ae-test-btn:hover { background: var(--brand-primary-600); }
.ae-test-btn:disabled { opacity: 0.5; cursor: not-allowed; pointer-events: none; }
/* ""Use as Cover"" — light/outlined varyant. Önceden inline stildeydi; inline background
   .ae-test-btn:hover'ı ezdiği için hover/press hissi yoktu. Kendi class'ına alındı. */
.ae-cover-btn {
  background: var(--brand-primary-50); color: var(--brand-primary-700); border: 1px solid var(--brand-primary-300);
}
.ae-cover-btn:hover { background: var(--brand-primary-100); border-color: var(--brand-primary-400); }
.ae-cover-btn:active { background: var(--brand-primary-200); }
.ae-cover-btn:disabled { opacity: 0.5; cursor: not-allowed; pointer-events: none; }
/* Her iki footer butonuna bas-hissi (press feedback) — GPU-composited transform. */
.ae-preview-box-footer button:active { transform: scale(0.96); }
/* Result glow animation */
.ae-result-glow { animation: resultGlow 600ms ease-out; }
@keyframes resultGlow {
  0% { box-shadow: 0 0 0 0 rgb(var(--brand-primary-500-rgb) / 0.5); }
  50% { box-shadow: 0 0 20px 4px rgb(var(--brand-primary-500-rgb) / 0.3); }
  100% { box-shadow: none; }
}

/* Download button on result */
.ae-download-btn {
  position: absolute; top: 6px; right: 6px; z-index: 2;
  width: 26px; height: 26px; border-radius: 7px;
  background: rgba(255,255,255,0.88); backdrop-filter: blur(8px); -webkit-backdrop-filter: blur(8px);
  color: var(--neutral-400); border: none; cursor: pointer;
  display: flex; align-items: center; justify-content: center;
  box-shadow: 0 1px 4px rgba(0,0,0,0.10), 0 0 0 0.5px rgba(0,0,0,0.04);
  transition: all 150ms ease;
}
.ae-download-btn:hover { background: rgba(255,255,255,0.95); color: var(--brand-primary-500); }



/* Form hint under select */
.form-hint {
  font-size: 12px; margin-top: 4px;
  line-height: 1.4; font-style: italic;
}

/* Auto-grow textarea */
.ae-auto-grow {
  resize: none; overflow: hidden; min-height: 52px;
  transition: height 100ms ease;
}

/* Prompt personalization variables */
.prompt-variables { margin-top: 10px; }
.prompt-variables-label { font-size: 13px; color: var(--neutral-400); display: block; margin-bottom: 6px; }
.prompt-variables-chips { display: flex; flex-wrap: wrap; gap: 6px; }
.prompt-var-chip {
  padding: 0; border: none; background: none; font-size: 13px; font-weight: 500;
  color: var(--brand-primary-500); cursor: pointer; transition: color 150ms ease; font-family: inherit;
}
.prompt-var-chip:hover { color: var(--brand-primary-700); text-decoration: underline; }

.ae-ref-images { display: flex; gap: 8px; flex-wrap: wrap; align-items: center; }
.ae-ref-images .edit-gallery-thumb {
  width: 56px; height: 56px; aspect-ratio: 1; border-radius: 8px;
}
.ae-ref-thumb {
  width: 56px; aspect-ratio: 1; border-radius: 8px; overflow: hidden;
  border: 1px solid var(--neutral-200); position: relative;
}
.ae-ref-thumb img { width: 100%; height: 100%; object-fit: cover; }
.ae-ref-add {
  width: 56px; aspect-ratio: 1; border-radius: 8px;
  border: 2px dashed var(--neutral-300); display: flex; align-items: center; justify-content: center;
  cursor: pointer; transition: all 150ms ease; color: var(--neutral-400);
}
.ae-ref-add:hover { border-color: var(--brand-primary-400); color: var(--brand-primary-500); background: var(--brand-primary-50); }
.ae-ref-add svg { width: 20px; height: 20px; }
/* Footer buttons (matching face swap modal) */

/* Tab placeholder content */
.tab-placeholder svg { width: 48px; height: 48px; margin: 0 auto 16px; opacity: 0.3; }
.tab-placeholder h3 { font-size: 18px; font-weight: 600; color: var(--neutral-600); margin-bottom: 8px; }
.tab-placeholder p { max-width: 400px; margin: 0 auto; line-height: 1.6; }

/* ===== EFFECTS RESPONSIVE ===== */

@media (max-width: 768px) {
  /* Add Effects modal bottom sheet */
  .modal-overlay.open { align-items: flex-end !important; }
  .modal-overlay .modal { width: 100% !important; max-width: 100% !important; max-height: 85vh; border-radius: 20px 20px 0 0 !important; animation: slideUp 300ms ease !important; }
  .modal-overlay .modal::before { content: ''; display: block; width: 36px; height: 4px; background: var(--neutral-300); border-radius: 2px; margin: 8px auto 0; }

  /* Modal header: title + close same row, badges below left-aligned */
  .modal-header {
    display: grid !important;
    grid-template-columns: 1fr auto;
    grid-template-rows: auto auto;
    gap: 6px 8px;
    padding: 12px 20px;
  }
  .modal-header-left { grid-column: 1; grid-row: 1; }
  .modal-close { grid-column: 2; grid-row: 1; align-self: start; }
  .ae-info-badges { grid-column: 1 / -1; grid-row: 2; margin-left: 0 !important; margin-right: auto; flex-wrap: wrap; justify-self: start; }
  .modal-title { font-size: 17px; }
  .modal-subtitle { font-size: 13px; }

  /* Modal body compact */
  .modal-body { padding: 16px 20px; }
  .modal-form { gap: 14px; }

  /* Preview row: sütun sayısı ve kutu oranı artık medyanın yönünden geliyor (yukarıdaki data-orient kuralı);
     eski sabit oran ve zorunlu sütun sayısı kaldırıldı, burada yalnız boşluk daralıyor. */
  .ae-preview-row { gap: 10px; }

  .browse-tabs { margin: 0 16px; }
  .browse-tab { padding: 10px 12px; font-size: 12px; }
  .selectable-grid { grid-template-columns: 1fr 1fr; max-height: 50vh; }
  .gallery-card-fav { bottom: 4px; right: 4px; width: 30px; height: 30px; }
  .gallery-card-fav svg { width: 14px; height: 14px; }
  .newgallery-options { grid-template-columns: 1fr; }
  .gallery-folders-grid { grid-template-columns: repeat(auto-fill, minmax(140px, 1fr)); }
}

/* Mobil DİKEY ekran (dar 2 sütun kart): ""Kütüphane"" badge (top-left) + aksiyon ikonları
   (top-right) üst sırada çakışıp sığmıyordu. Badge + ikonları küçült. Telefon YATAY (>600px)
   ve tablet/desktop etkilenmez — orada kart yeterince geniş, mevcut boyutlar düzgün. */
@media (max-width: 600px) {
  .gallery-card-actions { top: 4px; right: 4px; gap: 3px; }
  .gallery-action-btn { width: 22px; height: 22px; border-radius: 6px; }
  .gallery-action-btn svg { width: 11px; height: 11px; }
  /* Kilit badge (top-left) — aksiyon ikonlarıyla aynı boyuta küçült, aksi halde mobilde büyük durur. */
  .gallery-card-badge { top: 4px; left: 4px; width: 22px; height: 22px; border-radius: 6px; }
  .gallery-card-badge svg { width: 11px; height: 11px; }
  /* ""Kütüphane"" badge — kartta .gallery-card-image'in tek direct span child'ı (inline style'lı). */
  .gallery-card-image > span {
    font-size: 9px !important;
    padding: 2px 5px !important;
    top: 4px !important;
    left: 4px !important;
    border-radius: 5px !important;
  }
}


/* Form Validation */

/* AI Info Badges (Credit Cost, Model, Time) */
.ae-info-badges {
  display: flex;
  align-items: center;
  gap: 6px;
  margin-left: auto;
  margin-right: 8px;
}
.ae-info-badge {
  display: inline-flex;
  align-items: center;
  gap: 4px;
  padding: 3px 8px;
  border-radius: 6px;
  background: var(--brand-primary-50);
  border: 1px solid var(--brand-primary-100);
  font-size: 11px;
  font-weight: 600;
  color: var(--neutral-600);
  white-space: nowrap;
}
.ae-info-badge svg { flex-shrink: 0; width: 12px; height: 12px; }
.ae-info-badge-val { color: var(--brand-primary-600); }

/* ===== Pending Uploads Row (AI Face Swap tab) ===== */
.pending-uploads-row {
    display: flex; gap: 12px; flex-wrap: wrap; align-items: flex-start;
    padding: 12px 16px; margin-bottom: 16px;
    background: var(--neutral-50); border: 1px dashed var(--neutral-200);
    border-radius: var(--radius-md);
    animation: fadeIn 200ms ease;
}
.pending-upload-item {
    display: flex; flex-direction: column; align-items: center; gap: 6px;
    width: 72px; text-align: center;
}
.pending-upload-thumb {
    position: relative; width: 64px; height: 64px;
    border-radius: 8px; overflow: hidden;
    background: var(--neutral-100);
    border: 2px solid var(--neutral-200);
    transition: border-color 300ms ease;
}
.pending-upload-item.processing .pending-upload-thumb { border-color: var(--brand-primary-400); }
.pending-upload-item.done .pending-upload-thumb { border-color: #12B76A; }
.pending-upload-thumb img {
    width: 100%; height: 100%; object-fit: cover;
    opacity: 0.7; transition: opacity 300ms ease;
}
.pending-upload-item.done .pending-upload-thumb img { opacity: 1; }
.pending-upload-spinner {
    position: absolute; inset: 0;
    display: flex; align-items: center; justify-content: center;
    background: rgba(0,0,0,0.25);
}
.pending-upload-spinner::after {
    content: ''; width: 22px; height: 22px;
    border: 3px solid rgba(255,255,255,0.3);
    border-top-color: #fff;
    border-radius: 50%;
    animation: spin 700ms linear infinite;
}
.pending-upload-check {
    position: absolute; inset: 0;
    display: flex; align-items: center; justify-content: center;
    background: rgba(18,183,106,0.45);
    animation: fadeIn 200ms ease;
}
.pending-upload-name {
    font-size: 11px; color: var(--neutral-600);
    max-width: 72px; overflow: hidden; text-overflow: ellipsis; white-space: nowrap;
}
@keyframes fadeIn { from { opacity: 0; } to { opacity: 1; } }

/* ===== Masonry Gallery (global) ===== */
.gallery-masonry { position: relative; min-height: 200px; }
.gallery-masonry:not(.masonry-ready) .masonry-item { opacity: 0; }
.gallery-masonry.masonry-ready .masonry-item { opacity: 1; transition: opacity 0.3s ease; }
.gallery-masonry .masonry-item { box-sizing: border-box; overflow: hidden; }
/* Kart flex-column: resim ayrılan alanı doldurur, input sabit yükseklikte kalır → masonry
   snap ile yüksekliği değiştirse bile input asla kesilmez (.effects-masonry ile aynı model). */
.gallery-masonry .masonry-item.gallery-card { display: flex; flex-direction: column; }
.gallery-masonry .gallery-card-image { flex: 1 1 auto; min-height: 0; overflow: hidden; }
.gallery-masonry .gallery-card-input { flex-shrink: 0; }
.gallery-masonry .gallery-card-image img { width: 100%; height: 100%; aspect-ratio: unset; object-fit: cover; display: block; pointer-events: none; border-radius: var(--radius-md); }

</style>");
    }
}
