// Guard for the 4-box PIN prompt (.pin-input inside the overlay): each box keeps a single digit
// (the last one typed, so a filled box is overwritten rather than blocked) and its text is
// selected on focus. Runs on the overlay before Blazor's document-level input handler reads the value.
window.pinInputGuard = (function () {
    function onInput(e) {
        var t = e.target;
        if (!t || !t.classList || !t.classList.contains('pin-input')) return;
        var digits = (t.value || '').replace(/\D/g, '');
        var v = digits.slice(-1);
        if (t.value !== v) t.value = v;
    }

    function onFocus(e) {
        var t = e.target;
        if (t && t.classList && t.classList.contains('pin-input') && t.select) {
            try { t.select(); } catch (err) { }
        }
    }

    return {
        // attach(overlayElement): binds once per overlay element.
        attach: function (overlay) {
            if (!overlay || overlay.__pinGuard) return;
            overlay.__pinGuard = true;
            overlay.addEventListener('input', onInput, true);
            overlay.addEventListener('focusin', onFocus, true);
        },
        // clearInputs(overlayElement): empties every PIN box in the DOM.
        clearInputs: function (overlay) {
            var root = overlay || document;
            var boxes = root.querySelectorAll('.pin-input');
            for (var i = 0; i < boxes.length; i++) boxes[i].value = '';
        }
    };
})();
