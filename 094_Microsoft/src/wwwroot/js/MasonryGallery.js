// Masonry layout for card grids: items (.masonry-item) are placed absolutely into columns,
// each item going to the shortest column. Item height comes from data-aspect-ratio
// (width / height) plus data-height-offset, else from the item's own rendered height.
// The container loses masonry-loading and gains masonry-ready once laid out.
window.MasonryGallery = (function () {
    var grids = {}; // selector -> state

    function num(v, d) {
        var n = parseFloat(v);
        return isFinite(n) ? n : d;
    }

    function first() {
        for (var i = 0; i < arguments.length; i++) {
            var v = arguments[i];
            if (v !== undefined && v !== null && v !== '' && isFinite(parseFloat(v))) return parseFloat(v);
        }
        return undefined;
    }

    // Reads the layout settings the callers pass; each page names them its own way.
    function settings(o, width) {
        var s = {
            itemSelector: o.itemSelector || o.itemSel || '.masonry-item',
            colWidth: first(o.columnWidth, o.minColumnWidth, o.minItemWidth, o.defaultWidth, o.baseWidth, o.rowHeight) || 200,
            gap: first(o.gap, o.gutter, o.baseMargin),
            padX: first(o.paddingX, o.containerPaddingInline, o.padding) || 0,
            minCols: first(o.minColumns, o.columns) || 1,
            maxCols: first(o.maxColumns) || 0
        };
        if (s.gap === undefined) s.gap = 16;
        var bp = first(o.mobileBreakpoint);
        if (bp && window.innerWidth < bp) {
            s.colWidth = first(o.mobileColumnWidth) || s.colWidth;
            s.minCols = first(o.mobileColumns) || s.minCols;
            var mg = first(o.mobileGap);
            if (mg !== undefined) s.gap = mg;
        }
        return s;
    }

    function bind(st, el) {
        unbind(st);
        st.el = el;
        if (!el) return;
        st.lastWidth = -1;
        if (window.ResizeObserver) {
            st.ro = new ResizeObserver(function () {
                if (st.el && st.el.clientWidth !== st.lastWidth) schedule(st);
            });
            st.ro.observe(el);
        } else {
            st.onResize = function () { schedule(st); };
            window.addEventListener('resize', st.onResize);
        }
        // Images/videos without a known ratio change height when they load.
        st.onLoad = function () { schedule(st); };
        el.addEventListener('load', st.onLoad, true);
        el.addEventListener('loadedmetadata', st.onLoad, true);
    }

    function unbind(st) {
        if (st.ro) { st.ro.disconnect(); st.ro = null; }
        if (st.onResize) { window.removeEventListener('resize', st.onResize); st.onResize = null; }
        if (st.el && st.onLoad) {
            st.el.removeEventListener('load', st.onLoad, true);
            st.el.removeEventListener('loadedmetadata', st.onLoad, true);
        }
        clearTimeout(st.timer);
        st.el = null;
    }

    function schedule(st) {
        clearTimeout(st.timer);
        st.timer = setTimeout(function () { layout(st); }, st.debounce);
    }

    // Lays the grid out; returns false when the container is missing or not visible.
    function layout(st) {
        var el = document.querySelector(st.selector);
        if (el !== st.el) bind(st, el);
        if (!el) return false;
        var width = el.clientWidth;
        st.lastWidth = width;
        if (width <= 0) return false;

        var s = settings(st.opts, width);
        if (getComputedStyle(el).position === 'static') el.style.position = 'relative';
        var inner = width - 2 * s.padX;
        var cols = Math.floor((inner + s.gap) / (s.colWidth + s.gap));
        cols = Math.max(cols, s.minCols, 1);
        if (s.maxCols > 0) cols = Math.min(cols, s.maxCols);
        var colW = (inner - s.gap * (cols - 1)) / cols;
        var heights = [];
        for (var c = 0; c < cols; c++) heights.push(0);

        var items = el.querySelectorAll(s.itemSelector);
        for (var i = 0; i < items.length; i++) {
            var it = items[i];
            var col = 0;
            for (var k = 1; k < cols; k++) if (heights[k] < heights[col]) col = k;
            it.style.position = 'absolute';
            it.style.boxSizing = 'border-box';
            it.style.float = 'none';
            it.style.width = colW + 'px';
            it.style.left = (s.padX + col * (colW + s.gap)) + 'px';
            it.style.top = heights[col] + 'px';
            var ratio = num(it.getAttribute('data-aspect-ratio'), 0);
            var h;
            if (ratio > 0) {
                var padIn = num(it.getAttribute('data-padding-inline'), 0);
                var offset = num(it.getAttribute('data-height-offset'), 0);
                h = Math.max(colW - padIn, 1) / ratio + offset;
                it.style.height = h + 'px';
            } else {
                it.style.height = '';
                h = it.offsetHeight;
            }
            heights[col] += h + s.gap;
        }
        var max = 0;
        for (var j = 0; j < cols; j++) max = Math.max(max, heights[j]);
        el.style.height = (items.length ? max - s.gap : 0) + 'px';
        el.classList.remove('masonry-loading');
        el.classList.add('masonry-ready');
        return true;
    }

    return {
        // init(selector, options) -> true when the grid was laid out (container present and visible).
        // Calling it again (e.g. on a new root element) replaces the earlier state.
        init: function (selector, options) {
            var old = grids[selector];
            if (old) unbind(old);
            var o = options || {};
            var st = {
                selector: selector,
                opts: o,
                debounce: first(o.resizeDebounceMs, o.resizeDebounce, o.debounceMs) || 60,
                el: null, ro: null, timer: null, lastWidth: -1
            };
            grids[selector] = st;
            return layout(st);
        },
        // rebuild(selector): lays the grid out again (items added, removed or resized).
        rebuild: function (selector) {
            var st = grids[selector];
            return st ? layout(st) : false;
        },
        // relayoutAll(): lays every live grid out again (e.g. after a zoom change).
        relayoutAll: function () {
            Object.keys(grids).forEach(function (k) { layout(grids[k]); });
        },
        // destroy(selector): stops watching the grid; the DOM is left as it is.
        destroy: function (selector) {
            var st = grids[selector];
            if (!st) return;
            unbind(st);
            delete grids[selector];
        }
    };
})();
