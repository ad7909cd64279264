/*
 * Holds a JavaScript snippet that listens for scanner keystrokes on the whole window in the
 * capture phase. It rebuilds the text from physical key codes and passes bursts of four or more
 * characters to a .NET reference through OnScanned. The listener is installed once. Keys are
 * ignored until attach stores a reference, and detach drops it and clears the buffer.
 */
namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Services
{
    /// <summary>HID okuyucusunun klavye olaylarini dinler; buffer doluysa Blazor'a OnScanned.</summary>
    internal static class LeadBadgeKeyboardScript
    {
        /// <summary>
        /// map reads e.code rather than e.key, so a US layout is assumed. KeyA gives a, or A with
        /// Shift, and Digit2 gives 2, or SHIFT_DIGITS[2], which is '@'. Unlisted keys return null
        /// and are skipped, as are modifier combinations and auto-repeats. A gap over 50 ms empties
        /// the buffer before the next character is added. Enter or Tab sends only if the buffer
        /// holds four or more characters and the last one came under 100 ms earlier, otherwise it
        /// clears the buffer. After 100 ms of silence the buffer is sent or discarded by the same
        /// length rule.
        /// </summary>
        public const string Source = """
            (function () {
              if (window.akLeadBadge) return;
              var US = {
                Space: [' ', ' '], Minus: ['-', '_'], Equal: ['=', '+'], BracketLeft: ['[', '{'], BracketRight: [']', '}'],
                Backslash: ['\\', '|'], Semicolon: [';', ':'], Quote: ["'", '"'], Comma: [',', '<'], Period: ['.', '>'],
                Slash: ['/', '?'], Backquote: ['`', '~'], IntlBackslash: ['\\', '|'],
                NumpadDecimal: ['.', '.'], NumpadAdd: ['+', '+'], NumpadSubtract: ['-', '-'], NumpadMultiply: ['*', '*'],
                NumpadDivide: ['/', '/']
              };
              var SHIFT_DIGITS = ')!@#$%^&*(';
              function map(e) {
                var c = e.code || '';
                if (c.indexOf('Key') === 0 && c.length === 4) { var l = c.charAt(3); return e.shiftKey ? l : l.toLowerCase(); }
                if (c.indexOf('Digit') === 0 && c.length === 6) { var d = c.charAt(5); return e.shiftKey ? SHIFT_DIGITS.charAt(+d) : d; }
                if (c.indexOf('Numpad') === 0 && c.length === 7) { return c.charAt(6); }
                var m = US[c];
                return m ? (e.shiftKey ? m[1] : m[0]) : null;
              }
              var buf = '', last = 0, timer = null, ref = null;
              function reset() { buf = ''; if (timer) { clearTimeout(timer); timer = null; } }
              function flush() {
                var v = buf; reset();
                if (v.length >= 4 && ref) ref.invokeMethodAsync('OnScanned', v);
              }
              window.addEventListener('keydown', function (e) {
                if (!ref || e.ctrlKey || e.altKey || e.metaKey || e.repeat) return;
                var now = performance.now();
                if (e.code === 'Enter' || e.code === 'NumpadEnter' || e.code === 'Tab') {
                  if (buf.length >= 4 && now - last < 100) { e.preventDefault(); flush(); } else { reset(); }
                  return;
                }
                var ch = map(e);
                if (ch === null) return;
                if (now - last > 50) buf = '';
                buf += ch; last = now;
                if (timer) clearTimeout(timer);
                timer = setTimeout(function () { if (buf.length >= 4) flush(); else reset(); }, 100);
              }, true);
              window.akLeadBadge = {
                attach: function (r) { ref = r; reset(); },
                detach: function () { ref = null; reset(); }
              };
            })();
            """;
    }
}
