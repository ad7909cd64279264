/*
 * Supplies the capture screen's stylesheet as a Blazor component that renders one constant style
 * block. Visual states are switched from outside by toggling classes (.active, .open, .pop,
 * .capture-shake, .mode-gif) and the data-pv-fit / data-pv-pos attributes, so the markup and
 * script that flip them must use exactly these names. Layers stack by z-index: camera area 5,
 * countdown and processing 10, GIF dots, thumbnails and recording timer 12, shot counter 20,
 * sparkles 45, review 65, flash 70, which keeps the flash above review and processing. Colours
 * come from --booth-* custom properties that this block reads but never sets.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;

/// <summary>
/// Has no parameters, fields or lifecycle logic; its only output is the capture styles, wherever it
/// is placed. In fit mode (data-pv-fit="1") the nine data-pv-pos values 0–8 form a 3×3 grid: the
/// row (pos ÷ 3) picks align-items start/center/end and the column (pos mod 3) picks
/// justify-content start/center/end. For example, pos 5 is row 1, column 2, giving center /
/// flex-end: vertically centred and pushed right. Without data-pv-fit="1", the plain
/// .camera-preview-slot rule centres the area both ways.
/// </summary>
public class CaptureStyles : ComponentBase
{
    /// <summary>
    /// Writes the whole stylesheet as a single markup frame at sequence 0, the same string on every
    /// render, so re-renders leave the DOM unchanged. Inside the verbatim string each doubled quote
    /// becomes one quote, so the selectors read data-pv-fit="1". The slot sets min-width and
    /// min-height to 0 so that, as a flex child, it can shrink below its content size. The GIF dots
    /// start at opacity 0, and the forwards fill keeps the last keyframe after the 0.2s-delayed
    /// fade-in. The .thumb-strip:empty rule hides a strip with no children.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The countdown ring has r = 82, so its circumference is 2π × 82 ≈ 515.22. Setting both
        // dasharray and dashoffset to that value hides the whole stroke, and lowering the offset
        // draws the arc over a 1s linear transition. The arc starts at the top because the SVG is
        // rotated −90°. For the flash, --flash-size 7vmin gives an outer radius of 9.8vmin, an
        // inner corner of 9.8 − 7 = 2.8vmin, and a glow blur of about 7.35vmin. Adding .active
        // swaps in a 0.08s fade-in; removing it restores the base rule's 0.4s fade-out.
        __builder.AddMarkupContent(0, @"<style>
/* ===== CAMERA PREVIEW (Shooting) — shell = safe rect; slot = flex fill; area sized by JS ===== */
.camera-preview-shell {
  box-sizing: border-box;
  padding: 16px 20px;
  width: min(92vw, 1312px);
  height: min(calc(100vh - 108px), 80vh);
  max-width: 1280px;
  display: flex;
  align-items: center;
  justify-content: center;
  z-index: 5;
}
/* Fit modda slot, camera-area'yı (aspect-preserved parent) PvPos'a göre hizalar */
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""0""] { align-items: flex-start; justify-content: flex-start; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""1""] { align-items: flex-start; justify-content: center; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""2""] { align-items: flex-start; justify-content: flex-end; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""3""] { align-items: center; justify-content: flex-start; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""4""] { align-items: center; justify-content: center; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""5""] { align-items: center; justify-content: flex-end; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""6""] { align-items: flex-end; justify-content: flex-start; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""7""] { align-items: flex-end; justify-content: center; }
.camera-preview-slot[data-pv-fit=""1""][data-pv-pos=""8""] { align-items: flex-end; justify-content: flex-end; }

.camera-preview-slot {
  flex: 1 1 auto;
  min-width: 0;
  min-height: 0;
  width: 100%;
  height: 100%;
  display: flex;
  align-items: center;
  justify-content: center;
}
.camera-area {
  position: relative;
  width: auto;
  height: auto;
  max-width: none;
  max-height: none;
  flex-shrink: 0;
  border-radius: 24px; overflow: hidden;
  background: #0C0A1D; border: 2px solid var(--booth-card-border);
  box-shadow: 0 24px 64px rgba(0,0,0,0.4);
  z-index: 5;
}
.camera-area img, .camera-area video {
  width: 100%; height: 100%; object-fit: contain; display: block;
}
/* Android WebView video element default overlay'lerini (tap-to-play butonu vs.) gizle */
video::-webkit-media-controls,
video::-webkit-media-controls-overlay-play-button,
video::-webkit-media-controls-start-playback-button,
video::-webkit-media-controls-panel {
  display: none !important;
  -webkit-appearance: none !important;
  opacity: 0 !important;
}
@keyframes captureShake {
  0%, 100% { transform: translate(0); }
  10% { transform: translate(-4px, -2px); }
  20% { transform: translate(4px, 2px); }
  30% { transform: translate(-2px, 4px); }
  40% { transform: translate(2px, -4px); }
  50% { transform: translate(-2px, 2px); }
}
.camera-area.capture-shake { animation: captureShake 0.4s ease; }

/* Mode colors */
body[class*=""mode-""] {
  --mode-color: var(--booth-accent);
  --mode-gradient: var(--booth-accent-gradient);
}

/* ===== SHOT COUNTER ===== */
.shot-counter {
  position: fixed; top: 32px; left: 50%; transform: translateX(-50%); z-index: 20;
  display: flex; align-items: center; gap: 8px;
  font-size: 12px; color: #fff; font-weight: 700;
  background: var(--booth-btn-primary);
  padding: 8px 18px; border-radius: 24px;
  text-transform: uppercase; letter-spacing: 0.08em;
  box-shadow: 0 4px 16px rgba(0,0,0,0.25);
}

/* ===== GIF FRAME DOTS ===== */
.gif-dots {
  position: absolute; top: 16px; left: 50%; transform: translateX(-50%); z-index: 12;
  display: flex; gap: 6px;
  padding: 8px 14px; border-radius: 20px;
  background: rgba(0,0,0,0.45); backdrop-filter: blur(8px);
  border: 1px solid rgba(255,255,255,0.1);
  opacity: 0; animation: gifDotsIn 0.4s ease 0.2s forwards;
}
@keyframes gifDotsIn {
  0% { opacity: 0; transform: translate(-50%, -8px); }
  100% { opacity: 1; transform: translate(-50%, 0); }
}
.gif-dots .dot {
  width: 28px; height: 4px; border-radius: 2px;
  background: rgba(255,255,255,0.25);
  transition: all 0.3s ease;
}
.gif-dots .dot.active { background: var(--booth-accent); width: 36px; }
.gif-dots .dot.done { background: var(--booth-accent); }

/* ===== COUNTDOWN OVERLAY ===== */
.countdown-overlay {
  position: absolute; inset: 0; display: flex; align-items: center; justify-content: center;
  background: var(--booth-overlay-light); z-index: 10;
  opacity: 0; pointer-events: none; transition: opacity 0.3s;
}
.countdown-overlay.active { opacity: 1; pointer-events: auto; }

.countdown-circle { position: relative; width: 180px; height: 180px; }
.countdown-circle svg { width: 100%; height: 100%; transform: rotate(-90deg); }
.countdown-circle circle {
  fill: none; stroke-width: 6; cx: 90; cy: 90; r: 82;
}
.countdown-bg { stroke: var(--booth-glass-strong); }
.countdown-progress {
  stroke: var(--booth-countdown-stroke); stroke-linecap: round;
  stroke-dasharray: 515.22; stroke-dashoffset: 515.22;
  transition: stroke-dashoffset 1s linear;
}
.countdown-number {
  position: absolute; inset: 0; display: flex; align-items: center; justify-content: center;
  font-size: 80px; font-weight: 800; letter-spacing: -0.02em;
  background: var(--booth-cta-gradient);
  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;
}
.countdown-number.pop { animation: countPop 0.4s cubic-bezier(0.34, 1.56, 0.64, 1); }
@keyframes countPop {
  0% { transform: scale(0.5); opacity: 0; }
  30% { transform: scale(1.2); opacity: 1; }
  60% { transform: scale(0.95); }
  100% { transform: scale(1); opacity: 1; }
}

/* ===== SAY CHEESE ===== */
.say-cheese-overlay {
  position: absolute; inset: 0; display: flex; align-items: center; justify-content: center;
  z-index: 9; opacity: 0; pointer-events: none; transition: opacity 0.4s;
}
.say-cheese-overlay.active { opacity: 1; }
.say-cheese-text {
  font-size: 56px; font-weight: 800;
  background: var(--booth-cta-gradient);
  -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;
  animation: sayCheeseBounce 0.6s ease;
}
@keyframes sayCheeseBounce {
  0% { transform: scale(0) rotate(-10deg); opacity: 0; }
  50% { transform: scale(1.2) rotate(5deg); }
  100% { transform: scale(1) rotate(0deg); opacity: 1; }
}

/* ===== FLASH ===== */
/* Blink yerine ""held"": capture başında hızlı beyazlar, gerçek çekim bitene kadar
   sabit yanık kalır (.active), bitince yumuşak söner (class kalkınca transition out).
   opacity-only transition → GPU-composited. */
.flash-overlay {
  /* z-index 70: processing-screen (60) ve review-overlay (65) ÜSTÜNDE olmalı —
     DSLR çekerken flash en üstte dursun, ""Processing your photo"" altında kalsın.
     Çekim bitince söner (opacity 0 + pointer-events:none → altını engellemez). */
  /* macOS Edge Light reçetesi (Scott Hanselman/WindowsEdgeLight CSS karşılığı):
     - Kenardan hafif içeride (inset margin) solid çerçeve (border) — glow hem içe hem DIŞA
       (ekran kenarına) yayılsın diye boşluk bırakır
     - SABİT extra-rounded köşe (Hanselman outer 100px → ""extra rounded like macOS"")
     - Kalınlığa ~eşit büyük glow (Hanselman DropShadow blur=76 ≈ thickness=80) → katı çerçeve
       ışığa dönüşür, gradient gibi yumuşar
     Renk = ışık sıcaklığı (border + glow aynı renk; warm↔beyaz). Sadece ekran efekti. */
  position: fixed; inset: 2vmin; z-index: 70;
  box-sizing: border-box;
  --flash-size: 7vmin;     /* çerçeve kalınlığı (slider) */
  --flash-color: #E6E7E9;  /* ışık rengi/sıcaklığı (slider) — default soğuğa yakın (temp ~%30) */
  border: var(--flash-size) solid var(--flash-color);
  /* radius = kalınlık × 1.4 → dış köşe kalınlıkla orantılı; iç köşe (= dış − kalınlık = 0.4×kalınlık)
     da dışla AYNI oranda yuvarlaklaşır. Kalınlık arttıkça ikisi birlikte büyür → uyumlu yüzük. */
  border-radius: calc(var(--flash-size) * 1.4);
  box-shadow:
    0 0 calc(var(--flash-size) * 1.05) var(--flash-color),        /* dışa glow (kenar boşluğunu doldurur) */
    inset 0 0 calc(var(--flash-size) * 1.05) var(--flash-color);  /* içe glow (gradient ışık) */
  background: transparent;
  opacity: 0; pointer-events: none;
  will-change: opacity;
  transition: opacity 0.4s ease-out; /* sönme (çekim bitti sinyali) */
}
.flash-overlay.active {
  opacity: 1; /* tam opak — kenarlardaki ışık net görünsün */
  transition: opacity 0.08s ease-in; /* hızlı yanma (shutter hissi) */
}

/* ===== PHOTO REVIEW ===== */
.review-overlay {
  position: fixed; inset: 0; z-index: 65;
  display: none; align-items: center; justify-content: center;
  background: var(--booth-overlay); backdrop-filter: blur(12px);
  padding: 40px;
}
.review-overlay.open { display: flex; }
.review-photo {
  position: relative;
  border-radius: 20px; overflow: hidden;
  box-shadow: 0 24px 64px rgba(0,0,0,0.5);
  border: 2px solid var(--booth-card-border);
  line-height: 0;
  animation: photoReveal 0.5s ease;
}
.review-photo img,
.review-photo video {
  display: block;
  max-width: calc(100vw - 80px);
  max-height: calc(100vh - 80px);
  width: auto;
  height: auto;
}
@keyframes photoReveal {
  0% { transform: scale(0.8); opacity: 0; }
  100% { transform: scale(1); opacity: 1; }
}
.review-video-overlay {
  position: absolute; inset: 0;
  display: flex; align-items: center; justify-content: center;
  pointer-events: none; z-index: 1;
}
.review-video-overlay .review-play {
  width: 88px; height: 88px; border-radius: 50%;
  background: var(--booth-accent-gradient);
  display: flex; align-items: center; justify-content: center;
  border: 2px solid rgba(255,255,255,0.4);
  box-shadow: 0 8px 32px rgba(var(--booth-accent-alt-rgb), 0.55), 0 0 0 8px rgba(var(--booth-accent-rgb), 0.18);
  animation: playPulse 2s ease-in-out infinite;
}
.review-video-overlay .review-play svg { width: 36px; height: 36px; color: #fff; margin-left: 4px; }
@keyframes playPulse {
  0%, 100% { transform: scale(1); }
  50% { transform: scale(1.06); }
}
.review-video-overlay .review-video-badge {
  position: absolute; top: 16px; left: 16px;
  padding: 6px 12px; border-radius: 8px;
  background: rgba(0,0,0,0.6); color: #fff;
  font-size: 11px; font-weight: 700; letter-spacing: 0.1em;
  backdrop-filter: blur(8px);
  border: 1px solid rgba(255,255,255,0.2);
}
.review-actions {
  position: absolute; top: 16px; right: 16px;
  display: flex; flex-direction: column; align-items: flex-end; gap: 10px;
  animation: fadeSlideUp 0.4s ease 0.2s both;
  z-index: 2;
}
.review-btn {
  padding: 14px 20px; border-radius: 14px; font-size: 15px; font-weight: 600;
  cursor: pointer; transition: all 0.2s; border: none;
  backdrop-filter: blur(12px);
  box-shadow: 0 8px 24px rgba(0,0,0,0.3);
}
.review-btn.retake {
  background: rgba(0,0,0,0.55); color: #fff;
  border: 1.5px solid rgba(255,255,255,0.25);
}
.review-btn.retake:hover { background: rgba(0,0,0,0.7); border-color: rgba(255,255,255,0.4); }
.review-btn.use {
  background: var(--booth-btn-primary); color: #fff;
}
.review-btn.use:hover { opacity: 0.9; transform: translateY(-1px); }

/* ===== PROCESSING OVERLAY (inline on capture) ===== */
.processing-overlay {
  position: absolute; inset: 0; display: none; align-items: center; justify-content: center;
  flex-direction: column; gap: 20px; background: var(--booth-overlay); z-index: 10;
  backdrop-filter: blur(4px);
}
.processing-overlay.active { display: flex; }
.processing-spinner {
  width: 48px; height: 48px; border: 3px solid var(--booth-glass-strong);
  border-top-color: var(--booth-accent); border-radius: 50%;
  animation: spin 0.8s linear infinite;
}
@keyframes spin { to { transform: rotate(360deg); } }
.processing-text { font-size: 18px; font-weight: 600; color: var(--booth-text-secondary); }

/* ===== THUMBNAIL STRIP ===== */
.thumb-strip {
  position: absolute; z-index: 12;
  bottom: 16px; left: 50%; transform: translateX(-50%);
  display: flex; gap: 8px; align-items: center;
  padding: 8px 12px; border-radius: 18px;
  background: rgba(0,0,0,0.45); backdrop-filter: blur(10px);
  border: 1px solid rgba(255,255,255,0.1);
  transition: opacity 0.3s ease;
}
.thumb-strip:empty { display: none; }
.thumb-item {
  width: 84px; height: 84px; border-radius: 12px; overflow: hidden;
  border: 2px solid var(--booth-card-border); opacity: 0.75;
  transition: all 0.3s; flex-shrink: 0;
}
.camera-area.mode-gif .thumb-item { width: 96px; height: 96px; border-radius: 14px; }
.thumb-item:last-child { border-color: var(--booth-accent); opacity: 1; }
.thumb-item img { width: 100%; height: 100%; object-fit: cover; }
.thumb-item.capturing {
  border-color: var(--booth-accent);
  animation: thumbPulse 0.6s ease;
}
@keyframes thumbPulse {
  0% { transform: scale(0); opacity: 0; }
  50% { transform: scale(1.15); opacity: 1; }
  100% { transform: scale(1); opacity: 1; }
}

/* ===== VIDEO RECORDING TIMER =====
   Konum SOL UST (Mert, 2026-09-23). Eskiden ustte ORTADAYDI (left:50% + translateX(-50%))
   ve VARSAYILAN akista bile filigranla (""YOUR VIDEO / LOGO HERE"") ust uste biniyordu; sayac
   okunamiyordu. Musteri logosunu tasiyarak cozulecek bir sey degildi — varsayilan kurulumda
   cakisiyordu, yani konum yanlisti.
   ⚠ Mobil zaten sol usttu (ShootingPage.razor #recordingTimer override'i): masaustu artik
   onunla ayni hizada, iki yerde iki farkli yerlesim kalmadi. */
.recording-timer {
  position: absolute; top: 16px; left: 16px; z-index: 12;
  display: inline-flex; align-items: center; justify-content: center; gap: 10px;
  padding: 10px 22px; border-radius: 24px;
  white-space: nowrap;
  background: rgba(0,0,0,0.55); border: 1.5px solid var(--mode-color, #F04438);
  backdrop-filter: blur(12px); font-size: 16px; font-weight: 700;
  color: #fff;
  box-shadow: 0 0 24px rgba(0,0,0,0.3);
}
.recording-timer .rec-indicator {
  width: 10px; height: 10px; border-radius: 50%;
  background: var(--booth-error); animation: recBlink 1s ease infinite;
}
@keyframes recBlink {
  0%,100% { opacity: 1; }
  50% { opacity: 0; }
}
.recording-timer .timer-text { font-variant-numeric: tabular-nums; }
.recording-timer .rec-label {
  font-size: 12px; color: var(--booth-text-secondary); font-weight: 500;
  text-transform: uppercase; letter-spacing: 0.06em;
  padding-left: 6px; border-left: 1px solid rgba(255,255,255,0.15);
}

/* ===== CAPTURE SPARKLES ===== */
.capture-sparkles {
  position: fixed; inset: 0; z-index: 45; pointer-events: none;
}
.sparkle {
  position: absolute; font-size: 24px;
  animation: sparkleFly 1s ease-out forwards;
}
@keyframes sparkleFly {
  0% { opacity: 1; transform: scale(0) translate(0, 0); }
  50% { opacity: 1; transform: scale(1); }
  100% { opacity: 0; transform: scale(0.5) translate(var(--sx), var(--sy)); }
}
</style>");
    }
}
