/*
 * Emits the shared token style sheet and then the login page's own CSS, with no parameters or
 * state, so every render produces the same markup. The rules style the class names that LoginPage
 * writes, such as auth-input invalid, the disabled buttons and auth-lang-menu. They read two
 * families of custom properties: the --brand-* tokens from TokenStyles, and the --branded-*
 * colours that LoginPage sets inline on .auth-page. Every --branded-* read has a var() fallback,
 * so a colour the page leaves out, such as an unset --branded-btn-bg, gives the default gradient.
 * The two min-height declarations let engines that do not know dvh keep 100vh.
 */
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Styles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Style sheet of the sign-in screens (login and force update): the design tokens, with the
/// brand's --brand-* variables, then the login page's own rules.
/// </summary>
public class AuthStyles : ComponentBase
{
    /// <summary>
    /// The token block comes first, so the rules below can read --brand-surface-deepest and the
    /// --brand-primary-* scale. Branded colours (--branded-*) are set on the page root and fall
    /// back to the defaults written here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TokenStyles>(0);
        __builder.CloseComponent();
        // .auth-lang has a position and z-index 10, so it forms a stacking context. The backdrop's
        // z-index -1 then places it under the menu while its fixed inset 0 still covers the page.
        // The .auth-overlay z-index of 50 sits below the dialog host's 10001, so a dialog shows
        // above the purchase overlay. .auth-input:focus prefers --branded-primary-text and
        // otherwise uses --brand-primary-400.
        __builder.AddMarkupContent(1, @"<style>
/* ===== AUTH (LOGIN) PAGE ===== */
.auth-page {
  min-height: 100vh; min-height: 100dvh;
  display: flex; flex-direction: column; align-items: center; justify-content: center;
  padding: 32px 24px; position: relative;
  background: linear-gradient(180deg, var(--brand-surface-deepest) 0%, #1A1632 100%);
  color: #fff;
  font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif;
}
.auth-card {
  max-width: 440px; width: 100%;
  background: rgba(255,255,255,0.06); border: 1px solid rgba(255,255,255,0.1);
  border-radius: 18px; padding: 36px 32px; text-align: center;
  backdrop-filter: blur(20px);
  display: flex; flex-direction: column; gap: 14px;
}
.auth-logo img { height: 56px; max-width: 100%; object-fit: contain; }
.auth-app-name { font-size: 15px; font-weight: 600; color: rgba(255,255,255,0.8); }
.auth-title { font-size: 26px; font-weight: 700; margin: 8px 0 0 0; color: #fff; }
.auth-subtitle { font-size: 14px; color: rgba(255,255,255,0.7); line-height: 1.5; margin: 0 0 8px 0; }
.auth-banner {
  padding: 10px 12px; border-radius: 8px; font-size: 13px;
  background: rgba(255,180,60,0.12); border: 1px solid rgba(255,180,60,0.3); color: #ffd9a0;
}
.auth-label { text-align: left; font-size: 13px; color: rgba(255,255,255,0.7); }
.auth-input {
  width: 100%; box-sizing: border-box; padding: 14px 16px; border-radius: 12px;
  border: 1px solid rgba(255,255,255,0.15); background: rgba(0,0,0,0.25);
  color: #fff; font-size: 15px; outline: none;
}
.auth-input:focus { border-color: var(--branded-primary-text, var(--brand-primary-400)); }
.auth-input.invalid { border-color: rgba(255,80,80,0.6); }
.auth-field-error { text-align: left; font-size: 12px; color: #ffb4b4; }
.btn-primary, .btn-secondary {
  width: 100%; padding: 15px 24px; border-radius: 12px;
  font-size: 16px; font-weight: 600; cursor: pointer; touch-action: manipulation;
  transition: transform 150ms ease, box-shadow 150ms ease, opacity 150ms ease;
}
.btn-primary {
  border: none;
  background: var(--branded-btn-bg, linear-gradient(135deg, #6E5BFF 0%, var(--brand-primary-400) 100%));
  color: var(--branded-btn-text, #fff);
}
.btn-primary:hover { transform: translateY(-1px); box-shadow: 0 8px 24px rgba(110,91,255,0.35); }
.btn-secondary { background: transparent; border: 1px solid rgba(255,255,255,0.25); color: #fff; }
.btn-primary:disabled, .btn-secondary:disabled { opacity: 0.6; cursor: not-allowed; transform: none; box-shadow: none; }
.btn-link {
  background: none; border: none; padding: 6px; cursor: pointer; font-size: 14px;
  color: var(--branded-primary-text, #9BC4FF);
}
.btn-link:disabled { opacity: 0.5; cursor: not-allowed; }
.auth-row { display: flex; justify-content: space-between; gap: 8px; }
.auth-divider { display: flex; align-items: center; gap: 12px; color: rgba(255,255,255,0.5); font-size: 13px; }
.auth-divider::before, .auth-divider::after { content: ''; flex: 1; height: 1px; background: rgba(255,255,255,0.15); }
.auth-progress { display: flex; align-items: center; justify-content: center; gap: 10px; font-size: 14px; color: rgba(255,255,255,0.8); }
.auth-spinner {
  width: 22px; height: 22px; border-radius: 50%;
  border: 3px solid rgba(255,255,255,0.2); border-top-color: #fff;
  animation: authSpin 0.9s linear infinite;
}
@keyframes authSpin { to { transform: rotate(360deg); } }
.auth-error {
  padding: 12px; border-radius: 8px; font-size: 13px;
  background: rgba(255,80,80,0.12); border: 1px solid rgba(255,80,80,0.3); color: #ffb4b4;
}
.auth-social-proof { display: flex; justify-content: center; gap: 24px; font-size: 12px; color: rgba(255,255,255,0.6); margin-top: 6px; }
.auth-social-proof > div { display: flex; flex-direction: column; gap: 2px; }
.auth-rating-value { font-size: 15px; font-weight: 700; color: #fff; }
.auth-footer { display: flex; justify-content: center; gap: 8px; font-size: 12px; margin-top: 4px; }
.auth-link { color: rgba(255,255,255,0.6); text-decoration: underline; cursor: pointer; }
.auth-footer-sep { color: rgba(255,255,255,0.3); }
.auth-version { font-size: 11px; color: rgba(255,255,255,0.4); }
.auth-lang { position: absolute; top: 16px; right: 16px; text-align: left; z-index: 10; }
.auth-lang-toggle {
  background: rgba(255,255,255,0.08); border: 1px solid rgba(255,255,255,0.15);
  color: #fff; border-radius: 999px; padding: 8px 14px; font-size: 13px; cursor: pointer;
}
.auth-lang-menu {
  list-style: none; margin: 6px 0 0 0; padding: 6px; position: absolute; right: 0;
  min-width: 160px; background: #1A1632; border: 1px solid rgba(255,255,255,0.12); border-radius: 10px;
}
.auth-lang-menu li { padding: 8px 10px; border-radius: 6px; font-size: 13px; cursor: pointer; }
/* Under the open menu: a click anywhere else closes it. */
.auth-lang-backdrop { position: fixed; inset: 0; z-index: -1; }
.auth-lang-menu li:hover, .auth-lang-menu li.selected { background: rgba(255,255,255,0.08); }
.auth-overlay {
  position: fixed; inset: 0; z-index: 50;
  display: flex; flex-direction: column; align-items: center; justify-content: center; gap: 14px;
  background: rgba(12,10,29,0.85); font-size: 15px;
}
</style>");
    }
}
