// Plain page helpers called by name from the Blazor pages.

// teleportToBody(element): moves a modal overlay to the end of <body> so it leaves any parent
// stacking context and draws above the rest of the page.
window.teleportToBody = function (el) {
    if (el && el.parentNode !== document.body) document.body.appendChild(el);
};

// scrollToError(): after the next render, scrolls the first flagged field (.input-error) or
// error message (.form-error-msg) into view and focuses it when it is a field.
window.scrollToError = function () {
    var SEL = '.input-error, .form-error-msg, [aria-invalid="true"]';
    var tries = 0;
    function attempt() {
        var list = document.querySelectorAll(SEL);
        for (var i = 0; i < list.length; i++) {
            var el = list[i];
            if (el.offsetParent === null && getComputedStyle(el).position !== 'fixed') continue;
            el.scrollIntoView({ behavior: 'smooth', block: 'center' });
            if (/^(INPUT|TEXTAREA|SELECT)$/.test(el.tagName)) {
                try { el.focus({ preventScroll: true }); } catch (e) { }
            }
            return;
        }
        // The error markup may arrive with a render that has not happened yet.
        if (++tries < 10) setTimeout(attempt, 50);
    }
    requestAnimationFrame(attempt);
};

// pauseAllAutoplayVideos(): pauses every <video autoplay> on the page.
window.pauseAllAutoplayVideos = function () {
    var list = document.querySelectorAll('video[autoplay]');
    for (var i = 0; i < list.length; i++) {
        try { list[i].pause(); } catch (e) { }
    }
};

// playVideosInSelector(selector): starts every paused video matching the selector. The muted
// attribute set by Blazor does not set the muted property, so it is copied first; if the
// browser refuses sound, playback is retried muted.
window.playVideosInSelector = function (selector) {
    var list = document.querySelectorAll(selector);
    for (var i = 0; i < list.length; i++) {
        (function (v) {
            if (!v || typeof v.play !== 'function' || !v.paused) return;
            if (v.hasAttribute('muted')) v.muted = true;
            var p = v.play();
            if (p && p.catch) {
                p.catch(function () {
                    if (v.muted) return;
                    v.muted = true;
                    var q = v.play();
                    if (q && q.catch) q.catch(function () { });
                });
            }
        })(list[i]);
    }
};
