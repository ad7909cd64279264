// Helpers for the AI asset pages, create modals, browse modals, sharing and review screens:
// prompt textareas, blob URLs, hover/viewport video previews and media fitting.
(function () {
    'use strict';

    function $(sel) {
        if (!sel) return null;
        if (typeof sel !== 'string') return sel;
        try { return document.querySelector(sel); } catch (e) { return null; }
    }
    function $$(sel, root) {
        try { return Array.prototype.slice.call((root || document).querySelectorAll(sel)); } catch (e) { return []; }
    }
    function byId(id) { return typeof id === 'string' ? document.getElementById(id.replace(/^#/, '')) : id; }
    function mediaSize(m) {
        if (!m) return null;
        var w = m.tagName === 'VIDEO' ? m.videoWidth : m.naturalWidth;
        var h = m.tagName === 'VIDEO' ? m.videoHeight : m.naturalHeight;
        return w > 0 && h > 0 ? { w: w, h: h } : null;
    }
    // Runs fn once the media knows its size (now, or on load/loadedmetadata).
    function whenSized(m, fn) {
        if (mediaSize(m)) { fn(); return; }
        if (m.__akWaitSize) return;
        m.__akWaitSize = true;
        var ev = m.tagName === 'VIDEO' ? 'loadedmetadata' : 'load';
        m.addEventListener(ev, function () { m.__akWaitSize = false; fn(); }, { once: true });
    }
    function stopMedia(v) {
        try { v.pause(); } catch (e) { /* ignore */ }
    }

    // ── Hover video previews ([data-video] cards show a muted looping video while hovered) ──
    function hoverTarget(el) {
        if (!el || !el.closest) return null;
        var t = el.closest('[data-video]');
        if (!t || t.tagName === 'VIDEO' || !t.getAttribute('data-video')) return null;
        return t;
    }

    function startPreview(card) {
        if (card.__akPreview) return;
        var src = card.getAttribute('data-video');
        if (!src) return;
        if (getComputedStyle(card).position === 'static') card.style.position = 'relative';
        var v = document.createElement('video');
        v.className = 'ak-hover-video';
        v.muted = true;
        v.loop = true;
        v.playsInline = true;
        v.setAttribute('muted', '');
        v.setAttribute('playsinline', '');
        v.preload = 'auto';
        v.style.cssText = 'position:absolute;inset:0;width:100%;height:100%;object-fit:cover;' +
            'pointer-events:none;z-index:1;border-radius:inherit;';
        var loader = card.querySelector(':scope > .video-loader');
        if (!loader) {
            loader = document.createElement('div');
            loader.className = 'video-loader';
            loader.__akOwned = true;
            card.appendChild(loader);
        }
        card.classList.add('loading');
        v.addEventListener('playing', function () { card.classList.remove('loading'); }, { once: true });
        v.src = src;
        card.appendChild(v);
        card.__akPreview = v;
        $$('.video-play-icon, .video-play-btn', card).forEach(function (i) { i.style.opacity = '0'; });
        var p = v.play();
        if (p && p.catch) p.catch(function () { });
    }

    function stopPreview(card) {
        var v = card.__akPreview;
        if (!v) return;
        card.__akPreview = null;
        stopMedia(v);
        v.removeAttribute('src');
        try { v.load(); } catch (e) { /* ignore */ }
        v.remove();
        card.classList.remove('loading');
        var loader = card.querySelector(':scope > .video-loader');
        if (loader && loader.__akOwned) loader.remove();
        $$('.video-play-icon, .video-play-btn', card).forEach(function (i) { i.style.opacity = ''; });
    }

    // Delegated hover (initVideoHover): one set of document listeners.
    var hover = { on: false, active: new Set() };
    function onHoverOver(e) {
        if (e.pointerType && e.pointerType !== 'mouse') return;
        var card = hoverTarget(e.target);
        if (!card || hover.active.has(card)) return;
        hover.active.add(card);
        startPreview(card);
    }
    function onHoverOut(e) {
        var card = hoverTarget(e.target);
        if (!card || (e.relatedTarget && card.contains(e.relatedTarget))) return;
        hover.active.delete(card);
        stopPreview(card);
    }
    // The play button on a card toggles the preview (for touch, where there is no hover).
    function onPlayBtn(e) {
        var btn = e.target.closest && e.target.closest('.video-play-btn');
        if (!btn) return;
        var card = hoverTarget(btn);
        if (!card) return;
        if (card.__akPreview && e.pointerType === 'mouse') return;   // already playing from hover
        if (card.__akPreview) { hover.active.delete(card); stopPreview(card); }
        else { hover.active.add(card); startPreview(card); }
    }

    // Bound hover (bindBrowseHoverVideos): listeners on each card of a container.
    var browse = new Set();
    function browseEnter(e) { if (!e.pointerType || e.pointerType === 'mouse') startPreview(e.currentTarget); }
    function browseLeave(e) { stopPreview(e.currentTarget); }

    // ── Viewport videos (play while on screen) ──
    var viewport = {}; // selector -> IntersectionObserver

    // ── Sharing navigation ──
    var sharingNav = { bound: false, pending: false };
    function onSharingResize() {
        if (sharingNav.pending) return;
        sharingNav.pending = true;
        requestAnimationFrame(function () { sharingNav.pending = false; window.AiAssetsUtils.adjustSharingNav(); });
    }

    // ── Lightbox ──
    var lightbox = { paused: [] };

    function overlap(a, b) {
        return a.left < b.right && a.right > b.left && a.top < b.bottom && a.bottom > b.top;
    }

    var api = {
        // Grows a textarea (by id) to fit its content.
        autoGrow: function (id) {
            var el = byId(id);
            if (!el) return;
            el.style.height = 'auto';
            el.style.height = el.scrollHeight + 'px';
        },

        // Inserts text at the caret of a textarea/input (by id); returns the new value, or null.
        insertAtCursor: function (id, text) {
            var el = byId(id);
            if (!el) return null;
            text = text || '';
            var v = el.value || '';
            var start = typeof el.selectionStart === 'number' ? el.selectionStart : v.length;
            var end = typeof el.selectionEnd === 'number' ? el.selectionEnd : v.length;
            el.value = v.slice(0, start) + text + v.slice(end);
            var pos = start + text.length;
            try { el.focus(); el.setSelectionRange(pos, pos); } catch (e) { /* ignore */ }
            api.autoGrow(el);
            return el.value;
        },

        // bytes: Uint8Array (or base64 string) from .NET; returns an object URL.
        createBlobUrl: function (bytes, mime) {
            if (typeof bytes === 'string') {
                var bin = atob(bytes), arr = new Uint8Array(bin.length);
                for (var i = 0; i < bin.length; i++) arr[i] = bin.charCodeAt(i);
                bytes = arr;
            }
            return URL.createObjectURL(new Blob([bytes], { type: mime || 'application/octet-stream' }));
        },

        revokeBlobUrl: function (url) {
            if (url) try { URL.revokeObjectURL(url); } catch (e) { /* ignore */ }
        },

        // Hover preview for every [data-video] card on the page (idempotent; call after renders).
        initVideoHover: function () {
            if (hover.on) return;
            hover.on = true;
            document.addEventListener('pointerover', onHoverOver);
            document.addEventListener('pointerout', onHoverOut);
            document.addEventListener('click', onPlayBtn, true);
        },

        destroyVideoHover: function () {
            if (hover.on) {
                hover.on = false;
                document.removeEventListener('pointerover', onHoverOver);
                document.removeEventListener('pointerout', onHoverOut);
                document.removeEventListener('click', onPlayBtn, true);
            }
            hover.active.forEach(stopPreview);
            hover.active.clear();
        },

        // Hover preview for the [data-video] cards inside the container(s) matching selector;
        // cards added later are bound by calling again.
        bindBrowseHoverVideos: function (selector) {
            $$(selector).forEach(function (root) {
                $$('[data-video]', root).forEach(function (card) {
                    if (card.tagName === 'VIDEO' || browse.has(card)) return;
                    browse.add(card);
                    card.addEventListener('pointerenter', browseEnter);
                    card.addEventListener('pointerleave', browseLeave);
                });
            });
        },

        destroyBrowseVideos: function () {
            browse.forEach(function (card) {
                card.removeEventListener('pointerenter', browseEnter);
                card.removeEventListener('pointerleave', browseLeave);
                stopPreview(card);
            });
            browse.clear();
        },

        // Cover video preview: plays with sound while hovered (tap toggles on touch); the play
        // icon hides while it plays.
        bindCoverHoverSound: function (videoSelector, iconSelector) {
            var v = $(videoSelector);
            if (!v || v.__akCoverBound) return;
            v.__akCoverBound = true;
            var target = v.parentElement || v;
            function icon(show) { var i = $(iconSelector); if (i) i.style.opacity = show ? '' : '0'; }
            function play() {
                if (!v.isConnected) return;
                v.muted = false;
                var p = v.play();
                if (p && p.catch) p.catch(function () { v.muted = true; v.play().catch(function () { }); });
                icon(false);
            }
            function stop() {
                stopMedia(v);
                v.muted = true;
                icon(true);
            }
            target.addEventListener('pointerenter', function (e) { if (e.pointerType === 'mouse') play(); });
            target.addEventListener('pointerleave', function (e) { if (e.pointerType === 'mouse') stop(); });
            target.addEventListener('pointerup', function (e) {
                if (e.pointerType === 'mouse') return;
                if (v.paused) play(); else stop();
            });
        },

        // Plays the videos inside selector while they are in the viewport, pauses them otherwise.
        observeViewportVideos: function (selector) {
            var io = viewport[selector];
            if (!io) {
                io = new IntersectionObserver(function (entries) {
                    entries.forEach(function (en) {
                        var v = en.target;
                        if (en.isIntersecting) {
                            v.muted = true;
                            var p = v.play();
                            if (p && p.catch) p.catch(function () { });
                        } else stopMedia(v);
                    });
                }, { threshold: 0.1 });
                viewport[selector] = io;
            }
            $$(selector).forEach(function (root) {
                (root.tagName === 'VIDEO' ? [root] : $$('video', root)).forEach(function (v) { io.observe(v); });
            });
        },

        unobserveViewportVideos: function (selector) {
            var io = viewport[selector];
            if (io) { io.disconnect(); delete viewport[selector]; }
            $$(selector).forEach(function (root) { $$('video', root).forEach(stopMedia); });
        },

        // Gives each .ae-preview-row the aspect ratio of its input media as the browser sees it
        // (--ae-ar, clamped 0.5..3) and data-orient.
        fitPreviewRow: function () {
            $$('.ae-preview-row').forEach(function (row) {
                var m = row.querySelector('.ae-preview-box-img img, .ae-preview-box-img video');
                if (!m) return;
                whenSized(m, function () {
                    var s = mediaSize(m);
                    if (!s) return;
                    var ratio = Math.max(0.5, Math.min(3, s.w / s.h));
                    row.style.setProperty('--ae-ar', String(Math.round(ratio * 10000) / 10000));
                    row.setAttribute('data-orient', s.w > s.h ? 'landscape' : 'portrait');
                });
            });
        },

        // Scales the sharing-options/actions columns ([data-anchor], scale(var(--so-scale))) of the
        // sharing previews down so they fit the height of their stage.
        fitPreviewSharing: function () {
            $$('[data-anchor]').forEach(function (el) {
                var inner = el.firstElementChild;
                var stage = el.offsetParent;
                if (!inner || !stage) return;
                var natural = inner.offsetHeight;          // layout height, unaffected by scale()
                var avail = stage.clientHeight * 0.926;    // 3.7% margin top and bottom
                if (natural <= 0 || avail <= 0) return;
                var s = Math.min(1, avail / natural);
                el.style.setProperty('--so-scale', String(Math.round(s * 1000) / 1000));
            });
        },

        // Sizes the review photo/video to the largest box that fits the review overlay.
        fitReviewMedia: function () {
            $$('#reviewOverlay .review-photo img, #reviewOverlay .review-photo video').forEach(function (m) {
                whenSized(m, function () {
                    var s = mediaSize(m);
                    var ov = document.getElementById('reviewOverlay');
                    if (!s || !ov) return;
                    var cs = getComputedStyle(ov);
                    var aw = Math.min(ov.clientWidth - parseFloat(cs.paddingLeft) - parseFloat(cs.paddingRight), window.innerWidth - 80);
                    var ah = Math.min(ov.clientHeight - parseFloat(cs.paddingTop) - parseFloat(cs.paddingBottom), window.innerHeight - 80);
                    var k = Math.min(aw / s.w, ah / s.h);
                    if (!(k > 0)) return;
                    m.style.width = Math.floor(s.w * k) + 'px';
                    m.style.height = Math.floor(s.h * k) + 'px';
                });
            });
        },

        // Media lightbox open/closed: pauses the preview videos behind it while open and turns
        // off backdrop blur outside dialogs (a blurred backdrop over playing video is costly).
        setPreviewLightbox: function (open) {
            var root = document.documentElement;
            if (open) {
                if (!document.getElementById('ak-lightbox-style')) {
                    var st = document.createElement('style');
                    st.id = 'ak-lightbox-style';
                    st.textContent = 'html.ak-lightbox-open *:not(.modal-overlay){backdrop-filter:none !important;-webkit-backdrop-filter:none !important;}';
                    document.head.appendChild(st);
                }
                root.classList.add('ak-lightbox-open');
                lightbox.paused = $$('video[data-ak-preview-video]').filter(function (v) {
                    return !v.closest('.ak-lightbox') && !v.paused;
                });
                lightbox.paused.forEach(stopMedia);
            } else {
                root.classList.remove('ak-lightbox-open');
                lightbox.paused.forEach(function (v) {
                    if (v.isConnected) { var p = v.play(); if (p && p.catch) p.catch(function () { }); }
                });
                lightbox.paused = [];
            }
        },

        // Pauses a video and rewinds it.
        stopVideo: function (selector) {
            var v = $(selector);
            if (!v) return;
            stopMedia(v);
            try { v.currentTime = 0; } catch (e) { /* ignore */ }
        },

        // ── Sharing page ──
        bindSharingNav: function () {
            if (sharingNav.bound) return;
            sharingNav.bound = true;
            window.addEventListener('resize', onSharingResize);
        },

        unbindSharingNav: function () {
            if (!sharingNav.bound) return;
            sharingNav.bound = false;
            window.removeEventListener('resize', onSharingResize);
        },

        // Moves a result arrow inward (--nav-inset-l / --nav-inset-r on #photoFrame) only when it
        // would overlap the QR block; otherwise the arrow stays at its default 12px.
        adjustSharingNav: function () {
            var frame = document.getElementById('photoFrame');
            if (!frame) return;
            var qr = document.getElementById('sharingQr');
            var qrRect = qr && getComputedStyle(qr).visibility !== 'hidden' ? qr.getBoundingClientRect() : null;
            var fr = frame.getBoundingClientRect();
            var gap = 12;
            [['prev', '--nav-inset-l'], ['next', '--nav-inset-r']].forEach(function (p) {
                var btn = frame.querySelector('.result-nav.' + p[0]);
                if (!btn || !qrRect || qrRect.width === 0) { frame.style.removeProperty(p[1]); return; }
                var br = btn.getBoundingClientRect();
                var w = br.width;
                var left = p[0] === 'prev' ? fr.left + gap : fr.right - gap - w;
                var def = { left: left, right: left + w, top: br.top, bottom: br.bottom };
                if (!overlap(def, qrRect)) { frame.style.removeProperty(p[1]); return; }
                var inset = p[0] === 'prev' ? qrRect.right - fr.left + gap : fr.right - qrRect.left + gap;
                frame.style.setProperty(p[1], Math.round(inset) + 'px');
            });
        },

        // Forces the freshly loaded result image to be repainted (stale paint after a src change).
        fixSharingResultPaint: function () {
            $$('#photoFrame img').forEach(function (img) {
                img.style.willChange = 'transform';
                void img.offsetHeight;
                requestAnimationFrame(function () { img.style.willChange = ''; });
            });
        },

        // Calls OnSharingVideoReady once the result video has its first frame.
        loadSharingVideo: function (dotNetRef) {
            var v = document.querySelector('#photoFrame video');
            if (!v || !dotNetRef) return;
            if (v.__akReadyBound) return;
            v.__akReadyBound = true;
            var done = false;
            function ready() {
                if (done) return;
                done = true;
                try {
                    var p = dotNetRef.invokeMethodAsync('OnSharingVideoReady');
                    if (p && p.catch) p.catch(function () { });
                } catch (e) { /* reference disposed */ }
            }
            if (v.readyState >= 2) ready();
            else {
                v.addEventListener('loadeddata', ready, { once: true });
                var p = v.play();
                if (p && p.catch) p.catch(function () { });
            }
        }
    };

    window.AiAssetsUtils = Object.assign(window.AiAssetsUtils || {}, api);
})();
