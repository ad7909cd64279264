/*
 * Renders one fixed style element holding the shared control CSS: buttons, section headers, modal
 * and confirm dialogs, form inputs and selects, error states, status dots, toggles, the range
 * slider, file-picker rows, theme-preset and template cards, and the rich text editor toolbar.
 * Nearly every rule reads custom properties such as --neutral-300, --radius-md, --shadow-xs and
 * --transition-fast that TokenStyles declares in :root. A var() with no fallback that finds no
 * definition makes its declaration invalid at computed-value time, so a missing token leaves the
 * inherited or initial value. The brand variables (--brand-primary-*, --brand-accent-*, the *-rgb
 * channels and --brand-accent-gradient) are not in TokenStyles' fixed :root block and have to be
 * defined elsewhere on the page. Many selectors are comma lists of several class names that share
 * one look, so a class renamed in markup must be renamed in every list that names it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Styles
{
    /// <summary>
    /// Has no parameters, injected services or fields, so every instance renders the same markup
    /// and nothing here follows the theme directly. Colors change only through the custom
    /// properties the rules read. Dynamic state is expressed purely through classes that other
    /// markup toggles. Overlays and .field-error stay display:none until .open or .show is added.
    /// .vs-progress-wrap needs .active. .template-card.browse-added turns off pointer events and
    /// hides its check box. .form-error-msg appears either as a later sibling of an input carrying
    /// .input-error or inside a .form-group carrying .input-error.
    /// </summary>
    public class ControlStyles : ComponentBase
    {
        /// <summary>
        /// Built directly on RenderTreeBuilder instead of Razor markup. The single frame uses
        /// sequence number 0 and constant content, so after the first render every diff finds
        /// nothing to change. Several rules depend on each other's order within the sheet.
        /// .form-select is declared twice, and the second block's !important background properties
        /// win over any later background shorthand. .confirm-modal-overlay uses z-index 10000,
        /// above the 1000 of .modal-overlay and .add-printer-overlay, so a confirm dialog covers an
        /// open modal. .vs-type-popover sits at 1001 over its transparent full-screen
        /// .vs-type-backdrop at 1000.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The rgb(var(--x-rgb) / 0.25) form needs the variable to hold space-separated
            // channels: a value of 10 20 30 becomes rgb(10 20 30 / 0.25), while a comma list would
            // break the declaration. The toggle math works as follows. On the 44px track, the 18px
            // knob starts at left 3px and moves 20px, ending at 3+18+20 = 41px, which leaves 3px
            // on the right. The small 30px variant gives 2+12+14 = 28px, leaving 2px.
            // .section-header's -24px side margins with 24px padding stretch its bottom border
            // across a parent padded by 24px. The slider's fill is fixed at 50%.
            __builder.AddMarkupContent(0, @"<style>
/* Ortak kontrol stilleri — Settings.UI.MAUI ComponentsStyles + SettingsStyles'tan TASINDI (2026-10-16).
   Buton sistemi, bolum basligi, modal tabani, modal formu, ikonlu input, hata durumu, durum noktasi,
   onay penceresi, toggle, secim karti (OptionPickerComponent) ve kaydirici (FilledRangeSlider).
   Token'lar TokenStyles'tan gelir; bu dosyadan once TokenStyles render edilmeli. */

/* ===== BUTTON SYSTEM ===== */
.btn, .btn-update-now, .btn-update-later, .btn-test, .btn-connect, .btn-disconnect, .btn-gmail-connect, .btn-gmail-disconnect, .btn-twilio-connect {
  display: inline-flex; align-items: center; justify-content: center;
  gap: 6px; border-radius: 8px; font-size: 14px; font-weight: 600;
  cursor: pointer; transition: box-shadow 0.15s, transform 0.15s, background 0.15s, border-color 0.15s, color 0.15s; white-space: nowrap;
  font-family: inherit; border: none; touch-action: manipulation;
}
.btn-md, .btn-update-now, .btn-update-later, .btn-test, .btn-connect, .btn-disconnect, .btn-gmail-connect, .btn-gmail-disconnect, .btn-twilio-connect { padding: 9px 16px; min-height: 40px; }
.btn-outline, .btn-update-later, .btn-disconnect, .btn-gmail-disconnect {
  background: white; border: 1px solid var(--neutral-300);
  color: var(--neutral-700); box-shadow: 0 1px 2px rgba(16,24,40,0.05);
}
.btn-outline:hover, .btn-update-later:hover, .btn-disconnect:hover, .btn-gmail-disconnect:hover { background: var(--neutral-50); border-color: var(--neutral-400); }
.btn-purple-solid, .btn-purple, .btn-update-now, .btn-test, .btn-connect, .btn-gmail-connect, .btn-twilio-connect {
  background: linear-gradient(135deg, var(--brand-primary-400) 0%, var(--brand-primary-500) 50%, var(--brand-primary-600) 100%);
  color: white;
  border: 2px solid rgba(255,255,255,0.15);
  box-shadow: 0 1px 3px rgb(var(--brand-primary-500-rgb) / 0.25);
}
.btn-purple-solid:hover, .btn-purple:hover, .btn-update-now:hover, .btn-test:hover, .btn-connect:hover, .btn-gmail-connect:hover, .btn-twilio-connect:hover { box-shadow: 0 4px 12px rgb(var(--brand-primary-500-rgb) / 0.35); transform: translateY(-1px); }

/* Base outline button */
.btn-outline-sm, .btn-remove-camera {
  display: inline-flex;
  align-items: center;
  gap: 6px;
  padding: 8px 14px;
  border-radius: var(--radius-md);
  border: 1px solid var(--neutral-300);
  background: #fff;
  color: var(--neutral-700);
  font-size: 13px;
  font-weight: 600;
  transition: box-shadow var(--transition-fast), transform var(--transition-fast), background var(--transition-fast), border-color var(--transition-fast);
  box-shadow: var(--shadow-xs);
}
.btn-outline-sm:hover, .btn-remove-camera:hover { background: var(--neutral-50); border-color: var(--neutral-400); }
.btn-outline-sm svg { width: 18px; height: 18px; }

/* Purple outline — for feature/product actions */
.btn-purple-sm, .btn-purple-outline, .glambot-acc-run {
  display: inline-flex;
  align-items: center;
  gap: 6px;
  padding: 8px 14px;
  border-radius: var(--radius-md);
  border: 1px solid var(--brand-primary-200);
  background: var(--brand-primary-50);
  color: var(--brand-primary-700);
  font-size: 13px;
  font-weight: 600;
  transition: box-shadow var(--transition-fast), transform var(--transition-fast), background var(--transition-fast), border-color var(--transition-fast);
  box-shadow: var(--shadow-xs);
}
.btn-purple-sm:hover, .btn-purple-outline:hover, .glambot-acc-run:hover { background: var(--brand-primary-100); border-color: var(--brand-primary-300); }
.btn-purple-sm svg, .btn-purple-outline svg { width: 18px; height: 18px; }

/* Coral solid small — for primary small CTAs */
.btn-coral-sm {
  display: inline-flex;
  align-items: center;
  gap: 6px;
  padding: 8px 14px;
  border-radius: var(--radius-md);
  border: 1px solid transparent;
  background: var(--brand-accent-gradient);
  color: var(--brand-on-accent, #fff);
  font-size: 13px;
  font-weight: 600;
  transition: box-shadow var(--transition-fast), transform var(--transition-fast);
  box-shadow: 0 1px 3px rgb(var(--brand-accent-500-rgb) / 0.25);
}
.btn-coral-sm:hover { box-shadow: 0 4px 12px rgb(var(--brand-accent-500-rgb) / 0.35); transform: translateY(-1px); }
.btn-coral-sm svg { width: 18px; height: 18px; }

/* Teal outline — for subscribe/trial actions */
.btn-teal-sm {
  display: inline-flex;
  align-items: center;
  gap: 6px;
  padding: 8px 14px;
  border-radius: var(--radius-md);
  border: 1px solid #99F6E4;
  background: #F0FDFA;
  color: #0D9488;
  font-size: 13px;
  font-weight: 600;
  transition: box-shadow var(--transition-fast), transform var(--transition-fast), background var(--transition-fast), border-color var(--transition-fast);
  box-shadow: var(--shadow-xs);
}
.btn-teal-sm:hover { background: #CCFBF1; border-color: #5EEAD4; }
.btn-teal-sm svg { width: 18px; height: 18px; }

/* Section Headers */
.section-header {
  display: flex;
  align-items: center;
  justify-content: space-between;
  margin-bottom: 28px;
  margin-left: -24px;
  margin-right: -24px;
  padding: 0 24px 16px;
  border-bottom: 1px solid var(--neutral-200);
}
.section-header-left { display: flex; flex-direction: column; gap: 4px; }
.section-header-title {
  font-size: 17px;
  font-weight: 700;
  color: var(--neutral-800);
  letter-spacing: -0.01em;
}
.section-header-sub {
  font-size: 13px;
  color: var(--neutral-500);
}
.section-header-actions { display: flex; gap: 6px; align-items: center; }

/* Update Modal */
.modal-overlay, .add-printer-overlay {
  display: none;
  position: fixed;
  inset: 0;
  z-index: 1000;
  background: rgba(16, 24, 40, 0.55);
  backdrop-filter: blur(4px);
  -webkit-backdrop-filter: blur(4px);
  align-items: center;
  justify-content: center;
}
.modal-overlay.open, .add-printer-overlay.open { display: flex; }
.modal, .add-printer-modal {
  background: white;
  border-radius: 16px;
  box-shadow: 0 24px 48px -12px rgba(16, 24, 40, 0.25);
  width: 90%;
  max-width: 520px;
  display: flex;
  flex-direction: column;
  overflow: hidden;
  animation: modalIn 200ms ease;
}
@keyframes testSpin { to { transform: rotate(360deg); } }
@keyframes modalIn {
  from { opacity: 0; transform: translateY(16px) scale(0.98); }
  to { opacity: 1; transform: translateY(0) scale(1); }
}
.modal-header, .update-modal-header {
  display: flex;
  align-items: flex-start;
  justify-content: space-between;
  padding: 24px;
  border-bottom: 1px solid var(--neutral-200);
}
.modal-header-left, .update-modal-header-left { flex: 1; }
.modal-title, .update-modal-title {
  font-size: 20px;
  font-weight: 700;
  color: var(--neutral-900);
  margin-bottom: 4px;
}
.modal-subtitle, .update-modal-subtitle {
  font-size: 14px;
  color: var(--neutral-500);
}
.modal-close, .update-modal-close {
  width: 36px;
  height: 36px;
  border-radius: var(--radius-md);
  border: 1px solid var(--neutral-200);
  background: white;
  color: var(--neutral-500);
  cursor: pointer;
  display: flex;
  align-items: center;
  justify-content: center;
  transition: background 150ms ease, color 150ms ease, border-color 150ms ease;
  flex-shrink: 0;
  touch-action: manipulation;
}
.modal-close:hover, .update-modal-close:hover { background: var(--neutral-50); color: var(--neutral-700); border-color: var(--neutral-300); }
.modal-body, .update-modal-body {
  padding: 24px;
  overflow-y: auto;
  max-height: 60vh;
}
.modal-footer, .update-modal-footer {
  display: flex;
  align-items: center;
  justify-content: flex-end;
  gap: 12px;
  padding: 16px 24px;
  border-top: 1px solid var(--neutral-200);
  background: var(--neutral-25);
}

/* Create Event Modal Form */
.btn-coral {
  background: var(--brand-accent-gradient);
  border: 2px solid rgba(255,255,255,0.15);
  color: var(--brand-on-accent, #fff);
  box-shadow: 0 1px 3px rgb(var(--brand-accent-500-rgb) / 0.25);
}
.btn-coral:hover { box-shadow: 0 4px 12px rgb(var(--brand-accent-500-rgb) / 0.35); transform: translateY(-1px); }
.modal-form {
  padding: 24px;
  display: flex;
  flex-direction: column;
  gap: 20px;
}
.modal-form .form-group {
  display: flex;
  flex-direction: column;
  gap: 6px;
}
.modal-form .form-label {
  font-size: 13px;
  font-weight: 500;
  color: var(--neutral-600);
}
.modal-form .form-label .required { color: var(--brand-accent-500); }
.modal-form .form-input {
  width: 100%;
  padding: 10px 14px;
  border: 1px solid var(--neutral-300);
  border-radius: var(--radius-md);
  font-size: 14px;
  font-family: inherit;
  color: var(--neutral-800);
  background: #fff;
  min-height: 44px;
  outline: none;
  transition: border-color 150ms ease, box-shadow 150ms ease;
}
.modal-form .form-input:focus {
  border-color: var(--brand-accent-500);
  box-shadow: 0 0 0 3px rgb(var(--brand-accent-500-rgb) / 0.1);
}
.modal-form .form-input::placeholder { color: var(--neutral-400); }
.modal-form .form-select {
  width: 100%;
  padding: 10px 36px 10px 14px;
  border: 1px solid var(--neutral-300);
  border-radius: var(--radius-md);
  font-size: 14px;
  font-family: inherit;
  color: var(--neutral-800);
  background: #fff;
  min-height: 44px;
  outline: none;
  transition: border-color 150ms ease, box-shadow 150ms ease;
  appearance: none;
  -webkit-appearance: none;
}
.modal-form .form-select:focus {
  border-color: var(--brand-accent-500);
  box-shadow: 0 0 0 3px rgb(var(--brand-accent-500-rgb) / 0.1);
}
.modal-form .select-wrapper {
  position: relative;
}
.modal-form .select-wrapper .select-arrow {
  position: absolute;
  right: 12px;
  top: 50%;
  transform: translateY(-50%);
  pointer-events: none;
  color: var(--neutral-400);
}


/* ===== BUTTON — Small ===== */
.btn-sm { padding: 7px 14px; min-height: 36px; }


/* ===== INPUT WITH ICON ===== */
.input-with-icon {
  position: relative;
  display: flex;
  align-items: center;
  max-width: 560px;
}
.input-with-icon .form-input {
  padding-left: 40px;
}
.input-with-icon .form-select {
  padding-left: 40px;
}

/* Input width variants */
.input-with-icon.input-wide, .input-wide { max-width: 560px; }
.input-with-icon.input-narrow { max-width: 200px; }
.input-with-icon.input-full { max-width: none; }

/* ===== INPUT ERROR STATE ===== */
.form-input.input-error {
  border-color: var(--error-500);
  box-shadow: 0 0 0 3px rgba(240,68,56,0.1);
}
.form-input.input-error:focus {
  border-color: var(--error-500);
  box-shadow: 0 0 0 3px rgba(240,68,56,0.15);
}
.field-error {
  display: none;
  align-items: center;
  gap: 6px;
  font-size: 12px;
  color: var(--error-500);
  margin-top: 6px;
}
.field-error.show {
  display: flex;
}

/* ===== STATUS DOT ===== */
.status-dot {
  width: 6px;
  height: 6px;
  border-radius: 50%;
  background: var(--success-500);
}

/* ===== SUCCESS BADGE (test mail / test SMS) ===== */
.test-success-badge {
  display: inline-block;
  padding: 2px 8px;
  border-radius: 999px;
  font-size: 11px;
  font-weight: 700;
  background: var(--success-50);
  color: var(--success-700);
}

/* ===== ACCOUNT CONNECT CARDS AND TEST RESULT (e-mail tab: Google / Microsoft, SMS tab: Twilio) ===== */
.gmail-connect-card, .gmail-connected-card, .twilio-connect-card, .twilio-connected-card {
  display: flex;
  align-items: center;
  gap: 16px;
  max-width: 560px;
  padding: 16px;
  border: 1px solid var(--neutral-200);
  border-radius: var(--radius-lg);
  background: #fff;
}
.gmail-connect-text, .twilio-connect-text, .gmail-connected-info, .twilio-connected-info { flex: 1; min-width: 0; }
.gmail-connect-title, .twilio-connect-title, .gmail-connected-label, .twilio-connected-title { font-size: 14px; font-weight: 600; color: var(--neutral-800); }
.gmail-connect-desc, .twilio-connect-desc { font-size: 13px; color: var(--neutral-500); margin-top: 2px; line-height: 1.45; }
.gmail-connected-info { display: flex; flex-direction: column; gap: 2px; }
.twilio-connected-info { display: flex; align-items: center; gap: 12px; }
.gmail-connected-email, .twilio-connected-phone { font-size: 13px; color: var(--neutral-500); }
.gmail-connected-icon { display: flex; flex-shrink: 0; }
.gmail-oauth-info { max-width: 560px; margin-top: 8px; font-size: 12px; color: var(--neutral-500); }
.btn-spinner { width: 16px; height: 16px; border: 2px solid rgba(255,255,255,0.3); border-top-color: #fff; border-radius: 50%; animation: testSpin 0.7s linear infinite; }
.test-success-message { font-size: 13px; color: var(--neutral-600); }

/* ===== CONFIRM MODAL ===== */
.confirm-modal-overlay {
  position: fixed;
  inset: 0;
  background: rgba(0,0,0,0.45);
  backdrop-filter: blur(4px);
  z-index: 10000;
  display: none;
  align-items: center;
  justify-content: center;
}
.confirm-modal-overlay.open {
  display: flex;
}
.confirm-modal {
  background: white;
  border-radius: var(--radius-lg);
  padding: 32px;
  max-width: 400px;
  width: 90%;
  text-align: center;
  box-shadow: var(--shadow-xl);
}
.confirm-modal-icon {
  width: 56px;
  height: 56px;
  border-radius: 50%;
  background: var(--error-50);
  color: var(--error-500);
  display: flex;
  align-items: center;
  justify-content: center;
  margin: 0 auto 16px;
}
.confirm-modal h3 { font-size: 18px; font-weight: 600; color: var(--neutral-900); margin-bottom: 8px; }
.confirm-modal p { font-size: 14px; color: var(--neutral-500); margin-bottom: 24px; line-height: 1.5; }
.confirm-modal-actions { display: flex; gap: 12px; justify-content: center; }

/* ===== BTN CANCEL ===== */
.btn-cancel { padding: 10px 24px; border-radius: var(--radius-md); border: 1px solid var(--neutral-300); background: white; color: var(--neutral-700); font-size: 14px; font-weight: 500; cursor: pointer; transition: background var(--transition-fast); touch-action: manipulation; }
.btn-cancel:hover { background: var(--neutral-50); }

/* ===== BTN DANGER (confirm modal's delete) ===== */
.btn-danger { padding: 10px 24px; border-radius: var(--radius-md); border: 1px solid var(--error-500); background: var(--error-500); color: white; font-size: 14px; font-weight: 500; cursor: pointer; transition: background var(--transition-fast); touch-action: manipulation; }
.btn-danger:hover { background: var(--error-700); border-color: var(--error-700); }

/* ===== BTN COPY ===== */
.btn-copy { display: inline-flex; align-items: center; gap: 6px; padding: 10px 16px; border-radius: var(--radius-md); border: 1px solid var(--neutral-300); background: white; color: var(--neutral-700); font-size: 14px; font-weight: 500; cursor: pointer; transition: background var(--transition-fast), border-color var(--transition-fast); touch-action: manipulation; white-space: nowrap; }
.btn-copy:hover { background: var(--neutral-50); border-color: var(--neutral-400); }
.btn-copy svg { flex-shrink: 0; }

/* Toggle Switch */
.toggle-row, .test-email-row {
  display: flex;
  align-items: center;
  gap: 12px;
}
.toggle-switch {
  position: relative;
  display: inline-block;
  width: 44px;
  height: 24px;
  flex-shrink: 0;
}
.toggle-switch input {
  opacity: 0;
  width: 0;
  height: 0;
}
.toggle-slider {
  position: absolute;
  cursor: pointer;
  top: 0; left: 0; right: 0; bottom: 0;
  background: var(--neutral-200);
  border-radius: 12px;
  transition: all 200ms ease;
}
.toggle-slider::before {
  content: '';
  position: absolute;
  height: 18px;
  width: 18px;
  left: 3px;
  bottom: 3px;
  background: #fff;
  border-radius: 50%;
  transition: all 200ms ease;
  box-shadow: 0 1px 3px rgba(0,0,0,0.15);
}
.toggle-switch input:checked + .toggle-slider {
  background: var(--brand-primary-500);
}
.toggle-switch input:checked + .toggle-slider::before {
  transform: translateX(20px);
}
.toggle-text {
  font-size: 14px;
  color: var(--neutral-700);
}

.pos-options {
  border: 1px solid var(--neutral-200);
  border-radius: var(--radius-lg);
  background: var(--neutral-50);
  padding: 0 10px;
  min-width: 140px;
  display: flex;
  flex-direction: column;
}
.pos-opt-item {
  display: flex;
  align-items: center;
  gap: 6px;
  flex: 1;
}
.pos-opt-label {
  font-size: 11px;
  font-weight: 500;
  color: var(--neutral-600);
  white-space: nowrap;
}
.pos-options .toggle-switch, .toggle-switch.small {
  width: 30px; height: 16px; flex-shrink: 0;
}
.pos-options .toggle-slider::before, .toggle-switch.small .toggle-slider::before {
  height: 12px; width: 12px; left: 2px; bottom: 2px;
}
.pos-options .toggle-switch input:checked + .toggle-slider::before, .toggle-switch.small input:checked + .toggle-slider::before {
  transform: translateX(14px);
}
.pos-options .pos-opt-item + .pos-opt-item {
  border-top: 1px solid var(--neutral-100);
}
.pos-opt-item:has(input:checked) .pos-opt-label {
  color: var(--brand-primary-600);
  font-weight: 600;
}

.print-slider-input {
  -webkit-appearance: none;
  appearance: none;
  width: 100%;
  height: 6px;
  border-radius: 3px;
  background: linear-gradient(to right, var(--brand-primary-500) 50%, var(--neutral-200) 50%);
  outline: none;
  cursor: pointer;
}
.print-slider-input::-webkit-slider-thumb {
  -webkit-appearance: none;
  appearance: none;
  width: 20px;
  height: 20px;
  border-radius: 50%;
  background: white;
  border: 2px solid var(--brand-primary-500);
  box-shadow: 0 1px 3px rgba(0,0,0,0.15);
  cursor: pointer;
  transition: box-shadow 0.15s ease;
}
.print-slider-input::-webkit-slider-thumb:hover {
  box-shadow: 0 0 0 4px rgb(var(--brand-primary-500-rgb) / 0.15);
}
.print-slider-input::-webkit-slider-thumb:active {
  box-shadow: 0 0 0 6px rgb(var(--brand-primary-500-rgb) / 0.2);
}
.print-slider-input::-moz-range-thumb {
  width: 20px;
  height: 20px;
  border-radius: 50%;
  background: white;
  border: 2px solid var(--brand-primary-500);
  box-shadow: 0 1px 3px rgba(0,0,0,0.15);
  cursor: pointer;
}

/* ===== FILE PICKER SETTING (FilePickerSettingComponent: Screens Animations / Voice selection, White Labeling, Sharing, Session Video, template editor) ===== */
.anim-steps-wrapper, .voice-steps-wrapper { display: flex; flex-direction: column; gap: 8px; max-width: 560px; }
.video-steps-list { max-width: 560px; }
.video-steps-list.video-steps-full { max-width: none; }
.vs-row {
  display: flex; align-items: center; gap: 12px;
  padding: 12px 16px; background: #fff;
  border: 1px solid var(--neutral-200); border-radius: var(--radius-lg);
}
.vs-info { flex: 1; min-width: 0; }
.vs-name { font-size: 14px; font-weight: 600; color: var(--neutral-800); }
.vs-desc { font-size: 13px; color: var(--neutral-500); margin-top: 2px; line-height: 1.45; overflow-wrap: anywhere; }
.vs-row.vs-disabled .vs-info { opacity: 0.5; }
.vs-progress-wrap { display: none; }
.vs-progress-wrap.active { display: block; flex: 0 0 80px; }
.vs-progress-bar { height: 6px; background: var(--neutral-200); border-radius: 3px; overflow: hidden; }
.vs-progress-fill { height: 100%; background: var(--brand-primary-500); border-radius: 3px; transition: width 200ms ease; }
.vs-actions { display: flex; align-items: center; gap: 6px; flex-shrink: 0; }
.vs-action-btn {
  position: relative; display: inline-flex; align-items: center; justify-content: center;
  width: 32px; height: 32px; padding: 0; border-radius: var(--radius-md);
  border: 1px solid var(--neutral-200); background: #fff; color: var(--neutral-500);
  font-family: inherit; cursor: pointer; touch-action: manipulation;
}
.vs-action-btn:hover { background: var(--neutral-50); color: var(--neutral-700); border-color: var(--neutral-300); }
.vs-play.vs-playing { background: var(--brand-primary-50); color: var(--brand-primary-600); }
.vs-tooltip {
  display: none; position: absolute; bottom: calc(100% + 6px); left: 50%; transform: translateX(-50%);
  padding: 4px 8px; border-radius: var(--radius-sm); background: var(--neutral-800); color: #fff;
  font-size: 12px; font-weight: 500; white-space: nowrap; pointer-events: none; z-index: 20;
}
.vs-action-btn:hover .vs-tooltip { display: block; }
.vs-type-backdrop { position: fixed; inset: 0; z-index: 1000; background: transparent; }
.vs-type-popover {
  position: absolute; top: calc(100% + 4px); right: 0; z-index: 1001;
  display: flex; flex-direction: column; gap: 2px; min-width: 140px; padding: 4px;
  background: #fff; border: 1px solid var(--neutral-200); border-radius: var(--radius-md); box-shadow: var(--shadow-lg);
}
.vs-type-option {
  display: flex; align-items: center; gap: 8px; width: 100%; padding: 8px 10px;
  border: none; border-radius: var(--radius-sm); background: none; text-align: left;
  font-size: 13px; font-weight: 500; font-family: inherit; color: var(--neutral-700); cursor: pointer;
}
.vs-type-option:hover { background: var(--neutral-50); color: var(--neutral-800); }
.vs-type-option svg { flex-shrink: 0; }

/* ===== THEME PRESETS (Screens Main, Sharing Activation) ===== */
.theme-presets { display: grid; grid-template-columns: repeat(3, 1fr); gap: 12px; max-width: 560px; }
.theme-preset-card {
  padding: 12px 14px; border: 1px solid var(--neutral-200); border-radius: 10px;
  background: #fff; cursor: pointer; transition: border-color 150ms ease;
}
.theme-preset-card:hover { border-color: var(--brand-primary-300); }
.theme-preset-card.selected { border-color: var(--brand-primary-500); background: var(--brand-primary-50); }
.theme-preset-colors { display: flex; align-items: center; gap: 4px; min-height: 16px; }
.tpc { width: 16px; height: 16px; border-radius: 50%; border: 1px solid var(--neutral-200); }
.theme-preset-name { margin-top: 8px; font-size: 13px; font-weight: 600; color: var(--neutral-800); }

/* ===== BROWSE CARD (template library, editor template pick) — the selectable grid card's look ===== */
.template-card {
  display: flex; flex-direction: column; position: relative;
  border: 2px solid var(--neutral-200); border-radius: 12px; padding: 8px;
  cursor: pointer; transition: all 150ms ease; background: #fff;
}
.template-card:hover { border-color: var(--brand-primary-300); box-shadow: var(--shadow-md); }
.template-card.browse-selected { border-color: var(--brand-primary-500); box-shadow: 0 0 0 2px rgb(var(--brand-primary-500-rgb) / 0.15); }
.template-card.browse-added { pointer-events: none; }
.template-card.browse-added .browse-check { display: none; }
.template-card-preview-wrap {
  flex: 1 1 auto; min-height: 0; position: relative; border-radius: 8px; overflow: hidden;
  background: var(--neutral-100); display: flex; align-items: center; justify-content: center;
}
.template-card-preview-wrap img { width: 100%; height: 100%; object-fit: contain; display: block; }
.browse-check {
  position: absolute; top: 6px; right: 6px; width: 22px; height: 22px;
  border-radius: 6px; border: 2px solid var(--neutral-300); background: #fff;
  display: flex; align-items: center; justify-content: center; z-index: 2;
  transition: all 150ms ease;
}
.browse-selected .browse-check { background: var(--brand-primary-500); border-color: var(--brand-primary-500); }
.browse-check svg { opacity: 0; transition: opacity 150ms ease; }
.browse-selected .browse-check svg { opacity: 1; }
.browse-badge {
  position: absolute; top: 6px; left: 6px; z-index: 2;
  padding: 2px 8px; font-size: 10px; font-weight: 600; letter-spacing: 0.02em;
  color: #fff; background: var(--brand-primary-500); border-radius: 6px;
  pointer-events: none;
}
.tpl-info-bar { flex-shrink: 0; padding: 8px 4px 4px; }
.tpl-info-name { display: block; font-size: 13px; font-weight: 600; color: var(--neutral-800); white-space: nowrap; overflow: hidden; text-overflow: ellipsis; }
.tpl-info-format { display: block; font-size: 11px; color: var(--neutral-400); margin-top: 2px; }

/* ===== ADJUSTMENT PANEL (camera page's Adjustments / Advanced Settings, PixCut printer's cut settings) ===== */
.cam-adjust-panel { border: 1px solid var(--neutral-200); border-radius: var(--radius-lg); background: #fff; }
.cam-adjust-header {
  padding: 12px 16px; border-bottom: 1px solid var(--neutral-200);
  font-size: 14px; font-weight: 600; color: var(--neutral-800);
}
.cam-adjust-body { padding: 16px; }


/* ===== FORM TABANI — Settings.UI.MAUI SettingsStyles'tan TASINDI (2026-10-16) =====
   select, etiket, ipucu, grup, input. Settings'e ozgu (.settings-label-desc, .toggle-row grup araligi,
   .input-narrow, dar ekran kurallari) Settings'te kaldi. */
/* Select / Dropdown */
.select-wrapper {
  position: relative;
  display: flex;
  align-items: center;
  max-width: 560px;
}
.form-select {
  width: 100%;
  padding: 10px 40px 10px 14px;
  border: 1px solid var(--neutral-300);
  border-radius: var(--radius-md);
  font-size: 14px;
  font-family: inherit;
  color: var(--neutral-800);
  background: #fff;
  appearance: none;
  -webkit-appearance: none;
  cursor: pointer;
  min-height: 44px;
  outline: none;
  transition: all 150ms ease;
}
.form-select:focus {
  border-color: var(--brand-accent-500);
  box-shadow: 0 0 0 3px rgb(var(--brand-accent-500-rgb) / 0.1);
}
.select-arrow {
  position: absolute;
  right: 14px;
  color: var(--neutral-400);
  pointer-events: none;
}
/* OK SELECT'IN KENDI STILINDE (Deniz onayi 2026-11-24; *Styles salt okunur kuralinin bilinçli istisnasi).
   appearance:none tarayicinin okunu kaldiriyor; eskiden ok her sayfada select'in yanina elle konan select-arrow
   simgesiyle geliyordu ve 3 sayfa (Badge Scanning, Device Settings, Interactive Prompt paneli) bunu unutmustu: liste
   duz yazi kutusu gibi gorunuyordu, hata yok. Artik ok burada (asagidaki select-arrow simgesinin aynisi: 16px, neutral-400).
   - Elle konan ok select'in HEMEN arkasindaysa gizlenir -> tek ok. 2026-11-24 olcumu: bu depoda 11, MosaicWall'da 9
     elle ok var, hepsi select'in hemen arkasinda. Arada baska eleman olursa iki ok gorunur.
   - !important: .modal-form .form-select icindeki background:#fff kisaltmasi (bu dosya, EventsStyles, OnboardingStyles)
     arka plan resmini de sifirliyor; important olmasa pencerelerdeki listeler oksuz kalirdi. Rengi o kisaltma belirler.
   - Pencerede elle ok right:12px'teydi (yukarida .modal-form .select-wrapper .select-arrow); ayni yer korunur. */
.form-select {
  background-image: url(""data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 24 24' fill='none' stroke='%2398A2B3' stroke-width='2' stroke-linecap='round'%3E%3Cpolyline points='6 9 12 15 18 9'/%3E%3C/svg%3E"") !important;
  background-repeat: no-repeat !important;
  background-position: right 14px center !important;
  background-size: 16px 16px !important;
}
.modal-form .form-select {
  background-position: right 12px center !important;
}
.form-select + .select-arrow {
  display: none;
}

/* Form Label */
.form-label {
  font-size: 13px;
  font-weight: 500;
  color: var(--neutral-600);
  margin-bottom: 6px;
  display: block;
}
.form-label .required { color: var(--brand-accent-500); }
.form-hint {
  font-size: 12px;
  color: var(--neutral-400);
  margin-bottom: 8px;
}

/* Form Group */
.form-group { display: flex; flex-direction: column; }
.form-group + .form-group {
  padding-top: 12px;
}

/* Form Input */
.form-input, .email-subject-input, .glambot-wp-field input, .glambot-roll-select, .glambot-wp input[type=number] {
  width: 100%;
  max-width: 560px;
  padding: 10px 14px;
  border: 1px solid var(--neutral-300);
  border-radius: var(--radius-md);
  font-size: 14px;
  font-family: inherit;
  color: var(--neutral-800);
  background: #fff;
  min-height: 44px;
  outline: none;
  transition: all 150ms ease;
}
.form-input:focus, .email-subject-input:focus, .glambot-wp-field input:focus, .glambot-roll-select:focus, .glambot-wp input[type=number]:focus {
  border-color: var(--brand-accent-500);
  box-shadow: 0 0 0 3px rgb(var(--brand-accent-500-rgb) / 0.1);
}
.form-input::placeholder, .email-subject-input::placeholder, .glambot-wp-field input::placeholder, .glambot-roll-select::placeholder {
  color: var(--neutral-400);
}
/* ===== RICH TEXT EDITOR (RichTextEditor: e-mail template, pause text, disclaimer) ===== */
.rich-text-editor {
  max-width: 560px; background: #fff; overflow: hidden;
  border: 1px solid var(--neutral-300); border-radius: var(--radius-md);
}
.email-subject-row { padding: 12px; border-bottom: 1px solid var(--neutral-200); }
.editor-toolbar {
  display: flex; align-items: center; flex-wrap: wrap; gap: 2px;
  padding: 6px 8px; background: var(--neutral-50);
}
.toolbar-btn {
  display: inline-flex; flex-direction: column; align-items: center; justify-content: center;
  width: 32px; height: 32px; padding: 0; border: none; border-radius: 6px;
  background: none; color: var(--neutral-600); font-family: inherit; cursor: pointer;
  transition: background 150ms ease, color 150ms ease;
}
.toolbar-btn:hover { background: var(--neutral-100); color: var(--neutral-800); }
.toolbar-btn.active { background: var(--brand-primary-50); color: var(--brand-primary-600); }
.toolbar-divider { width: 1px; height: 20px; background: var(--neutral-200); margin: 0 4px; }
/* ===== FORM HATA MESAJI — AiAssetsStyles'tan TASINDI (2026-10-16) ===== */
.form-error-msg { font-size: 12px; color: var(--error-500); margin-top: 2px; display: none; }
.form-input.input-error ~ .form-error-msg { display: block; }
.form-group.input-error .form-input { border-color: var(--error-500); box-shadow: 0 0 0 3px rgba(240,68,56,0.1); }
.form-group.input-error .form-error-msg { display: block; font-size: 12px; color: var(--error-500); margin-top: 4px; }
</style>");
        }
    }
}
