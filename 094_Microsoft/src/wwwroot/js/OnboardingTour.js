// Measurements for the onboarding tour overlay (OnboardingOverlay). Rects are viewport
// coordinates in CSS pixels plus the viewport size: { top, left, width, height, vw, vh }.
(function () {
    'use strict';

    var obs = null; // { ref, onChange, mo, modalOpen }

    function viewport() {
        return { top: 0, left: 0, width: window.innerWidth, height: window.innerHeight,
                 vw: window.innerWidth, vh: window.innerHeight };
    }

    function toRect(r) {
        return { top: r.top, left: r.left, width: r.width, height: r.height,
                 vw: window.innerWidth, vh: window.innerHeight };
    }

    function visibleRect(el) {
        if (!el) return null;
        var r = el.getBoundingClientRect();
        return r.width > 0 || r.height > 0 ? r : null;
    }

    // A dialog is open when a .modal-overlay (other than the tour's own layer) is displayed.
    function isModalOpen() {
        var list = document.querySelectorAll('.modal-overlay');
        for (var i = 0; i < list.length; i++) {
            var el = list[i];
            if (el.closest('.onb-root')) continue;
            if (getComputedStyle(el).display !== 'none') return true;
        }
        return false;
    }

    function send(method, arg) {
        if (!obs || !obs.ref) return;
        try {
            var p = arg === undefined ? obs.ref.invokeMethodAsync(method) : obs.ref.invokeMethodAsync(method, arg);
            if (p && p.catch) p.catch(function () { });
        } catch (e) { /* reference disposed */ }
    }

    function langParts() {
        var anchor = document.querySelector("[data-tour='lang-selector']") || document.querySelector('.lang-selector');
        var wrap = anchor && (anchor.closest('.lang-wrapper') || anchor.parentElement);
        var dropdown = (wrap && wrap.querySelector('.lang-dropdown')) || document.querySelector('.lang-dropdown');
        return { anchor: anchor, dropdown: dropdown };
    }

    window.OnboardingTour = {
        // Rect of the first element matching selector, or null when it is missing or not laid out.
        // scrollIntoView: bring the element into view first.
        getRect: function (selector, scrollIntoView) {
            var el;
            try { el = document.querySelector(selector); } catch (e) { return null; }
            if (!el) return null;
            if (scrollIntoView && el.scrollIntoView) el.scrollIntoView({ block: 'nearest', inline: 'nearest' });
            var r = visibleRect(el);
            return r ? toRect(r) : null;
        },

        getViewport: function () {
            return viewport();
        },

        // Calls OnViewportChanged on resize/scroll/layout changes and OnModalStateChanged(bool)
        // when a dialog opens or closes.
        observe: function (dotNetRef) {
            window.OnboardingTour.unobserve();
            var pending = false;
            var state = { ref: dotNetRef, modalOpen: isModalOpen() };
            state.onChange = function () {
                if (pending) return;
                pending = true;
                requestAnimationFrame(function () {
                    pending = false;
                    if (obs !== state) return;
                    var open = isModalOpen();
                    if (open !== state.modalOpen) {
                        state.modalOpen = open;
                        send('OnModalStateChanged', open);
                    }
                    if (!open) send('OnViewportChanged');
                });
            };
            window.addEventListener('resize', state.onChange);
            window.addEventListener('scroll', state.onChange, true);
            state.mo = new MutationObserver(function (records) {
                // Changes inside the tour's own layer do not move the target.
                for (var i = 0; i < records.length; i++) {
                    var t = records[i].target;
                    if (!(t.closest && t.closest('.onb-root'))) { state.onChange(); return; }
                }
            });
            state.mo.observe(document.body, { childList: true, subtree: true, attributes: true, attributeFilter: ['class', 'style'] });
            obs = state;
            if (state.modalOpen) send('OnModalStateChanged', true);
        },

        unobserve: function () {
            if (!obs) return;
            window.removeEventListener('resize', obs.onChange);
            window.removeEventListener('scroll', obs.onChange, true);
            if (obs.mo) obs.mo.disconnect();
            obs = null;
        },

        // Scrolls the page content back to the top after the tour navigated to a new page.
        scrollContentTop: function () {
            document.querySelectorAll('.main-content, .settings-content, .page-content, main').forEach(function (el) {
                el.scrollTop = 0;
            });
            if (document.scrollingElement) document.scrollingElement.scrollTop = 0;
        },

        // Language step: keep the language dropdown open while the step is shown.
        setLangStep: function (on) {
            document.documentElement.classList.toggle('onb-lang-step', !!on);
            var p = langParts();
            if (p.dropdown) p.dropdown.classList.toggle('open', !!on);
        },

        // Combined rect of the language button and its open dropdown (null until the button exists).
        getLangSpotlightRect: function () {
            var p = langParts();
            var a = visibleRect(p.anchor);
            if (!a) return null;
            if (p.dropdown && !p.dropdown.classList.contains('open')) p.dropdown.classList.add('open');
            var d = visibleRect(p.dropdown);
            if (!d) return toRect(a);
            var top = Math.min(a.top, d.top), left = Math.min(a.left, d.left);
            var right = Math.max(a.right, d.right), bottom = Math.max(a.bottom, d.bottom);
            return { top: top, left: left, width: right - left, height: bottom - top,
                     vw: window.innerWidth, vh: window.innerHeight };
        }
    };
})();
