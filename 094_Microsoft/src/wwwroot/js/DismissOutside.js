// Dismiss-outside: a press anywhere outside the given "inside" elements calls the registered
// component's [JSInvokable] OnDismissRequested().
window.DismissOutside = (function () {
    var nextId = 1;
    var regs = {};
    var listening = false;

    function onPointerDown(e) {
        var t = e.target;
        Object.keys(regs).forEach(function (id) {
            var r = regs[id];
            if (!r) return;
            if (r.inside && t && t.closest && t.closest(r.inside)) return;
            try {
                var p = r.ref.invokeMethodAsync('OnDismissRequested');
                if (p && p.catch) p.catch(function () { });
            } catch (err) { }
        });
    }

    return {
        // register(dotNetRef, insideSelector) -> id for unregister.
        register: function (dotNetRef, insideSelector) {
            var id = nextId++;
            regs[id] = { ref: dotNetRef, inside: insideSelector || '' };
            if (!listening) {
                document.addEventListener('pointerdown', onPointerDown, true);
                listening = true;
            }
            return id;
        },
        // unregister(id): drops that listener.
        unregister: function (id) {
            delete regs[id];
            if (listening && Object.keys(regs).length === 0) {
                document.removeEventListener('pointerdown', onPointerDown, true);
                listening = false;
            }
        }
    };
})();
