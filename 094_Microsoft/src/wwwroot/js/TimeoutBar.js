// Session timeout hook: while attached, user activity (touch, click, key, wheel) calls the
// TimeoutBar component's [JSInvokable] OnUserActivity(), which restarts its countdown and bar.
// Calls are throttled to one per second.
window.TimeoutBar = (function () {
    var EVENTS = ['pointerdown', 'touchstart', 'keydown', 'wheel'];
    var THROTTLE_MS = 1000;
    var ref = null;
    var last = 0;

    function onActivity() {
        if (!ref) return;
        var now = Date.now();
        if (now - last < THROTTLE_MS) return;
        last = now;
        try {
            var p = ref.invokeMethodAsync('OnUserActivity');
            if (p && p.catch) p.catch(function () { });
        } catch (e) { }
    }

    return {
        // attach(dotNetRef): one component at a time; a new attach replaces the previous one.
        attach: function (dotNetRef) {
            var bound = !!ref;
            ref = dotNetRef;
            last = 0;
            if (bound) return;
            EVENTS.forEach(function (n) {
                document.addEventListener(n, onActivity, { capture: true, passive: true });
            });
        },
        // detach(): stops reporting activity.
        detach: function () {
            if (!ref) return;
            ref = null;
            EVENTS.forEach(function (n) {
                document.removeEventListener(n, onActivity, { capture: true });
            });
        }
    };
})();
