/*
 * Renders one constant style block for the consent screen: a full-height centred page holding a
 * card with a title, scrollable terms text and a decline/agree button pair. It reads --booth-*
 * custom properties and the modalSlideUp keyframes, neither of which is defined in this block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Stateless; rendering it adds these rules to the page.
/// </summary>
public class DisclaimerStyles : ComponentBase
{
    /// <summary>
    /// Emits the stylesheet as one markup frame at sequence 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // min-height is declared twice, so engines without dvh keep 100vh while others use the
        // dynamic viewport height. The terms text scrolls past 240px with a 4px scrollbar. Agree
        // has flex 2 to decline's 1, so it takes two thirds of the row after the 12px gap.
        __builder.AddMarkupContent(0, @"<style>
/* ===== DISCLAIMER SCREEN ===== */
.disclaimer-screen {
  width: 100%; min-height: 100vh; min-height: 100dvh;
  display: flex; align-items: center; justify-content: center;
  z-index: 5; position: relative; padding: 40px;
}
.disclaimer-card {
  max-width: 420px; width: 100%;
  background: var(--booth-card-bg); border: 1px solid var(--booth-card-border);
  border-radius: 24px; padding: 40px; backdrop-filter: blur(16px);
  animation: modalSlideUp 0.5s ease;
}
.disclaimer-icon {
  width: 64px; height: 64px; border-radius: 18px;
  background: var(--booth-glass-strong); margin: 0 auto 24px;
  display: flex; align-items: center; justify-content: center;
}
.disclaimer-icon svg { width: 28px; height: 28px; color: var(--booth-accent); }
.disclaimer-title {
  font-size: 28px; font-weight: 800; text-align: center; margin-bottom: 8px;
  background: var(--booth-cta-gradient);
  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;
}
.disclaimer-subtitle { text-align: center; color: var(--booth-text-secondary); font-size: 14px; margin-bottom: 28px; }
.disclaimer-text {
  font-size: 15px; line-height: 1.7; color: var(--booth-text-secondary);
  max-height: 240px; overflow-y: auto; margin-bottom: 32px; padding-right: 8px;
}
.disclaimer-text::-webkit-scrollbar { width: 4px; }
.disclaimer-text::-webkit-scrollbar-track { background: transparent; }
.disclaimer-text::-webkit-scrollbar-thumb { background: var(--booth-glass-strong); border-radius: 2px; }
.disclaimer-actions { display: flex; gap: 12px; }
.disclaimer-actions .btn-decline {
  flex: 1; padding: 16px; border-radius: 14px; font-size: 16px; font-weight: 600;
  border: 1.5px solid var(--booth-card-border); background: transparent;
  color: var(--booth-text-secondary); cursor: pointer; transition: all 0.2s;
}
.disclaimer-actions .btn-decline:hover { background: var(--booth-glass); color: var(--booth-text-primary); }
.disclaimer-actions .btn-agree {
  flex: 2; padding: 16px; border-radius: 14px; font-size: 16px; font-weight: 600;
  border: none; background: var(--booth-btn-primary); color: #fff;
  cursor: pointer; transition: all 0.2s;
}
.disclaimer-actions .btn-agree:hover { opacity: 0.9; transform: translateY(-1px); }
</style>");
    }
}
