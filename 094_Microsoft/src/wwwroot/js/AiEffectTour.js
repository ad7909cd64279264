// Measurements for the AI effect tutorial overlay (AiEffectTutorialOverlay). Its root
// (.aet-root, position:fixed; inset:0) may sit inside a filtered/transformed ancestor, so
// rects are given relative to the root: { top, left, width, height, vw, vh, screenW } where
// vw/vh are the root's size and screenW is the window width.
(function () {
    'use strict';

    var obs = null; // { ref, onChange, mo }

    function rootBox(root) {
        if (root && root.getBoundingClientRect) {
            var r = root.getBoundingClientRect();
            if (r.width > 0 && r.height > 0) return r;
        }
        return { top: 0, left: 0, width: window.innerWidth, height: window.innerHeight };
    }

    window.AiEffectTour = {
        getViewport: function (root) {
            var b = rootBox(root);
            return { top: 0, left: 0, width: b.width, height: b.height,
                     vw: b.width, vh: b.height, screenW: window.innerWidth };
        },

        // Rect of the first element matching selector relative to root, or null when it is
        // missing or not laid out. scrollIntoView: bring the element into view first.
        getRect: function (root, selector, scrollIntoView) {
            var el;
            try { el = document.querySelector(selector); } catch (e) { return null; }
            if (!el) return null;
            if (scrollIntoView && el.scrollIntoView) el.scrollIntoView({ block: 'nearest', inline: 'nearest' });
            var r = el.getBoundingClientRect();
            if (r.width <= 0 && r.height <= 0) return null;
            var b = rootBox(root);
            return { top: r.top - b.top, left: r.left - b.left, width: r.width, height: r.height,
                     vw: b.width, vh: b.height, screenW: window.innerWidth };
        },

        // Calls OnViewportChanged on resize, scroll and layout changes outside the overlay.
        observe: function (dotNetRef) {
            window.AiEffectTour.unobserve();
            var pending = false;
            var state = { ref: dotNetRef };
            state.onChange = function () {
                if (pending) return;
                pending = true;
                requestAnimationFrame(function () {
                    pending = false;
                    if (obs !== state) return;
                    try {
                        var p = state.ref.invokeMethodAsync('OnViewportChanged');
                        if (p && p.catch) p.catch(function () { });
                    } catch (e) { /* reference disposed */ }
                });
            };
            window.addEventListener('resize', state.onChange);
            window.addEventListener('scroll', state.onChange, true);
            state.mo = new MutationObserver(function (records) {
                for (var i = 0; i < records.length; i++) {
                    var t = records[i].target;
                    if (!(t.closest && t.closest('.aet-root'))) { state.onChange(); return; }
                }
            });
            state.mo.observe(document.body, { childList: true, subtree: true, attributes: true, attributeFilter: ['class', 'style'] });
            obs = state;
        },

        unobserve: function () {
            if (!obs) return;
            window.removeEventListener('resize', obs.onChange);
            window.removeEventListener('scroll', obs.onChange, true);
            if (obs.mo) obs.mo.disconnect();
            obs = null;
        }
    };
})();
