// Drag-to-reorder for the survey editor. Field rows (.survey-field-row) form group "fields";
// the options of field N (.survey-sub-item[data-field="N"]) form group "fields-N". Indexes are
// positions within the group among their siblings. On drop over another member of the same group
// the .NET callback gets (group, fromIndex, toIndex) and the component re-renders the new order.
// A mouse drag starts after a few px of movement, a touch drag after a short hold.
window.DragManager = (function () {
    var ITEM = '.survey-field-row, .survey-sub-item';
    var MOVE_START = 5;   // px, mouse
    var HOLD_MS = 400;    // touch / pen
    var MOVE_CANCEL = 8;  // px moved during the hold that cancels it
    var st = null;

    function info(el) {
        var parent = el.parentElement;
        if (!parent) return null;
        var sibs, group;
        if (el.classList.contains('survey-sub-item')) {
            var f = el.getAttribute('data-field');
            group = 'fields-' + f;
            sibs = [].filter.call(parent.children, function (c) {
                return c.classList.contains('survey-sub-item') && c.getAttribute('data-field') === f;
            });
        } else {
            group = 'fields';
            sibs = [].filter.call(parent.children, function (c) { return c.classList.contains('survey-field-row'); });
        }
        return { group: group, index: sibs.indexOf(el) };
    }

    function mark(el, on, kind) {
        if (!el) return;
        el.classList.toggle(kind, on);
        if (kind === 'dragging') el.style.opacity = on ? '0.5' : '';
        else el.style.outline = on ? '2px dashed currentColor' : '';
    }

    function reset() {
        clearTimeout(st.timer);
        mark(st.el, false, 'dragging');
        mark(st.over, false, 'drag-over');
        st.el = st.over = st.src = null;
        st.pending = st.dragging = false;
        st.pid = null;
    }

    function begin() {
        st.pending = false;
        st.dragging = true;
        mark(st.el, true, 'dragging');
    }

    function onDown(e) {
        if (!st || st.pending || st.dragging) return;
        if (e.pointerType === 'mouse' && e.button !== 0) return;
        var t = e.target;
        if (!t || !t.closest) return;
        if (t.closest('input,textarea,select,button,label,a,[contenteditable="true"]')) return;
        var el = t.closest(ITEM);
        if (!el) return;
        var src = info(el);
        if (!src || src.index < 0) return;
        st.el = el; st.src = src; st.pid = e.pointerId;
        st.mouse = e.pointerType === 'mouse';
        st.x0 = e.clientX; st.y0 = e.clientY;
        st.pending = true;
        if (!st.mouse) st.timer = setTimeout(function () { if (st && st.pending) begin(); }, HOLD_MS);
    }

    function onMove(e) {
        if (!st || e.pointerId !== st.pid) return;
        var d = Math.max(Math.abs(e.clientX - st.x0), Math.abs(e.clientY - st.y0));
        if (st.pending) {
            if (st.mouse && d > MOVE_START) begin();
            else if (!st.mouse && d > MOVE_CANCEL) { reset(); return; }
            else return;
        }
        if (!st.dragging) return;
        e.preventDefault();
        var under = document.elementFromPoint(e.clientX, e.clientY);
        var target = under && under.closest ? under.closest(ITEM) : null;
        if (target === st.el) target = null;
        if (target) {
            var ti = info(target);
            if (!ti || ti.group !== st.src.group) target = null;
        }
        if (target !== st.over) {
            mark(st.over, false, 'drag-over');
            st.over = target;
            mark(target, true, 'drag-over');
        }
    }

    function onUp(e) {
        if (!st || e.pointerId !== st.pid) return;
        if (!st.dragging) { reset(); return; }
        var src = st.src;
        var dst = st.over ? info(st.over) : null;
        var ref = st.ref, method = st.method;
        reset();
        // The click that ends a drag must not reach the row's buttons.
        var h = function (ev) { ev.stopPropagation(); ev.preventDefault(); };
        window.addEventListener('click', h, true);
        setTimeout(function () { window.removeEventListener('click', h, true); }, 50);
        if (dst && dst.index >= 0 && dst.index !== src.index) {
            try {
                var p = ref.invokeMethodAsync(method, src.group, src.index, dst.index);
                if (p && p.catch) p.catch(function () { });
            } catch (err) { }
        }
    }

    function onCancel(e) {
        if (st && e.pointerId === st.pid) reset();
    }

    function onTouchMove(e) {
        if (st && st.dragging && e.cancelable) e.preventDefault();
    }

    function onSelectStart(e) {
        if (st && st.dragging) e.preventDefault();
    }

    return {
        // init(dotNetRef, methodName): listens on the whole document.
        init: function (dotNetRef, methodName) {
            window.DragManager.destroy();
            st = { ref: dotNetRef, method: methodName, pending: false, dragging: false };
            document.addEventListener('pointerdown', onDown, true);
            document.addEventListener('pointermove', onMove, true);
            document.addEventListener('pointerup', onUp, true);
            document.addEventListener('pointercancel', onCancel, true);
            document.addEventListener('touchmove', onTouchMove, { capture: true, passive: false });
            document.addEventListener('selectstart', onSelectStart, true);
        },
        // destroy(): removes the listeners.
        destroy: function () {
            if (!st) return;
            reset();
            document.removeEventListener('pointerdown', onDown, true);
            document.removeEventListener('pointermove', onMove, true);
            document.removeEventListener('pointerup', onUp, true);
            document.removeEventListener('pointercancel', onCancel, true);
            document.removeEventListener('touchmove', onTouchMove, { capture: true });
            document.removeEventListener('selectstart', onSelectStart, true);
            st = null;
        }
    };
})();
