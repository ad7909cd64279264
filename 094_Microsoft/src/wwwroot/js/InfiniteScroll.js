// Infinite scroll: calls a [JSInvokable] .NET method whenever a sentinel element comes near the
// visible area of its scroll container.
window.InfiniteScroll = (function () {
    var watches = {}; // sentinel selector -> state

    function fire(st) {
        if (st.dead || st.busy) return;
        st.busy = true;
        var p;
        try { p = st.ref.invokeMethodAsync(st.method); } catch (e) { p = null; }
        Promise.resolve(p).catch(function () { }).then(function () {
            // Give the new items time to render, then observe again: the observer reports the
            // current state at once, so a sentinel that is still near asks for more.
            setTimeout(function () {
                st.busy = false;
                if (st.dead) return;
                var s = st.sentinel;
                if (!s.isConnected) {
                    s = document.querySelector(st.selector);
                    if (!s) return;
                    st.sentinel = s;
                }
                st.io.unobserve(s);
                st.io.observe(s);
            }, 150);
        });
    }

    return {
        // attach(sentinelSelector, scrollSelector, dotNetRef, methodName) -> false when the
        // sentinel is not in the page yet (the caller retries on a later render).
        attach: function (sentinelSelector, scrollSelector, dotNetRef, methodName) {
            var sentinel = document.querySelector(sentinelSelector);
            if (!sentinel || !dotNetRef || !window.IntersectionObserver) return false;
            window.InfiniteScroll.detach(sentinelSelector);
            var root = scrollSelector ? document.querySelector(scrollSelector) : null;
            var st = { selector: sentinelSelector, sentinel: sentinel, ref: dotNetRef, method: methodName, busy: false, dead: false };
            st.io = new IntersectionObserver(function (entries) {
                for (var i = 0; i < entries.length; i++) {
                    if (entries[i].isIntersecting) { fire(st); break; }
                }
            }, { root: root, rootMargin: '0px 0px 300px 0px' });
            st.io.observe(sentinel);
            watches[sentinelSelector] = st;
            return true;
        },
        // detach(sentinelSelector): stops watching that sentinel.
        detach: function (sentinelSelector) {
            var st = watches[sentinelSelector];
            if (!st) return;
            st.dead = true;
            st.io.disconnect();
            delete watches[sentinelSelector];
        }
    };
})();
