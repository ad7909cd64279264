// Grid drag-to-reorder: hold a card (data-drag-index) for holdDelay ms, drag it over another card
// of the same grid and release. The .NET callback gets (group, fromIndex, toIndex), where group is
// the grid's data-drag-grid value; the component reorders its list and re-renders, so the DOM is
// never moved here. CSS hooks: .dragging (held card), .drag-over (target), .drag-active (grid).
window.GridDragManager = (function () {
    var MOVE_CANCEL = 8; // px of movement before the hold ends that cancels it (a scroll)
    var st = null;

    function isField(t) {
        return !!t.closest('input,textarea,select,[contenteditable="true"]');
    }

    function draggable(card) {
        return card && card.hasAttribute('data-drag-index') && !(st.ignore && card.matches(st.ignore));
    }

    function cardAt(x, y) {
        var el = document.elementFromPoint(x, y);
        var card = el && el.closest ? el.closest(st.item) : null;
        if (!draggable(card) || card === st.card) return null;
        return card.closest(st.grid) === st.gridEl ? card : null;
    }

    function reset() {
        clearTimeout(st.timer);
        if (st.card) st.card.classList.remove('dragging');
        if (st.over) st.over.classList.remove('drag-over');
        if (st.gridEl) st.gridEl.classList.remove('drag-active');
        st.pending = st.dragging = false;
        st.card = st.over = st.gridEl = null;
        st.pid = null;
    }

    function swallowNextClick() {
        var h = function (ev) { ev.stopPropagation(); ev.preventDefault(); };
        window.addEventListener('click', h, true);
        setTimeout(function () { window.removeEventListener('click', h, true); }, 50);
    }

    function onDown(e) {
        if (!st || st.pending || st.dragging) return;
        if (e.pointerType === 'mouse' && e.button !== 0) return;
        var t = e.target;
        if (!t || !t.closest || isField(t)) return;
        var card = t.closest(st.item);
        if (!draggable(card)) return;
        var grid = card.closest(st.grid);
        if (!grid) return;
        st.card = card; st.gridEl = grid; st.pid = e.pointerId;
        st.x0 = e.clientX; st.y0 = e.clientY;
        st.pending = true;
        st.timer = setTimeout(function () {
            if (!st || !st.pending) return;
            st.pending = false;
            st.dragging = true;
            st.card.classList.add('dragging');
            st.gridEl.classList.add('drag-active');
        }, st.hold);
    }

    function onMove(e) {
        if (!st || e.pointerId !== st.pid) return;
        if (st.pending) {
            if (Math.abs(e.clientX - st.x0) > MOVE_CANCEL || Math.abs(e.clientY - st.y0) > MOVE_CANCEL) reset();
            return;
        }
        if (!st.dragging) return;
        e.preventDefault();
        var target = cardAt(e.clientX, e.clientY);
        if (target !== st.over) {
            if (st.over) st.over.classList.remove('drag-over');
            st.over = target;
            if (target) target.classList.add('drag-over');
        }
    }

    function onUp(e) {
        if (!st || e.pointerId !== st.pid) return;
        if (!st.dragging) { reset(); return; }
        var from = parseInt(st.card.getAttribute('data-drag-index'), 10);
        var to = st.over ? parseInt(st.over.getAttribute('data-drag-index'), 10) : NaN;
        var group = st.gridEl.getAttribute('data-drag-grid') || '';
        var ref = st.ref, method = st.method;
        reset();
        swallowNextClick();
        if (!isNaN(from) && !isNaN(to) && from !== to) {
            try {
                var p = ref.invokeMethodAsync(method, group, from, to);
                if (p && p.catch) p.catch(function () { });
            } catch (err) { }
        }
    }

    function onCancel(e) {
        if (st && e.pointerId === st.pid) reset();
    }

    // Keeps a touch drag from scrolling the page.
    function onTouchMove(e) {
        if (st && st.dragging && e.cancelable) e.preventDefault();
    }

    function onContextMenu(e) {
        if (st && (st.pending || st.dragging)) e.preventDefault();
    }

    // Stops the browser's own image/link drag inside cards.
    function onDragStart(e) {
        var t = e.target;
        if (st && t && t.closest && t.closest(st.item) && t.closest(st.grid)) e.preventDefault();
    }

    return {
        // init(dotNetRef, methodName, options): options.gridSelector|selector,
        // itemSelector|cardSelector, ignoreSelector|placeholderSelector, holdDelay|holdDuration (ms).
        init: function (dotNetRef, methodName, options) {
            window.GridDragManager.destroy();
            var o = options || {};
            var hold = parseInt(o.holdDelay != null ? o.holdDelay : o.holdDuration, 10);
            st = {
                ref: dotNetRef,
                method: methodName,
                grid: o.gridSelector || o.selector || '.gallery-grid',
                item: o.itemSelector || o.cardSelector || '[data-drag-index]',
                ignore: o.ignoreSelector || o.placeholderSelector || '',
                hold: isNaN(hold) ? 450 : hold,
                pending: false, dragging: false
            };
            document.addEventListener('pointerdown', onDown, true);
            document.addEventListener('pointermove', onMove, true);
            document.addEventListener('pointerup', onUp, true);
            document.addEventListener('pointercancel', onCancel, true);
            document.addEventListener('touchmove', onTouchMove, { capture: true, passive: false });
            document.addEventListener('contextmenu', onContextMenu, true);
            document.addEventListener('dragstart', onDragStart, true);
        },
        // destroy(): removes all listeners and any drag in progress.
        destroy: function () {
            if (!st) return;
            reset();
            document.removeEventListener('pointerdown', onDown, true);
            document.removeEventListener('pointermove', onMove, true);
            document.removeEventListener('pointerup', onUp, true);
            document.removeEventListener('pointercancel', onCancel, true);
            document.removeEventListener('touchmove', onTouchMove, { capture: true });
            document.removeEventListener('contextmenu', onContextMenu, true);
            document.removeEventListener('dragstart', onDragStart, true);
            st = null;
        }
    };
})();
