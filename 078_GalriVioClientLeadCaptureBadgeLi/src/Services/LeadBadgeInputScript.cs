/*
 * Holds a JavaScript snippet that turns one text box into a catch point for fast scanner typing
 * and hands the finished text to a .NET object reference through OnScanned. The script installs
 * itself once on window and exposes attach, focus, submit and detach. Attach first detaches any
 * earlier box, so only one element is watched at a time. Nothing is sent unless both an element
 * and a reference are set. Enter, Tab or a speed-gated timer calls submit, which strips line
 * breaks and tabs, empties the box and forwards values of four or more characters.
 */
namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Services
{
    /// <summary>Bos metin kutusunda tarayici hizi klavye girisi; Blazor'a OnScanned.</summary>
    internal static class LeadBadgeInputScript
    {
        /// <summary>
        /// Each input event compares its time with the previous one. A gap under 50 ms adds one to
        /// fastCount and a slower one resets it to 0. Every event then re-arms a 150 ms timer that
        /// submits only when fastCount is at least 3. Characters at 0, 20, 40 and 60 ms give counts
        /// 0, 1, 2 and 3, so the text is submitted at 210 ms. Typing with 120 ms gaps keeps the
        /// count at 0 and leaves the text in the box. Enter and Tab submit at any speed. Outside
        /// settings mode, blur reports the focus loss and refocuses after 300 ms, unless the box
        /// has left the page or another editable element now has focus.
        /// </summary>
        public const string Source = """
            (function () {
              if (window.akLeadBadgeInput) return;
              function isTyping(el) {
                if (!el) return false;
                var t = (el.tagName || '').toLowerCase();
                return t === 'input' || t === 'textarea' || t === 'select' || el.isContentEditable;
              }
              // settingsMode (ayar sayfasindaki deneme kutusu): odak geri alinmaz. Deger Blazor'a BAGLANMAZ: her tusta yeniden cizim
              // input'u eski degerle ezip okuyucunun hizinda karakter kaybettiriyordu (2026-11-19: 38 karakterden 13'u geldi).
              // Test dugmesi submit() ile ayni yoldan gonderir.
              var input = null, ref = null, last = 0, fastCount = 0, timer = null, refocusTimer = null, settingsMode = false;
              function clearTimer() { if (timer) { clearTimeout(timer); timer = null; } }
              function submit() {
                clearTimer();
                if (!input) return;
                var v = (input.value || '').replace(/[\r\n\t]+/g, '').trim();
                input.value = ''; fastCount = 0;
                // Tani: icerik loglanmaz (kisisel veri), yalniz uzunluk ve ayirici sayisi.
                try { console.log('[LEADBADGE] js submit len=' + v.length + ' pipes=' + (v.split('|').length - 1) + ' settings=' + settingsMode); } catch (e) {}
                if (v.length >= 4 && ref) ref.invokeMethodAsync('OnScanned', v);
              }
              function arm() {
                clearTimer();
                timer = setTimeout(function () { if (fastCount >= 3) submit(); }, 150);
              }
              function onKeyDown(e) {
                if (e.ctrlKey || e.altKey || e.metaKey) return;
                if (e.code === 'Enter' || e.code === 'NumpadEnter' || e.code === 'Tab' || e.key === 'Enter') {
                  e.preventDefault(); submit(); return;
                }
                // Karakteri tarayici yazar; hiz olcumu ve bitis zamanlayicisi 'input' olayinda.
              }
              function onInput() { var now = performance.now(); fastCount = (now - last < 50) ? fastCount + 1 : 0; last = now; arm(); }
              function onFocus() { if (ref && !settingsMode) ref.invokeMethodAsync('OnFocusChanged', true); }
              function onBlur() {
                if (settingsMode) return;
                if (ref) ref.invokeMethodAsync('OnFocusChanged', false);
                if (refocusTimer) clearTimeout(refocusTimer);
                refocusTimer = setTimeout(function () {
                  if (!input || !input.isConnected) return;
                  if (isTyping(document.activeElement) && document.activeElement !== input) return;
                  input.focus({ preventScroll: true });
                }, 300);
              }
              window.akLeadBadgeInput = {
                attach: function (el, r, settings) {
                  window.akLeadBadgeInput.detach();
                  input = el; ref = r; settingsMode = !!settings;
                  if (!input) return;
                  input.addEventListener('keydown', onKeyDown);
                  input.addEventListener('input', onInput);
                  input.addEventListener('focus', onFocus);
                  input.addEventListener('blur', onBlur);
                  input.value = '';
                  if (!settingsMode) input.focus({ preventScroll: true });
                },
                focus: function () { if (input) input.focus({ preventScroll: true }); },
                submit: function () { submit(); },
                detach: function () {
                  clearTimer();
                  if (refocusTimer) { clearTimeout(refocusTimer); refocusTimer = null; }
                  if (input) {
                    input.removeEventListener('keydown', onKeyDown);
                    input.removeEventListener('input', onInput);
                    input.removeEventListener('focus', onFocus);
                    input.removeEventListener('blur', onBlur);
                  }
                  input = null; ref = null;
                }
              };
            })();
            """;
    }
}
