// Template editor canvas: selection, drag/resize/rotate of layers, zoom, grid, safe zone,
// layer-list reorder and mobile bottom sheets. Geometry is reported to TemplateEditorCanvas
// through its [JSInvokable] methods. Layer boxes are placed by Blazor (percent of canvas);
// this script only moves them live while the pointer is down.
(function () {
    'use strict';

    var MIN_ZOOM = 25, MAX_ZOOM = 400, GRID_STEP = 50, MIN_SIZE = 1, DRAG_THRESHOLD = 3;
    var HANDLES = ['nw', 'n', 'ne', 'e', 'se', 's', 'sw', 'w'];

    var S = {
        ref: null,          // DotNetObjectReference of TemplateEditorCanvas
        cw: 1, ch: 1,       // canvas size in template units
        layers: {},         // id -> { id, x, y, width, height, rotation, type, groupId, isLocked }
        live: {},           // id -> geometry shown while a drag is in progress
        lockAR: false,
        tool: 'select',
        grid: false,
        safe: false,
        space: false,
        drag: null,
        suppressClick: false,
        installed: false
    };

    function canvas() { return document.getElementById('te-canvas'); }
    function area() {
        var c = canvas();
        return (c && c.closest('.te-canvas-area')) || document.querySelector('.te-canvas-area');
    }
    function layerEl(id) { return document.getElementById('layer-' + id); }
    function scale() {
        var c = canvas();
        return c && c.clientWidth > 0 ? c.clientWidth / S.cw : 1;
    }
    function clampZoom(z) { return Math.max(MIN_ZOOM, Math.min(MAX_ZOOM, Math.round(z))); }
    function r1(v) { return Math.round(v * 10) / 10; }
    function pct(v, size) { return (v / size * 100).toFixed(4) + '%'; }

    function call(method) {
        if (!S.ref) return;
        var args = Array.prototype.slice.call(arguments, 1);
        try {
            var p = S.ref.invokeMethodAsync.apply(S.ref, [method].concat(args));
            if (p && p.catch) p.catch(function () { });
        } catch (e) { /* reference disposed */ }
    }

    function geom(id) {
        var l = S.live[id] || S.layers[id];
        if (!l) return null;
        return { x: +l.x || 0, y: +l.y || 0, w: +(l.w !== undefined ? l.w : l.width) || 0,
                 h: +(l.h !== undefined ? l.h : l.height) || 0, r: +(l.r !== undefined ? l.r : l.rotation) || 0 };
    }

    function selectedIds() {
        var c = canvas();
        if (!c) return [];
        return Array.prototype.map.call(c.querySelectorAll('.te-layer.te-layer-selected'),
            function (e) { return e.getAttribute('data-layer-id'); })
            .filter(function (id) { return !!S.layers[id]; });
    }

    function isLocked(id) {
        var l = S.layers[id];
        var el = layerEl(id);
        return !!(l && l.isLocked) || !!(el && el.classList.contains('te-layer-locked'));
    }

    function isEditableTarget(t) {
        if (!t || !t.closest) return false;
        return !!t.closest('input, textarea, select, [contenteditable=""], [contenteditable="true"]');
    }

    // ── Styles for the elements this script adds ──
    function injectStyles() {
        if (document.getElementById('te-js-styles')) return;
        var st = document.createElement('style');
        st.id = 'te-js-styles';
        st.textContent =
            '.te-canvas .te-layer{touch-action:none;user-select:none;-webkit-user-select:none;}' +
            '.te-sel-box{position:absolute;pointer-events:none;z-index:50;box-sizing:border-box;}' +
            '.te-sel-box.multi{outline:1px dashed #7F56D9;}' +
            '.te-sel-box .te-handle{position:absolute;width:10px;height:10px;margin:-5px 0 0 -5px;background:#fff;' +
            'border:1px solid #7F56D9;border-radius:2px;box-sizing:border-box;pointer-events:auto;touch-action:none;}' +
            '.te-sel-box.locked .te-handle{display:none;}' +
            '.te-handle-nw{left:0;top:0;cursor:nwse-resize;}.te-handle-n{left:50%;top:0;cursor:ns-resize;}' +
            '.te-handle-ne{left:100%;top:0;cursor:nesw-resize;}.te-handle-e{left:100%;top:50%;cursor:ew-resize;}' +
            '.te-handle-se{left:100%;top:100%;cursor:nwse-resize;}.te-handle-s{left:50%;top:100%;cursor:ns-resize;}' +
            '.te-handle-sw{left:0;top:100%;cursor:nesw-resize;}.te-handle-w{left:0;top:50%;cursor:ew-resize;}' +
            '.te-sel-box .te-handle-rot{left:50%;top:-24px;border-radius:50%;cursor:grab;}' +
            '.te-sel-box.multi .te-handle-rot{display:none;}' +
            '@media (pointer:coarse){.te-sel-box .te-handle{width:18px;height:18px;margin:-9px 0 0 -9px;}' +
            '.te-sel-box .te-handle-rot{top:-32px;}}' +
            '.te-grid-overlay{position:absolute;inset:0;pointer-events:none;z-index:40;' +
            'background-image:linear-gradient(to right,rgba(127,86,217,.25) 1px,transparent 1px),' +
            'linear-gradient(to bottom,rgba(127,86,217,.25) 1px,transparent 1px);}' +
            '.te-safe-zone{position:absolute;inset:5%;pointer-events:none;z-index:41;border:1px dashed rgba(240,68,56,.85);}' +
            '.te-hand-tool .te-canvas-area,.te-hand-tool .te-canvas-area *{cursor:grab !important;}' +
            '.te-layer-item.te-drop-above{box-shadow:inset 0 2px 0 #7F56D9;}' +
            '.te-layer-item.te-drop-below{box-shadow:inset 0 -2px 0 #7F56D9;}' +
            '[data-group-id].te-drop-into{outline:2px solid #7F56D9;}';
        document.head.appendChild(st);
    }

    // ── Overlays (selection box, grid, safe zone) appended to the canvas ──
    function child(cls, build) {
        var c = canvas();
        if (!c) return null;
        var el = c.querySelector(':scope > .' + cls);
        if (!el) {
            el = document.createElement('div');
            el.className = cls;
            if (build) build(el);
            c.appendChild(el);
        }
        return el;
    }

    function selBox() {
        return child('te-sel-box', function (box) {
            HANDLES.concat(['rot']).forEach(function (h) {
                var d = document.createElement('div');
                d.className = 'te-handle te-handle-' + h;
                d.setAttribute('data-handle', h);
                box.appendChild(d);
            });
        });
    }

    function refreshOverlay() {
        var c = canvas();
        if (!c) return;
        var s = scale();
        var box = selBox();
        var ids = selectedIds();
        box.classList.toggle('te-lock-ar', S.lockAR);
        if (ids.length === 0) { box.style.display = 'none'; }
        else {
            var b;
            if (ids.length === 1) { b = geom(ids[0]); }
            else {
                var minX = Infinity, minY = Infinity, maxX = -Infinity, maxY = -Infinity;
                ids.forEach(function (id) {
                    var g = geom(id);
                    minX = Math.min(minX, g.x); minY = Math.min(minY, g.y);
                    maxX = Math.max(maxX, g.x + g.w); maxY = Math.max(maxY, g.y + g.h);
                });
                b = { x: minX, y: minY, w: maxX - minX, h: maxY - minY, r: 0 };
            }
            box.style.display = '';
            box.style.left = (b.x * s) + 'px';
            box.style.top = (b.y * s) + 'px';
            box.style.width = (b.w * s) + 'px';
            box.style.height = (b.h * s) + 'px';
            box.style.transform = b.r ? 'rotate(' + b.r + 'deg)' : '';
            box.classList.toggle('multi', ids.length > 1);
            box.classList.toggle('locked', ids.some(isLocked));
        }
        // Grid and safe zone
        var grid = c.querySelector(':scope > .te-grid-overlay');
        if (S.grid) {
            grid = child('te-grid-overlay');
            var step = Math.max(4, GRID_STEP * s);
            grid.style.backgroundSize = step + 'px ' + step + 'px';
        } else if (grid) grid.remove();
        var safe = c.querySelector(':scope > .te-safe-zone');
        if (S.safe) child('te-safe-zone');
        else if (safe) safe.remove();
    }

    // Shows a layer at the given geometry while dragging (same percent format as the render).
    function applyLive(id, g) {
        S.live[id] = g;
        var el = layerEl(id);
        if (!el) return;
        el.style.left = pct(g.x, S.cw);
        el.style.top = pct(g.y, S.ch);
        el.style.width = pct(g.w, S.cw);
        el.style.height = pct(g.h, S.ch);
        el.style.transform = 'rotate(' + g.r + 'deg)';
    }

    // ── Zoom ──
    function applyZoom(z) {
        var c = canvas(), a = area();
        if (!c) return;
        var fx = 0.5, fy = 0.5;
        if (a && a.scrollWidth > 0) {
            fx = (a.scrollLeft + a.clientWidth / 2) / a.scrollWidth;
            fy = (a.scrollTop + a.clientHeight / 2) / a.scrollHeight;
        }
        c.style.width = (S.cw * z / 100) + 'px';
        c.style.height = (S.ch * z / 100) + 'px';
        if (a) {
            a.scrollLeft = fx * a.scrollWidth - a.clientWidth / 2;
            a.scrollTop = fy * a.scrollHeight - a.clientHeight / 2;
        }
        refreshOverlay();
    }

    function setZoomAndReport(z) {
        z = clampZoom(z);
        applyZoom(z);
        call('JsUpdateZoom', z);
        return z;
    }

    function available() {
        var a = area();
        if (!a) return null;
        var cs = getComputedStyle(a);
        var w = a.clientWidth - parseFloat(cs.paddingLeft) - parseFloat(cs.paddingRight);
        var h = a.clientHeight - parseFloat(cs.paddingTop) - parseFloat(cs.paddingBottom);
        return { w: Math.max(1, w), h: Math.max(1, h) };
    }

    // ── Pointer interaction ──
    function onPointerDown(e) {
        var c = canvas(), a = area();
        if (!c || !a || !S.ref || e.button !== 0 || !a.contains(e.target) || isEditableTarget(e.target)) return;

        if (S.tool === 'hand' || S.space) {
            S.drag = { kind: 'pan', sx: e.clientX, sy: e.clientY, sl: a.scrollLeft, st: a.scrollTop };
            e.preventDefault();
            return;
        }

        var handle = e.target.closest('.te-sel-box .te-handle');
        if (handle) { startHandleDrag(e, handle.getAttribute('data-handle')); return; }

        var el = e.target.closest('.te-layer');
        if (!el || !c.contains(el)) return;
        var id = el.getAttribute('data-layer-id');
        if (!S.layers[id]) return;

        var add = e.shiftKey || e.metaKey || e.ctrlKey;
        var wasSelected = el.classList.contains('te-layer-selected');
        var ids;
        if (add) ids = [];                        // toggled on pointer up, no move
        else if (wasSelected) ids = selectedIds();
        else {
            call('JsSelectLayer', id, false);
            var gid = S.layers[id].groupId;
            ids = gid ? Object.keys(S.layers).filter(function (k) { return S.layers[k].groupId === gid; }) : [id];
        }
        if (isLocked(id)) ids = [];
        ids = ids.filter(function (k) { return !isLocked(k) && layerEl(k); });

        var start = {};
        ids.forEach(function (k) { start[k] = geom(k); });
        S.drag = { kind: 'move', id: id, ids: ids, start: start, sx: e.clientX, sy: e.clientY,
                   moved: false, add: add, wasSelected: wasSelected, alt: e.altKey };
        e.preventDefault();
    }

    function startHandleDrag(e, h) {
        var ids = selectedIds().filter(function (k) { return layerEl(k); });
        if (ids.length === 0 || ids.some(isLocked)) return;
        var start = {};
        ids.forEach(function (k) { start[k] = geom(k); });
        var box;
        if (ids.length === 1) box = start[ids[0]];
        else {
            var minX = Infinity, minY = Infinity, maxX = -Infinity, maxY = -Infinity;
            ids.forEach(function (k) {
                var g = start[k];
                minX = Math.min(minX, g.x); minY = Math.min(minY, g.y);
                maxX = Math.max(maxX, g.x + g.w); maxY = Math.max(maxY, g.y + g.h);
            });
            box = { x: minX, y: minY, w: maxX - minX, h: maxY - minY, r: 0 };
        }
        if (h === 'rot' && ids.length !== 1) return;
        S.drag = { kind: h === 'rot' ? 'rotate' : 'resize', handle: h, ids: ids, start: start, box: box,
                   sx: e.clientX, sy: e.clientY, moved: false };
        e.preventDefault();
        e.stopPropagation();
    }

    // New box after dragging handle (hx, hy in -1..1) by (dx, dy) template units; the opposite
    // side stays fixed, also for rotated boxes.
    function resizeBox(b, hx, hy, dx, dy, lock) {
        var rad = b.r * Math.PI / 180, cos = Math.cos(rad), sin = Math.sin(rad);
        var lx = dx * cos + dy * sin, ly = -dx * sin + dy * cos;   // delta in the box's own axes
        var w = b.w + hx * lx, h = b.h + hy * ly;
        if (lock && b.w > 0 && b.h > 0) {
            var ratio = b.w / b.h;
            if (hx === 0) w = h * ratio;
            else if (hy === 0) h = w / ratio;
            else if (Math.abs(w / b.w) >= Math.abs(h / b.h)) h = w / ratio;
            else w = h * ratio;
        }
        w = Math.max(MIN_SIZE, w); h = Math.max(MIN_SIZE, h);
        // fixed anchor (opposite handle) in world space
        var cx = b.x + b.w / 2, cy = b.y + b.h / 2;
        var ax = -hx * b.w / 2, ay = -hy * b.h / 2;
        var wx = cx + ax * cos - ay * sin, wy = cy + ax * sin + ay * cos;
        var nax = -hx * w / 2, nay = -hy * h / 2;
        var ncx = wx - (nax * cos - nay * sin), ncy = wy - (nax * sin + nay * cos);
        return { x: ncx - w / 2, y: ncy - h / 2, w: w, h: h, r: b.r };
    }

    function onPointerMove(e) {
        var d = S.drag;
        if (!d) return;
        if (d.kind === 'pan') {
            var a = area();
            if (a) { a.scrollLeft = d.sl - (e.clientX - d.sx); a.scrollTop = d.st - (e.clientY - d.sy); }
            return;
        }
        var s = scale();
        var dx = (e.clientX - d.sx) / s, dy = (e.clientY - d.sy) / s;
        if (!d.moved) {
            if (Math.abs(e.clientX - d.sx) < DRAG_THRESHOLD && Math.abs(e.clientY - d.sy) < DRAG_THRESHOLD) return;
            if (d.kind === 'move' && d.ids.length === 0) return;
            d.moved = true;
            call('JsPushUndo');
            if (d.kind === 'move' && d.alt) call('JsAltDuplicate');
        }
        if (d.kind === 'move') {
            d.ids.forEach(function (k) {
                var g = d.start[k];
                applyLive(k, { x: g.x + dx, y: g.y + dy, w: g.w, h: g.h, r: g.r });
            });
        } else if (d.kind === 'resize') {
            var hx = d.handle.indexOf('w') >= 0 ? -1 : d.handle.indexOf('e') >= 0 ? 1 : 0;
            var hy = d.handle.indexOf('n') >= 0 ? -1 : d.handle.indexOf('s') >= 0 ? 1 : 0;
            var nb = resizeBox(d.box, hx, hy, dx, dy, S.lockAR || e.shiftKey);
            if (d.ids.length === 1) applyLive(d.ids[0], nb);
            else {
                var sx = nb.w / (d.box.w || 1), sy = nb.h / (d.box.h || 1);
                d.ids.forEach(function (k) {
                    var g = d.start[k];
                    applyLive(k, { x: nb.x + (g.x - d.box.x) * sx, y: nb.y + (g.y - d.box.y) * sy,
                                   w: g.w * sx, h: g.h * sy, r: g.r });
                });
            }
        } else if (d.kind === 'rotate') {
            var c = canvas().getBoundingClientRect();
            var b = d.box;
            var cx = c.left + (b.x + b.w / 2) * s, cy = c.top + (b.y + b.h / 2) * s;
            var deg = Math.atan2(e.clientY - cy, e.clientX - cx) * 180 / Math.PI + 90;
            if (e.shiftKey) deg = Math.round(deg / 15) * 15;
            deg = ((deg % 360) + 360) % 360;
            applyLive(d.ids[0], { x: b.x, y: b.y, w: b.w, h: b.h, r: deg });
        }
        refreshOverlay();
    }

    function onPointerUp() {
        var d = S.drag;
        if (!d) return;
        S.drag = null;
        // The click that follows is ours: Blazor's layer onclick would reset the selection and
        // its canvas onclick would clear it.
        S.suppressClick = true;
        setTimeout(function () { S.suppressClick = false; }, 400);
        if (d.kind === 'pan') return;
        if (d.kind === 'move') {
            if (!d.moved) {
                if (d.add) call('JsSelectLayer', d.id, true);
                else if (d.wasSelected) call('JsSelectLayer', d.id, false);
                return;
            }
        }
        if (!d.moved) return;
        var ids = d.ids;
        if (d.kind === 'rotate') {
            call('JsUpdateLayerRotation', ids[0], r1(S.live[ids[0]].r));
        } else if (ids.length === 1) {
            var g = S.live[ids[0]];
            if (d.kind === 'move') call('JsUpdateLayerPosition', ids[0], r1(g.x), r1(g.y));
            else call('JsUpdateLayerSize', ids[0], r1(g.x), r1(g.y), r1(g.w), r1(g.h));
        } else if (d.kind === 'move' && isWholeGroup(d.id, ids)) {
            // A group dragged by one member: that member's place and the shift of the others.
            var m = S.live[d.id], s0 = d.start[d.id];
            call('JsUpdateGroupDrag', d.id, r1(m.x), r1(m.y), r1(m.x - s0.x), r1(m.y - s0.y));
        } else {
            call('JsUpdateGroupSize', JSON.stringify(ids.map(function (k) {
                var g = S.live[k];
                return { id: k, x: r1(g.x), y: r1(g.y), w: r1(g.w), h: r1(g.h) };
            })));
        }
    }

    // True when ids are exactly the members of the dragged layer's group.
    function isWholeGroup(id, ids) {
        var l = S.layers[id], gid = l && l.groupId;
        if (!gid || ids.indexOf(id) < 0) return false;
        var members = Object.keys(S.layers).filter(function (k) { return S.layers[k].groupId === gid; });
        return members.length === ids.length && ids.every(function (k) { return S.layers[k].groupId === gid; });
    }

    function onClickCapture(e) {
        if (!S.suppressClick || !canvas()) return;
        if (e.target.closest && e.target.closest('#te-canvas')) {
            e.stopPropagation();
            S.suppressClick = false;
        }
    }

    function onDblClick(e) {
        var c = canvas();
        if (!c || !S.ref) return;
        var el = e.target.closest && e.target.closest('.te-layer');
        if (!el || !c.contains(el)) return;
        var id = el.getAttribute('data-layer-id');
        var l = S.layers[id];
        if (!l) return;
        if (l.type === 'text' || l.type === 'leadanswer') call('JsStartTextEdit', id);
        else if (l.type === 'image' || l.type === 'video' || l.type === 'logo') call('JsPickLayerMedia', id);
    }

    function onKeyDown(e) {
        if (!canvas() || !S.ref || isEditableTarget(e.target)) return;
        var mod = e.ctrlKey || e.metaKey, k = e.key, lk = (k || '').toLowerCase();
        var handled = true;
        if (mod && lk === 'z') call(e.shiftKey ? 'JsRedo' : 'JsUndo');
        else if (mod && lk === 'y') call('JsRedo');
        else if (mod && lk === 'd') call('JsDuplicateSelectedLayer');
        else if (mod && lk === 'c') call('JsCopy');
        else if (mod && lk === 'v') call('JsPaste');
        else if (mod && lk === 'a') call('JsSelectAll');
        else if (mod && lk === 'g') call(e.shiftKey ? 'JsUngroup' : 'JsGroup');
        else if (mod && lk === 'l') { var sel = selectedIds(); if (sel.length) call('JsToggleLock', sel[0]); }
        else if (mod && k === "'") call('JsToggleGrid');
        else if (mod && (k === '=' || k === '+')) setZoomAndReport(scale() * 100 + 25);
        else if (mod && k === '-') setZoomAndReport(scale() * 100 - 25);
        else if (mod && k === '0') setZoomAndReport(100);
        else if (mod) handled = false;
        else if (k === 'Delete' || k === 'Backspace') call('JsDeleteSelectedLayer');
        else if (k === 'ArrowLeft' || k === 'ArrowRight' || k === 'ArrowUp' || k === 'ArrowDown') {
            var step = e.shiftKey ? 10 : 1;
            call('JsNudge', k === 'ArrowLeft' ? -step : k === 'ArrowRight' ? step : 0,
                 k === 'ArrowUp' ? -step : k === 'ArrowDown' ? step : 0);
        }
        else if (k === ']') call('JsMoveForward');
        else if (k === '[') call('JsMoveBackward');
        else if (k === 'Escape') call('JsDeselectAll');
        else if (e.shiftKey && e.code === 'Digit1') window.TemplateEditor.fitToView();
        else if (e.shiftKey && e.code === 'Digit2') call('JsZoomToSelection');
        else if ((lk === 'v' || lk === 'h') && !e.shiftKey) {
            var tool = lk === 'v' ? 'select' : 'hand';
            window.TemplateEditor.setTool(tool);
            call('JsSetTool', tool);
        }
        else if (k === ' ') { if (!S.space) { S.space = true; document.documentElement.classList.add('te-hand-tool'); } }
        else handled = false;
        if (handled) e.preventDefault();
    }

    function onKeyUp(e) {
        if (e.key === ' ' && S.space) {
            S.space = false;
            if (S.tool !== 'hand') document.documentElement.classList.remove('te-hand-tool');
        }
    }

    function onWheel(e) {
        var a = area();
        if (!a || !S.ref || !(e.ctrlKey || e.metaKey) || !a.contains(e.target)) return;
        e.preventDefault();
        setZoomAndReport(scale() * 100 * (e.deltaY < 0 ? 1.1 : 1 / 1.1));
    }

    function hasFiles(e) {
        var t = e.dataTransfer && e.dataTransfer.types;
        return !!t && Array.prototype.indexOf.call(t, 'Files') >= 0;
    }
    function onDragOver(e) {
        var a = area();
        if (!a || !S.ref || !a.contains(e.target) || !hasFiles(e)) return;
        e.preventDefault();
        e.dataTransfer.dropEffect = 'copy';
    }
    function onDrop(e) {
        var a = area();
        if (!a || !S.ref || !a.contains(e.target) || !hasFiles(e)) return;
        e.preventDefault();
        Array.prototype.forEach.call(e.dataTransfer.files, function (f) {
            if (!/^image\//.test(f.type)) return;
            var rd = new FileReader();
            rd.onload = function () { call('JsDropImage', rd.result); };
            rd.readAsDataURL(f);
        });
    }

    function install() {
        if (S.installed) return;
        S.installed = true;
        injectStyles();
        document.addEventListener('pointerdown', onPointerDown);
        window.addEventListener('pointermove', onPointerMove);
        window.addEventListener('pointerup', onPointerUp);
        window.addEventListener('pointercancel', onPointerUp);
        window.addEventListener('click', onClickCapture, true);
        document.addEventListener('dblclick', onDblClick);
        document.addEventListener('keydown', onKeyDown);
        document.addEventListener('keyup', onKeyUp);
        document.addEventListener('wheel', onWheel, { passive: false });
        document.addEventListener('dragover', onDragOver);
        document.addEventListener('drop', onDrop);
        window.addEventListener('resize', refreshOverlay);
    }

    // ── Layer list reorder (HTML5 drag and drop inside .te-panel-left) ──
    var boundPanels = new WeakSet();
    var listDrag = null;

    function clearDropMarks(panel) {
        panel.querySelectorAll('.te-drop-above, .te-drop-below, .te-drop-into').forEach(function (x) {
            x.classList.remove('te-drop-above', 'te-drop-below', 'te-drop-into');
        });
    }

    function dropTarget(panel, e) {
        var item = e.target.closest && e.target.closest('.te-layer-item[data-layer-id]');
        if (item && panel.contains(item)) {
            var r = item.getBoundingClientRect();
            return { el: item, id: item.getAttribute('data-layer-id'), above: e.clientY < r.top + r.height / 2 };
        }
        var grp = e.target.closest && e.target.closest('[data-group-id]');
        if (grp && panel.contains(grp)) return { el: grp, groupId: grp.getAttribute('data-group-id') };
        return null;
    }

    function bindPanel(panel) {
        if (boundPanels.has(panel)) return;
        boundPanels.add(panel);
        panel.addEventListener('dragstart', function (e) {
            var item = e.target.closest && e.target.closest('.te-layer-item[data-layer-id]');
            if (!item) return;
            listDrag = item.getAttribute('data-layer-id');
            e.dataTransfer.effectAllowed = 'move';
            try { e.dataTransfer.setData('text/plain', listDrag); } catch (x) { /* ignore */ }
        });
        panel.addEventListener('dragover', function (e) {
            if (!listDrag) return;
            var t = dropTarget(panel, e);
            clearDropMarks(panel);
            if (!t || t.id === listDrag) return;
            e.preventDefault();
            e.dataTransfer.dropEffect = 'move';
            t.el.classList.add(t.id ? (t.above ? 'te-drop-above' : 'te-drop-below') : 'te-drop-into');
        });
        panel.addEventListener('dragleave', function (e) {
            if (!panel.contains(e.relatedTarget)) clearDropMarks(panel);
        });
        panel.addEventListener('drop', function (e) {
            if (!listDrag) return;
            var t = dropTarget(panel, e);
            var src = listDrag;
            listDrag = null;
            clearDropMarks(panel);
            if (!t || t.id === src) return;
            e.preventDefault();
            if (t.id) {
                var tl = S.layers[t.id];
                call('JsReorderLayer', src, t.id, t.above, (tl && tl.groupId) || null);
            } else {
                call('JsReorderLayer', src, '', false, t.groupId);
            }
        });
        panel.addEventListener('dragend', function () { listDrag = null; clearDropMarks(panel); });
    }

    // ── Mobile bottom sheets ──
    var boundHandles = new WeakSet();

    function sheetOf(handle) {
        return handle.closest('.te-panel-float, .te-panel-left, .te-panel-right') || handle.parentElement;
    }

    function bindSheetHandle(handle) {
        if (boundHandles.has(handle)) return;
        boundHandles.add(handle);
        handle.addEventListener('pointerdown', function (e) {
            var sheet = sheetOf(handle);
            if (!sheet) return;
            var startY = e.clientY, startH = sheet.getBoundingClientRect().height;
            var minH = handle.getBoundingClientRect().height || 28;
            try { handle.setPointerCapture(e.pointerId); } catch (x) { /* ignore */ }
            function move(ev) {
                var hgt = Math.max(minH, Math.min(window.innerHeight * 0.9, startH + (startY - ev.clientY)));
                sheet.style.maxHeight = hgt + 'px';
                sheet.style.height = hgt + 'px';
            }
            function up() {
                handle.removeEventListener('pointermove', move);
                handle.removeEventListener('pointerup', up);
                handle.removeEventListener('pointercancel', up);
            }
            handle.addEventListener('pointermove', move);
            handle.addEventListener('pointerup', up);
            handle.addEventListener('pointercancel', up);
            e.preventDefault();
        });
    }

    window.TemplateEditor = {
        // Sets up the editor: .NET reference for callbacks, canvas size in template units.
        init: function (dotNetRef, width, height) {
            S.ref = dotNetRef;
            S.cw = Math.max(1, +width || 1);
            S.ch = Math.max(1, +height || 1);
            S.live = {};
            install();
            // Keep an over-sized canvas fully scrollable inside the flex-centred area.
            var a = area();
            if (a) { a.style.justifyContent = 'safe center'; a.style.alignItems = 'safe center'; }
            refreshOverlay();
        },

        // Receives the layers (JSON array of { id, x, y, width, height, rotation, type, groupId, isLocked }).
        updateLayers: function (json) {
            var list;
            try { list = JSON.parse(json) || []; } catch (e) { return; }
            var map = {};
            list.forEach(function (l) { map[l.id] = l; });
            S.layers = map;
            if (!S.drag) S.live = {};
            refreshOverlay();
        },

        updateCanvasSize: function (width, height) {
            S.cw = Math.max(1, +width || 1);
            S.ch = Math.max(1, +height || 1);
            refreshOverlay();
        },

        setLockAspectRatio: function (on) {
            S.lockAR = !!on;
            refreshOverlay();
        },

        // Zoom so the whole canvas fits the visible area; the new percent goes back to .NET.
        fitToView: function () {
            var av = available();
            if (!av) return;
            setZoomAndReport(Math.floor(Math.min(av.w / S.cw, av.h / S.ch) * 100));
        },

        initLayerDrag: function (dotNetRef) {
            if (dotNetRef) S.ref = dotNetRef;
            document.querySelectorAll('.te-panel-left').forEach(function (panel) {
                bindPanel(panel);
                panel.querySelectorAll('.te-layer-item[data-layer-id]').forEach(function (it) {
                    if (it.getAttribute('draggable') !== 'true') it.setAttribute('draggable', 'true');
                });
            });
        },

        initBottomSheetDrag: function () {
            document.querySelectorAll('.te-sheet-handle').forEach(bindSheetHandle);
        },

        // Returns a sheet to its resting (stylesheet) height and scrolls it to the top.
        collapseSheet: function (selector) {
            var sheet = document.querySelector(selector);
            if (!sheet) return;
            sheet.style.maxHeight = '';
            sheet.style.height = '';
            sheet.scrollTop = 0;
        },

        // rectsJson: [{ x, y, w, h }] of the selected layers; zooms and scrolls to their bounds.
        zoomToSelection: function (rectsJson) {
            var rects;
            try { rects = JSON.parse(rectsJson) || []; } catch (e) { return; }
            if (!rects.length) return;
            var minX = Infinity, minY = Infinity, maxX = -Infinity, maxY = -Infinity;
            rects.forEach(function (r) {
                minX = Math.min(minX, r.x); minY = Math.min(minY, r.y);
                maxX = Math.max(maxX, r.x + r.w); maxY = Math.max(maxY, r.y + r.h);
            });
            var bw = Math.max(1, maxX - minX), bh = Math.max(1, maxY - minY);
            var av = available(), a = area(), c = canvas();
            if (!av || !a || !c) return;
            var z = setZoomAndReport(Math.min(av.w / bw, av.h / bh) * 90);
            var cr = c.getBoundingClientRect(), ar = a.getBoundingClientRect();
            var left = cr.left - ar.left + a.scrollLeft, top = cr.top - ar.top + a.scrollTop;
            a.scrollLeft = left + (minX + bw / 2) * z / 100 - a.clientWidth / 2;
            a.scrollTop = top + (minY + bh / 2) * z / 100 - a.clientHeight / 2;
        },

        setZoom: function (percent) {
            applyZoom(clampZoom(+percent || 100));
        },

        setGrid: function (show) {
            S.grid = !!show;
            refreshOverlay();
        },

        setSafeZone: function (show) {
            S.safe = !!show;
            refreshOverlay();
        },

        // "select" moves layers; "hand" pans the canvas area.
        setTool: function (tool) {
            S.tool = tool || 'select';
            document.documentElement.classList.toggle('te-hand-tool', S.tool === 'hand' || S.space);
        }
    };
})();
