/*
 * Renders one constant style block for a lead-capture survey: a fixed full-screen layer that
 * centres a scrollable card. The card holds a title, subtitle, step progress bar, text inputs,
 * single-choice buttons, validation messages and skip/submit actions. State is shown by classes
 * the markup toggles: .done and .current on progress steps, .selected on choices and .input-error
 * on inputs. The title and subtitle paint --booth-primary-fill and --booth-secondary-fill through
 * their text via background-clip, so a gradient value still shows as a gradient.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Stateless; its only output is the survey stylesheet.
/// </summary>
public class PhotoLeadFormStyles : ComponentBase
{
    /// <summary>
    /// Writes all rules as one markup frame at sequence 0, the same string on every render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The layout rules carry !important so they win over other rules on the same properties.
        // The card width is min(480px, 100vw − 48px); on a 400px-wide screen that is 352px,
        // matching the screen's 24px padding on each side. Inputs and choices keep a 44px minimum
        // height for touch, and touch-action: manipulation turns off double-tap zoom on the
        // buttons. Error colours fall back to #F04438 when --booth-error is unset. A selected
        // choice gets a ✓ prefix. At 600px wide or less, the card's max-height drops to 100vh −
        // 150px.
        __builder.AddMarkupContent(0, @"<style>
/* ===== SURVEY SCREEN ===== */
.survey-screen {
  position: fixed !important;
  inset: 0 !important;
  display: flex !important;
  align-items: center !important;
  justify-content: center !important;
  z-index: 5;
  padding: 24px !important;
  box-sizing: border-box !important;
}
.survey-card {
  width: min(480px, calc(100vw - 48px)) !important;
  background: var(--booth-card-bg); border: 1px solid var(--booth-card-border);
  border-radius: 24px; padding: 36px 44px !important; backdrop-filter: blur(16px);
  animation: modalSlideUp 0.5s ease;
  max-height: calc(100vh - 48px); overflow-y: auto;
  position: relative; z-index: 11;
  box-sizing: border-box !important;
}
.survey-card::-webkit-scrollbar { width: 4px; }
.survey-card::-webkit-scrollbar-track { background: transparent; }
.survey-card::-webkit-scrollbar-thumb { background: var(--booth-glass-strong); border-radius: 2px; }

.survey-title {
  font-size: 24px; font-weight: 800; text-align: center; margin-bottom: 4px;
  /* Tema PRIMARY rengine bağlı (touch-to-start CtaTextStyle ile aynı: solid → düz renk, gradient → gradient). */
  background: var(--booth-primary-fill);
  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;
}
.survey-subtitle {
  text-align: center; font-size: 14px; margin-bottom: 20px;
  /* Tema SECONDARY rengine bağlı (solid/gradient farkı korunur). */
  background: var(--booth-secondary-fill);
  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;
}

.survey-progress {
  display: flex; gap: 4px; margin-bottom: 20px;
}
.survey-progress .step {
  flex: 1; height: 3px; border-radius: 2px;
  background: var(--booth-glass);
  transition: background 0.3s;
}
.survey-progress .step.done { background: var(--booth-accent); }
.survey-progress .step.current { background: var(--booth-accent-gradient); }

.survey-field { margin-bottom: 12px; }
.survey-field label {
  display: block; font-size: 13px; font-weight: 600; margin-bottom: 6px;
  color: var(--booth-text-primary);
}
.survey-field label .required { color: var(--booth-error, #F04438); margin-left: 2px; }
.survey-field input {
  width: 100%; padding: 11px 14px; border-radius: 10px; min-height: 44px;
  border: 1.5px solid var(--booth-card-border);
  background: var(--booth-card-bg); color: var(--booth-text-primary);
  font-size: 14px; outline: none; transition: border-color 0.2s;
  font-family: inherit;
}
.survey-field input::placeholder { color: var(--booth-text-muted); }
.survey-field input:focus { border-color: var(--booth-accent); }
.survey-field input.input-error { border-color: var(--booth-error, #F04438); }

.survey-choices { display: flex; flex-direction: column; gap: 8px; }
.survey-choice {
  width: 100%; padding: 12px 16px; border-radius: 12px; min-height: 44px;
  border: 1.5px solid var(--booth-card-border);
  background: var(--booth-card-bg); color: var(--booth-text-secondary);
  font-size: 14px; font-weight: 500; cursor: pointer;
  transition: all 0.2s; display: flex; align-items: center;
  touch-action: manipulation; box-sizing: border-box;
}
.survey-choice:hover { border-color: var(--booth-card-border-hover); color: var(--booth-text-primary); }
.survey-choice.selected {
  border-color: var(--booth-accent); background: rgba(var(--booth-accent-rgb), 0.15);
  color: var(--booth-text-primary);
}
.survey-choice.selected::before { content: '✓ '; font-weight: 700; }

.survey-error-msg {
  font-size: 12px; color: var(--booth-error, #F04438); margin-top: 4px;
}

.survey-actions { display: flex; gap: 10px; margin-top: 16px; }
.survey-actions .btn-skip {
  flex: 1; padding: 13px; border-radius: 12px; font-size: 15px; font-weight: 600;
  border: 1.5px solid var(--booth-card-border); background: transparent;
  color: var(--booth-text-secondary); cursor: pointer; transition: all 0.2s;
  touch-action: manipulation;
}
.survey-actions .btn-skip:hover { background: var(--booth-glass); }
.survey-actions .btn-submit {
  flex: 2; padding: 13px; border-radius: 12px; font-size: 15px; font-weight: 600;
  border: none; background: var(--booth-btn-primary); color: #fff;
  cursor: pointer; transition: all 0.2s; touch-action: manipulation;
}
.survey-actions .btn-submit:hover { opacity: 0.9; transform: translateY(-1px); }

/* Mobil: kart yüksekliğini kıs + üst/alt boşluk bırak → GERİ DÖN (sol-üst) ve alttaki dashboard
   butonuyla çakışmasın. Kart dikeyde ortalı; max-height düşünce üst+alt nefes payı oluşur. */
@media (max-width: 600px) {
  .survey-screen { padding: 16px !important; }
  .survey-card {
    padding: 22px 20px !important;
    max-height: calc(100vh - 150px);
  }
  .survey-title { font-size: 20px; margin-bottom: 2px; }
  .survey-subtitle { font-size: 13px; margin-bottom: 14px; }
}
</style>");
    }
}
