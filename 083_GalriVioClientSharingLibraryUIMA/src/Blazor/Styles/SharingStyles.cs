/*
 * Supplies the stylesheet for the photo-sharing result screen as a Blazor component, so placing it
 * in a page injects one <style> block that styles the photo preview, share buttons, QR card,
 * result queue, form and thank-you overlays, fullscreen view and confetti. It holds no state and
 * takes no parameters; the surrounding markup drives every visual change by toggling classes such
 * as open, sent, sending, active and photo-darkened, the disabled attribute, and the data-size
 * attribute (small, medium or large) on the result container. Stacking is fixed by z-index:
 * preview 5, QR backdrop 8, buttons and queue 10, expanded QR card 20, timeout bar 30, form
 * overlay 50, confetti 55, thank-you overlay 60, and the fullscreen overlay 2000 to 2002 above
 * everything.
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// A markup-free component that exists only to emit the style block, so it can be dropped into any
/// layout that needs these rules without a separate CSS file; rendering it twice would insert the
/// same rules twice, and since every selector is identical the later copy simply wins with the same
/// values.
/// </summary>
public class SharingStyles : ComponentBase
{
    /// <summary>
    /// Builds the render tree by hand with a single frame instead of using Razor markup, and
    /// renders identical output on every call because nothing it emits depends on parameters or
    /// fields.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, """
<style>
/* ===== SHARING SCREEN ===== */
.sharing-result {
  position: fixed; z-index: 5;
  display: flex; align-items: center; justify-content: center;
}
/* BoothLayout @media (max-width:1023px) `.sharing-result {width:100%; padding:8px 24px;}` veriyor (design mockup'tan kalma, body.scrollable akışı için). Bu runtime'da .sharing-result'u zorla 100vw yapıp _posResult'un yatay konum değişimini görünmez kılıyor — özellikle mobile landscape (viewport ~900px) etkilenir. Width/padding'i geri auto/0'a alıyoruz ki position grid çalışsın. */
@media (max-width: 1023px) {
  .sharing-result { width: auto !important; padding: 0 !important; }
}
.photo-frame {
  position: relative;
  border-radius: 20px; overflow: hidden;
  box-shadow: 0 24px 64px rgba(0,0,0,0.4);
  border: 2px solid var(--booth-card-border);
  line-height: 0;
  animation: photoReveal 0.8s ease;
  perspective: 1000px;
}
@keyframes photoReveal {
  0% { transform: scale(0.95); opacity: 0; }
  100% { transform: scale(1); opacity: 1; }
}
.photo-frame img, .photo-frame video {
  display: block; max-width: calc(100vw - 480px); max-height: calc(100vh - 200px);
  transition: opacity 0.25s ease;
  transform-style: preserve-3d; backface-visibility: hidden;
}
/* Large: .sharing-result FULL-VIEWPORT flex container olur, photo-frame görüntüyü SARAR (hug) ve ResultPos
   → flex hizalama (--result-justify=yatay/sütun, --result-align=dikey/satır) ile konumlanır. Neden bu yapı:
   frame görüntüyü sardığı için okların (.result-nav), fullscreen butonun ve watermark'ın (hepsi photo-frame
   ÇOCUĞU) otomatik görüntünün kenarına oturması sağlanır — frame'i tam-ekran yapınca bunlar ekran kenarına
   kaçıyordu. Flex hizalama child'ı container İÇİNDE tutar → hiçbir konumda kenardan KESİLMEZ (frame ≤ viewport).
   contain-hug → sündürme yok. Tek kural (orientation/platform-bağımsız; portrait/landscape ayrı gerekmez). */
.sharing-result[data-size="large"] {
  position: fixed !important;
  top: 0 !important; left: 0 !important; right: 0 !important; bottom: 0 !important;
  width: 100vw !important; height: 100vh !important;
  transform: none !important;
  padding: 0 !important;
  justify-content: var(--result-justify, center) !important;
  align-items: var(--result-align, center) !important;
}
.sharing-result[data-size="large"] .photo-frame {
  max-width: 100vw !important; max-height: 100vh !important;
  /* Frame artık görüntüyü sardığı için (tam-ekran değil) radius görüntünün köşesini yuvarlar → temiz kart
     görünümü (Small/Medium ile tutarlı). border/shadow yok — full-bleed'de sade dursun. */
  border-radius: 20px !important; border: none !important; box-shadow: none !important;
  flex-shrink: 0 !important;
}
.sharing-result[data-size="large"] .photo-frame img,
.sharing-result[data-size="large"] .photo-frame video {
  width: auto !important; height: auto !important;
  max-width: 100vw !important; max-height: 100vh !important;
  object-fit: contain !important;
}
/* Medium ≈ %85 ekran yüksekliği; Small ≈ %65 ekran yüksekliği (screen preview mockup ile aynı Small/Medium oranı ~76%) */
/* max() güvencesi: landscape mobil gibi kısa ekranlarda calc() negatife düşmesin (örn. 390px ekranda 380px çıkarılınca 10px olur) */
.sharing-result[data-size="medium"] .photo-frame img,
.sharing-result[data-size="medium"] .photo-frame video { max-height: max(calc(100vh - 160px), 55vh); max-width: calc(100vw - 320px); }
.sharing-result[data-size="small"]  .photo-frame img,
.sharing-result[data-size="small"]  .photo-frame video { max-height: max(calc(100vh - 380px), 45vh); max-width: calc(100vw - 560px); }

/* Portrait monitor: Medium/Small için Settings Sharing preview ile birebir oran (Medium 85vw, Small 73vw).
   Portrait'te sabit-px chrome subtraction çok kalın gap bırakıyor → viewport-yüzdesine geçilir. Large BURADA
   YOK — yukarıdaki tek global kural (full-viewport frame + object-position) her orientation'da geçerli. */
@media (orientation: portrait) {
  .sharing-result[data-size="medium"] .photo-frame img,
  .sharing-result[data-size="medium"] .photo-frame video { max-width: 85vw; }
  .sharing-result[data-size="small"]  .photo-frame img,
  .sharing-result[data-size="small"]  .photo-frame video { max-width: 73vw; }
}

/* Action buttons */
.sharing-actions {
  position: fixed; z-index: 10;
  display: flex; flex-direction: column; gap: 8px;
  animation: fadeIn 0.5s ease 0.2s both;
}
.sharing-action-btn {
  padding: 14px 20px; border-radius: 14px; font-size: 15px; font-weight: 600;
  cursor: pointer; transition: all 0.2s; border: none;
  backdrop-filter: blur(8px); min-height: 44px;
}
.sharing-action-btn.pill { border-radius: 28px; }
.sharing-action-btn.done { background: var(--booth-btn-primary); color: var(--booth-text-primary); }
.sharing-action-btn.done:hover { opacity: 0.9; }
.sharing-action-btn.use-again, .sharing-action-btn.retake {
  background: var(--booth-btn-primary); color: var(--booth-text-primary); opacity: 0.75;
  border: none;
}
.sharing-action-btn.use-again:hover, .sharing-action-btn.retake:hover {
  opacity: 1;
}

/* Share options */
.sharing-options {
  position: fixed; z-index: 10;
  display: flex; flex-direction: column; gap: 6px;
}

/* Share button cards */
.share-btn-card {
  position: relative;
  display: flex; align-items: center; gap: 8px;
  padding: 8px 12px; border-radius: 10px;
  background: var(--booth-btn-primary); border: none;
  cursor: pointer; transition: all 0.2s; backdrop-filter: blur(8px);
  opacity: 0.85;
}
/* 2x6 birleştir kuyruk rozeti (0/2, 1/2, 2/2, PRINTING) — buton metninden bağımsız, her zaman görünür
   (icon-only modda da). Genişlik metne göre büyür (PRINTING gibi uzun metinlerde daire değil pil şekli). */
.share-btn-badge {
  position: absolute; top: -6px; right: -6px; z-index: 1;
  min-width: 18px; height: 18px; padding: 0 6px;
  white-space: nowrap;
  border-radius: 999px;
  background: var(--booth-accent, #F43F5E); color: #fff;
  font-size: 10px; font-weight: 700; line-height: 1; letter-spacing: 0.2px;
  display: flex; align-items: center; justify-content: center;
  box-shadow: 0 1px 3px rgba(0,0,0,0.35);
}
.share-btn-card:hover { opacity: 1; }
.share-btn-card.sent { border-color: rgba(18,183,106,0.4); background: rgba(18,183,106,0.12); }
.share-btn-icon {
  width: 32px; height: 32px; border-radius: 8px;
  display: flex; align-items: center; justify-content: center; flex-shrink: 0;
}
.share-btn-icon.email { background: linear-gradient(135deg, #9E77ED, #7F56D9); }
.share-btn-icon.sms { background: linear-gradient(135deg, #2ED3B7, #15B79E); }
.share-btn-icon.whatsapp { background: linear-gradient(135deg, #25D366, #128C7E); }
.share-btn-icon.airdrop { background: linear-gradient(135deg, #53B1FD, #2E90FA); }
.share-btn-icon.print { background: linear-gradient(135deg, #FF6B81, #F43F5E); }
.share-btn-icon.export { background: linear-gradient(135deg, #F79009, #DC6803); }
.share-btn-icon svg { width: 16px; height: 16px; color: #fff; }
.share-btn-label { font-size: 13px; font-weight: 600; color: var(--booth-text-primary); }
.share-btn-card .sent-check { display: none; color: var(--booth-success); flex-shrink: 0; }
.share-btn-card.sent .sent-check { display: block; }
.share-btn-card:active { transform: scale(0.95); }
@keyframes btnPulse {
  0% { box-shadow: 0 0 0 0 var(--booth-accent); }
  70% { box-shadow: 0 0 0 8px transparent; }
  100% { box-shadow: 0 0 0 0 transparent; }
}
.share-btn-card.sending { animation: btnPulse 1s ease; }

/* Özel eylem (SharingActionInfo) çalışma-zamanı durumları: IsEnabled=false ya da busy iken
   buton soluk + tıklanamaz; busy'de ikon yerine spinner (SharingPage otomatik yönetir). */
.share-btn-card[disabled] { opacity: 0.5; pointer-events: none; cursor: default; }
.share-btn-spinner {
  display: block; width: 20px; height: 20px; box-sizing: border-box;
  border: 3px solid color-mix(in srgb, currentColor 25%, transparent);
  border-top-color: currentColor; border-radius: 50%;
  animation: shareBtnSpin 0.8s linear infinite;
  will-change: transform;
}
@keyframes shareBtnSpin { to { transform: rotate(360deg); } }

/* QR Section */
.sharing-qr {
  position: fixed; z-index: 10;
  background: var(--booth-card-bg); border: 1px solid var(--booth-card-border);
  border-radius: 18px; padding: 16px; text-align: center;
  backdrop-filter: blur(12px);
  animation: fadeIn 0.5s ease 0.4s both;
  overflow: visible;
  cursor: pointer;
  transition: transform 0.2s ease, box-shadow 0.2s ease;
}
.sharing-qr:hover {
  transform: translateY(-50%) scale(1.05);
  box-shadow: 0 8px 32px rgba(var(--booth-accent-rgb), 0.30);
}
.sharing-qr:active { transform: translateY(-50%) scale(0.97); }
.qr-box {
  width: 130px; height: 130px; margin: 0 auto 8px;
  background: #fff; border-radius: 10px; padding: 10px;
  display: flex; align-items: center; justify-content: center;
  position: relative;
}
.qr-box img { width: 100%; height: 100%; object-fit: contain; }
.qr-label { font-size: 12px; color: var(--booth-text-secondary); }

/* Photo darkening when QR expanded (XAML ImageOverlay equivalent) */
.photo-frame.photo-darkened::after {
  content: '';
  position: absolute; inset: 0;
  background: rgba(0,0,0,0.65);
  border-radius: inherit;
  z-index: 2;
  animation: fadeIn 0.2s ease;
  pointer-events: none;
}

/* QR Expand Overlay */
.qr-expand-backdrop {
  position: fixed; inset: 0; z-index: 8;
  background: rgba(0,0,0,0.50);
  animation: fadeIn 0.2s ease;
  cursor: pointer;
}
.qr-expand-card {
  position: fixed; top: 50%; left: 50%;
  transform: translate(-50%, -50%);
  z-index: 20;
  background: #fff; border-radius: 24px;
  padding: 28px 28px 22px;
  display: flex; flex-direction: column; align-items: center; gap: 14px;
  cursor: pointer;
  animation: qrCodePop 0.35s cubic-bezier(0.34, 1.56, 0.64, 1);
}
.qr-expand-box {
  width: 260px; height: 260px;
  display: flex; align-items: center; justify-content: center;
}
.qr-expand-box img { width: 100%; height: 100%; object-fit: contain; display: block; }
.qr-expand-label {
  font-size: 15px; color: #333; font-weight: 600; letter-spacing: 0.01em;
}
@keyframes qrCodePop {
  0%   { transform: translate(-50%, -50%) scale(0.5); opacity: 0; }
  100% { transform: translate(-50%, -50%) scale(1);   opacity: 1; }
}

/* Gallery button in sharing */
.sharing-gallery {
  position: fixed; z-index: 10;
  display: flex; align-items: center; gap: 8px;
  padding: 10px 16px; border-radius: 12px;
  background: var(--booth-glass-strong); border: 1px solid var(--booth-card-border);
  cursor: pointer; transition: all 0.2s; text-decoration: none;
  color: var(--booth-text-secondary); font-size: 13px; font-weight: 600;
  backdrop-filter: blur(8px);
  animation: fadeIn 0.5s ease 0.4s both;
}
.sharing-gallery:hover { background: rgba(255,255,255,0.2); color: var(--booth-text-primary); }
.sharing-gallery svg { width: 18px; height: 18px; }

/* Result queue */
.sharing-queue {
  position: fixed; z-index: 10;
  display: flex; flex-direction: column; gap: 6px;
  max-height: calc(100vh - 120px); overflow-y: auto;
  width: 150px;
  animation: fadeIn 0.5s ease 0.2s both;
}
.queue-item {
  display: flex; align-items: center; gap: 8px;
  padding: 5px 8px; border-radius: 10px;
  background: var(--booth-glass-strong); border: 1.5px solid var(--booth-card-border);
  cursor: pointer; transition: all 0.2s; backdrop-filter: blur(8px);
}
.queue-item:hover { background: rgba(255,255,255,0.2); }
.queue-item.active { border-color: var(--booth-accent); background: rgba(var(--booth-accent-alt-rgb), 0.12); }
.queue-thumb { width: 28px; height: 28px; border-radius: 6px; object-fit: cover; flex-shrink: 0; }
.queue-info { flex: 1; min-width: 0; display: flex; flex-direction: column; gap: 1px; }
.queue-status { font-size: 11px; font-weight: 600; }
.queue-status.complete { color: var(--booth-success); }
.queue-status.rendering { color: var(--booth-accent); }

/* Form overlay */
.form-overlay {
  position: fixed; inset: 0; z-index: 50;
  display: none; align-items: center; justify-content: center;
  background: rgba(0,0,0,0.4); backdrop-filter: blur(4px);
}
.form-overlay.open { display: flex; }
.share-form-overlay {
  display: none; flex-direction: column; gap: 12px;
  width: 360px; max-width: calc(100vw - 32px);
  background: var(--booth-card-bg); border: 1px solid var(--booth-card-border);
  border-radius: 16px; padding: 20px; backdrop-filter: blur(16px);
  box-shadow: 0 16px 48px rgba(0,0,0,0.3);
  animation: formPop 0.25s ease;
}
.share-form-overlay.open { display: flex; }
.share-form-overlay .form-title { font-size: 16px; font-weight: 600; }
.share-form-overlay input {
  width: 100%; padding: 14px 16px; border-radius: 12px;
  border: 1.5px solid var(--booth-card-border);
  background: var(--booth-card-bg); color: var(--booth-text-primary);
  font-size: 16px; outline: none; transition: border-color 0.2s; font-family: inherit;
}
.share-form-overlay input::placeholder { color: var(--booth-text-muted); }
.share-form-overlay input:focus { border-color: var(--booth-accent); }
.share-form-overlay .form-btn {
  padding: 14px; border-radius: 12px; font-size: 15px; font-weight: 600;
  border: none; background: var(--booth-btn-primary); color: #fff;
  cursor: pointer; transition: all 0.2s;
}
/* Dialog butonlarında :hover YOK (saha fix'i 2026-07-03): Windows dokunmatiğinde tap, elementi
   "sanal imleç altında" bırakır ve hover state YAPIŞIR (buton mor/basılı görünümde kalıyordu).
   @media (hover:hover) da çözmez — mouse bağlı Windows'ta sorgu touch'ta bile TRUE döner.
   Basılı-anı geri bildirimi :active'de (parmak kalkınca kendiliğinden gider); mouse'ta ufak
   hover highlight kaybı kiosk kullanımında kabul edilebilir. */

/* Kapatma (X) butonu — sağ üst köşe, net görünür ikon */
.share-form-overlay .form-close {
  flex-shrink: 0; width: 32px; height: 32px; padding: 0;
  display: inline-flex; align-items: center; justify-content: center;
  border: none; border-radius: 50%;
  background: var(--booth-card-border); color: var(--booth-text-primary);
  cursor: pointer; transition: background 0.15s ease, color 0.15s ease;
}
.share-form-overlay .form-close svg { width: 16px; height: 16px; display: block; }
.share-form-overlay .form-close:active { transform: scale(0.92); background: var(--booth-btn-primary); color: #fff; }

/* touch-action:manipulation ŞART (mobil-perf kuralı + saha fix'i 2026-07-02): tanımsızken WebView2,
   hızlı ardışık tap'lerde double-tap-zoom gesture arbitration'ı çalıştırıyor; kiosk'ta touch pipeline
   asılı kalıp DOKUNMATİĞİN TAMAMEN ÖLMESİNE yol açıyordu (müşteri debug.log: quantity +'ya hızlı
   basışlar sonrası .NET/render sağlıklı ama touch event'leri kesildi). manipulation = 300ms tap
   gecikmesi ve zoom arbitration devre dışı → gesture recognizer stuck senaryosu kapanır. */
.share-form-overlay button, .share-form-overlay input,
.result-nav, .sharing-fullscreen-btn, .action-btn, .share-btn {
  touch-action: manipulation;
}
/* DENETİM NOTU (2026-07-27, Blink/Chromium kaynak araştırması): bu bloğu ".share-btn-card" vb.
   ile GENİŞLETMEK GEREKMİYOR ve Windows'ta hiçbir etkisi olmaz — bilerek genişletilmedi:
     1) Efektif touch-action, elemanın kendi değeri ile ATALARININ KESİŞİMİdir. BoothBase body'ye
        "touch-action: none" (scrollable'da "pan-y") veriyor; double-tap-zoom biti (kDoubleTapZoom)
        yalnız "auto" içinde bulunduğu için zaten TÜM torunlarda düşmüş durumda. Torunda
        "manipulation" yazmak atadaki "none"ı GEVŞETMEZ de (AND).
     2) Windows/WebView2'de double-tap zoom platform düzeyinde derleme zamanı kapalı
        (kDoubleTapPlatformSupport yalnız ChromeOS; double_tap_to_zoom_enabled = Android||Apple)
        → kaldırılacak 300 ms tap gecikmesi HİÇ YOK.
   Yani yukarıdaki 2026-07-02 fix'inin dokunmatik-ölümü değeri Android/iOS WebView hedefleri için
   anlamlı; Windows kiosk'ta latency etkisi sıfır. Donma/çift-tıklama sebebi burada DEĞİL. */

/* Adet (+/-) butonları — yuvarlak, görünür sembol */
.share-form-overlay .copy-btn {
  width: 44px; height: 44px; padding: 0; border-radius: 50%;
  display: inline-flex; align-items: center; justify-content: center;
  border: 1.5px solid var(--booth-card-border);
  background: var(--booth-card-bg); color: var(--booth-text-primary);
  font-size: 24px; font-weight: 600; line-height: 1;
  cursor: pointer; transition: border-color 0.15s ease, color 0.15s ease, transform 0.1s ease;
  -webkit-user-select: none; user-select: none;
}
.share-form-overlay .copy-btn:active { transform: scale(0.9); border-color: var(--booth-accent); color: var(--booth-accent); }
.share-form-overlay .copy-count {
  min-width: 40px; text-align: center;
  font-size: 22px; font-weight: 700; color: var(--booth-text-primary);
}

/* Loading sırasında resim yokken frame boyutu için placeholder */
.photo-frame-placeholder {
  display: block;
  height: calc(100vh - 160px);
  max-height: calc(100vh - 160px);
  max-width: calc(100vw - 480px);
  aspect-ratio: 2 / 3;
  background: transparent;
}

/* Preview loading overlay */
/* AI hata karti (Ekip 2026-11-10: hata metni yukleme katmaninin ustune biniyordu, tasarim cirkindi). Yalniz yeni sinif. */
.sharing-error-overlay {
  position: absolute; inset: 0; z-index: 11;
  background: rgba(0, 0, 0, 0.55);
  display: flex; align-items: center; justify-content: center;
  border-radius: inherit; padding: 24px;
  animation: fadeIn 0.2s ease;
}
.sharing-error-card {
  max-width: 420px; width: 100%;
  background: rgba(20, 16, 32, 0.92);
  border: 1px solid rgba(255, 255, 255, 0.12);
  border-radius: 20px; padding: 28px 24px;
  display: flex; flex-direction: column; align-items: center; gap: 12px;
  text-align: center; color: #fff;
  box-shadow: 0 12px 40px rgba(0, 0, 0, 0.45);
}
.sharing-error-icon {
  width: 56px; height: 56px; border-radius: 50%;
  display: flex; align-items: center; justify-content: center;
  background: rgba(239, 68, 68, 0.15); color: #f87171;
}
.sharing-error-icon svg { width: 28px; height: 28px; }
.sharing-error-title { font-size: 24px; font-weight: 700; line-height: 1.2; }
.sharing-error-desc { font-size: 15px; line-height: 1.45; color: rgba(255, 255, 255, 0.75); }

.sharing-loading-overlay {
  position: absolute; inset: 0; z-index: 10;
  background: rgba(0, 0, 0, 0.40);
  display: flex; flex-direction: column; align-items: center; justify-content: center; gap: 16px;
  border-radius: inherit;
  pointer-events: none;
  animation: fadeIn 0.2s ease;
  padding: 12px;
}
.sharing-loading-spinner {
  width: 48px; height: 48px; border-radius: 50%;
  border: 4px solid rgba(255,255,255,0.15);
  border-top-color: #fff;
  animation: sharingSpinnerRotate 0.9s linear infinite;
  flex-shrink: 0;
}
@keyframes sharingSpinnerRotate {
  to { transform: rotate(360deg); }
}
/* Dar/küçük preview'de (örn. 2x6 strip) metin max-content genişlikte tek satırda taşıyor,
   sarınca da line-height tanımsız olduğu için satırlar üst üste biniyordu. */
.sharing-loading-text {
  font-size: 14px; font-weight: 700; letter-spacing: 0.1em;
  color: rgba(255,255,255,0.85);
  max-width: 90%;
  text-align: center;
  white-space: normal;
  overflow-wrap: break-word;
  line-height: 1.35;
}

/* Fullscreen toggle button (top-right of preview) */
.sharing-fullscreen-btn {
  position: absolute; top: 14px; right: 14px; z-index: 6;
  width: 44px; height: 44px;
  background: rgba(0,0,0,0.35); border: none; border-radius: 10px;
  display: flex; align-items: center; justify-content: center;
  cursor: pointer; padding: 0;
  backdrop-filter: blur(6px);
  transition: background 0.2s ease, transform 0.15s ease;
}
.sharing-fullscreen-btn:hover { background: rgba(0,0,0,0.55); }
.sharing-fullscreen-btn:active { transform: scale(0.94); }
.sharing-fullscreen-btn svg { width: 26px; height: 26px; color: #fff; pointer-events: none; }

/* Fullscreen overlay */
.sharing-fs-overlay {
  position: fixed; inset: 0; z-index: 2000;
  background: rgba(0,0,0,0.93);
  display: flex; align-items: center; justify-content: center;
  animation: fadeIn 0.25s ease;
  cursor: pointer;
}
.sharing-fs-media {
  width: 100vw; height: 100vh;
  max-width: 100vw; max-height: 100vh;
  object-fit: contain;
  display: block;
}
.sharing-fs-qr {
  position: absolute; right: 40px; top: 50%;
  transform: translateY(-50%);
  z-index: 2001;
  background: var(--booth-card-bg); border: 1px solid var(--booth-card-border);
  border-radius: 18px; padding: 14px;
  display: flex; flex-direction: column; align-items: center; gap: 6px;
  backdrop-filter: blur(12px);
  cursor: default;
}
.sharing-fs-qr .qr-box { width: 140px; height: 140px; margin: 0; }
.sharing-fs-qr .qr-label { font-size: 12px; color: var(--booth-text-secondary); }
.sharing-fs-minimize {
  position: fixed; top: 28px; right: 28px; z-index: 2002;
  width: 44px; height: 44px;
  background: transparent; border: none; cursor: pointer;
  display: flex; align-items: center; justify-content: center;
  padding: 0;
  transition: transform 0.15s ease, opacity 0.2s ease;
}
.sharing-fs-minimize:hover { opacity: 0.85; }
.sharing-fs-minimize:active { transform: scale(0.94); }
.sharing-fs-minimize svg { width: 28px; height: 28px; color: #fff; pointer-events: none; }

/* Result navigation */
.result-nav {
  position: absolute; top: 50%; transform: translateY(-50%);
  width: 48px; height: 48px; border-radius: 50%;
  background: var(--booth-glass-strong); border: 1px solid var(--booth-card-border);
  backdrop-filter: blur(8px); color: var(--booth-text-primary); cursor: pointer;
  display: flex; align-items: center; justify-content: center;
  transition: all 0.2s; z-index: 5;
}
.result-nav:hover { background: rgba(255,255,255,0.25); }
.result-nav svg { width: 18px; height: 18px; }
.result-nav.prev { left: 12px; }
.result-nav.next { right: 12px; }
.result-counter {
  position: absolute; bottom: 12px; left: 50%; transform: translateX(-50%);
  background: var(--booth-glass-strong); backdrop-filter: blur(8px);
  border: 1px solid var(--booth-card-border);
  padding: 4px 12px; border-radius: 12px;
  font-size: 12px; font-weight: 600; color: var(--booth-text-secondary); z-index: 5;
}

/* Timeout bar */
.timeout-bar {
  position: fixed; top: 0; left: 0; height: 3px; z-index: 30;
  background: var(--booth-accent-gradient);
  width: 100%; transform-origin: left;
}

/* Thank You overlay */
.thankyou-overlay {
  position: fixed; inset: 0; z-index: 60;
  display: none; align-items: center; justify-content: center;
  background: var(--booth-overlay); backdrop-filter: blur(16px);
}
.thankyou-overlay.open { display: flex; }
.thankyou-content { text-align: center; animation: successPop 0.5s ease; }
.thankyou-emoji { margin-bottom: 16px; line-height: 0; }
.thankyou-title {
  font-size: 40px; font-weight: 800; margin-bottom: 8px;
  background: var(--booth-cta-gradient);
  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;
}
.thankyou-sub { font-size: 16px; color: var(--booth-text-secondary); margin-bottom: 4px; }
.thankyou-event { font-size: 14px; color: var(--booth-text-muted); }

/* Confetti */
.confetti-container { position: fixed; inset: 0; z-index: 55; pointer-events: none; overflow: hidden; }
.confetti-piece {
  position: absolute; width: 10px; height: 10px; top: -10px;
  animation: confettiFall linear forwards;
}
@keyframes confettiFall {
  0% { transform: translateY(0) rotate(0deg); opacity: 1; }
  100% { transform: translateY(110vh) rotate(720deg); opacity: 0; }
}
</style>
""");
    }
}
