// Swipe navigation on an element: a horizontal swipe calls a [JSInvokable] .NET method with
// +1 (swipe left: next) or -1 (swipe right: previous).
window.SwipeNav = (function () {
    var MIN_DX = 50;     // px
    var MAX_MS = 1000;   // a slower drag is not a swipe
    var navs = {};       // selector -> state

    function start(st, x, y) { st.x = x; st.y = y; st.t = Date.now(); st.down = true; }

    function end(st, x, y) {
        if (!st.down) return;
        st.down = false;
        var dx = x - st.x, dy = y - st.y;
        if (Date.now() - st.t > MAX_MS) return;
        if (Math.abs(dx) < MIN_DX || Math.abs(dx) < Math.abs(dy) * 1.5) return;
        try {
            var p = st.ref.invokeMethodAsync(st.method, dx < 0 ? 1 : -1);
            if (p && p.catch) p.catch(function () { });
        } catch (e) { }
    }

    function bind(st) {
        var el = st.el;
        st.h = {
            ts: function (e) { if (e.touches.length === 1) start(st, e.touches[0].clientX, e.touches[0].clientY); else st.down = false; },
            te: function (e) { var t = e.changedTouches[0]; if (t) end(st, t.clientX, t.clientY); },
            tc: function () { st.down = false; },
            md: function (e) { if (e.button === 0) start(st, e.clientX, e.clientY); },
            mu: function (e) { end(st, e.clientX, e.clientY); }
        };
        el.addEventListener('touchstart', st.h.ts, { passive: true });
        el.addEventListener('touchend', st.h.te, { passive: true });
        el.addEventListener('touchcancel', st.h.tc, { passive: true });
        el.addEventListener('mousedown', st.h.md);
        window.addEventListener('mouseup', st.h.mu);
    }

    function unbind(st) {
        var el = st.el;
        el.removeEventListener('touchstart', st.h.ts);
        el.removeEventListener('touchend', st.h.te);
        el.removeEventListener('touchcancel', st.h.tc);
        el.removeEventListener('mousedown', st.h.md);
        window.removeEventListener('mouseup', st.h.mu);
    }

    return {
        // attach(selector, dotNetRef, methodName): safe to call after every render; the same
        // element is bound once and only the callback target is refreshed.
        attach: function (selector, dotNetRef, methodName) {
            var el = document.querySelector(selector);
            var st = navs[selector];
            if (st && st.el === el) { st.ref = dotNetRef; st.method = methodName; return; }
            if (st) { unbind(st); delete navs[selector]; }
            if (!el) return;
            st = { el: el, ref: dotNetRef, method: methodName, down: false };
            bind(st);
            navs[selector] = st;
        },
        // detach(selector): removes the swipe listeners.
        detach: function (selector) {
            var st = navs[selector];
            if (!st) return;
            unbind(st);
            delete navs[selector];
        }
    };
})();
