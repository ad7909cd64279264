// Live camera preview of the booth and settings screens.
// Frames come from the app's local frame server (CameraMjpegServer, "http://127.0.0.1:{port}/latest"):
// each GET returns one JPEG with an X-Frame-Seq header; "?after=<seq>" parks the request until a newer
// frame exists (or answers 204 after about 1 s). The frame goes into the <img> (or <canvas>) whose id
// the page passes. The element's closest [data-fill-mode] ancestor is the preview area: in "Fit" mode
// the area is sized in px to the (rotated) frame aspect inside its parent, otherwise it fills it.
// Rotation, mirroring, digital zoom and brightness are CSS on the element.
window.CameraPoller = (function () {
  var BLANK = 'data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7';

  var st = {
    id: null, useCanvas: false, url: null,
    el: null, area: null, orig: null, placeholder: null,
    gen: 0, abort: null, objUrl: null,
    natW: 0, natH: 0,
    rot: 0, flipH: false, flipV: false, zoom: 1, cx: 0.5, cy: 0.5,
    brightness: 0,
    ro: null, drag: null
  };

  function sleep(ms) { return new Promise(function (r) { setTimeout(r, ms); }); }

  // The element is looked up again whenever Blazor has replaced it.
  function resolveEl() {
    if (st.el && st.el.isConnected) return st.el;
    if (!st.id) return null;
    var el = document.getElementById(st.id);
    if (!el) return null;
    st.el = el;
    // The markup's own values are kept on the element the first time it is seen, so a later
    // bind to the same element does not take this script's changes for them.
    if (!el.__cameraPollerOrig) {
      el.__cameraPollerOrig = {
        position: el.style.position, left: el.style.left, top: el.style.top,
        width: el.style.width, height: el.style.height,
        maxWidth: el.style.maxWidth, maxHeight: el.style.maxHeight,
        src: el.tagName === 'IMG' ? (el.getAttribute('src') || BLANK) : null
      };
    }
    st.orig = el.__cameraPollerOrig;
    st.placeholder = st.orig.src;
    if (el.tagName === 'IMG') el.draggable = false;
    st.area = el.closest('[data-fill-mode]') || el.parentElement;
    watchResize();
    return el;
  }

  function watchResize() {
    if (st.ro) { st.ro.disconnect(); st.ro = null; }
    if (!st.area || typeof ResizeObserver === 'undefined') return;
    st.ro = new ResizeObserver(function () { applyTransform(); });
    st.ro.observe(st.area);
    if (st.area.parentElement) st.ro.observe(st.area.parentElement);
  }

  function innerSize(box) {
    var cs = getComputedStyle(box);
    var w = box.clientWidth - (parseFloat(cs.paddingLeft) || 0) - (parseFloat(cs.paddingRight) || 0);
    var h = box.clientHeight - (parseFloat(cs.paddingTop) || 0) - (parseFloat(cs.paddingBottom) || 0);
    return { w: Math.max(0, w), h: Math.max(0, h) };
  }

  function quarterTurn() {
    var q = ((st.rot % 360) + 360) % 360;
    return q === 90 || q === 270;
  }

  // Sizes the area (fill mode) and places the media element with rotation, zoom and mirroring.
  function applyTransform() {
    var el = resolveEl();
    if (!el) return;
    var area = st.area;
    var q = ((st.rot % 360) + 360) % 360;
    var quarter = quarterTurn();

    var mode = area ? area.getAttribute('data-fill-mode') : null;
    if (area && mode) {
      var box = area.parentElement;
      var sized = false;
      if (mode === 'Fit' && st.natW > 0 && st.natH > 0 && box) {
        var aspect = quarter ? st.natH / st.natW : st.natW / st.natH;
        var b = innerSize(box);
        if (b.w > 0 && b.h > 0) {
          var w = b.w, h = w / aspect;
          if (h > b.h) { h = b.h; w = h * aspect; }
          area.style.width = Math.round(w) + 'px';
          area.style.height = Math.round(h) + 'px';
          sized = true;
        }
      }
      if (!sized) { area.style.width = '100%'; area.style.height = '100%'; }
    }

    var aw = area ? area.clientWidth : 0, ah = area ? area.clientHeight : 0;
    var o = st.orig;
    var parts = [];
    var ew, eh;
    if (quarter && aw > 0 && ah > 0) {
      // A quarter turn swaps the box: the element gets the area's height as width and vice versa.
      if (getComputedStyle(area).position === 'static') area.style.position = 'relative';
      el.style.position = 'absolute';
      el.style.left = '50%';
      el.style.top = '50%';
      el.style.width = ah + 'px';
      el.style.height = aw + 'px';
      el.style.maxWidth = 'none';
      el.style.maxHeight = 'none';
      parts.push('translate(-50%, -50%)');
      ew = ah; eh = aw;
    } else {
      el.style.position = o.position; el.style.left = o.left; el.style.top = o.top;
      el.style.width = o.width; el.style.height = o.height;
      el.style.maxWidth = o.maxWidth; el.style.maxHeight = o.maxHeight;
      ew = el.clientWidth || aw; eh = el.clientHeight || ah;
    }
    if (q) parts.push('rotate(' + q + 'deg)');
    var zoomed = st.zoom > 1.000001;
    if (zoomed) {
      // The display centre (cx, cy) of the mirrored frame is moved to the middle, then scaled.
      parts.push('scale(' + st.zoom + ')');
      parts.push('translate(' + ((0.5 - st.cx) * ew) + 'px, ' + ((0.5 - st.cy) * eh) + 'px)');
    }
    if (st.flipH || st.flipV) parts.push('scale(' + (st.flipH ? -1 : 1) + ', ' + (st.flipV ? -1 : 1) + ')');
    el.style.transformOrigin = '50% 50%';
    el.style.transform = parts.join(' ');
    if (zoomed && area) area.style.overflow = 'hidden';
    applyBrightness(el);
  }

  function applyBrightness(el) {
    var b = Number(st.brightness) || 0;
    el.style.filter = b === 0 ? '' : 'brightness(' + Math.max(0, 1 + b / 100) + ')';
  }

  function stopLoop() {
    st.gen++;
    if (st.abort) { try { st.abort.abort(); } catch (e) { } st.abort = null; }
  }

  function revokeUrl() {
    if (st.objUrl) { URL.revokeObjectURL(st.objUrl); st.objUrl = null; }
  }

  function setNatural(w, h) {
    if (w > 0 && h > 0 && (w !== st.natW || h !== st.natH)) {
      st.natW = w; st.natH = h;
      applyTransform();
    }
  }

  async function showFrame(blob, g) {
    var el = resolveEl();
    if (!el) return;
    if (el.tagName === 'CANVAS') {
      var bmp = await createImageBitmap(blob);
      if (g !== st.gen) { bmp.close(); return; }
      if (el.width !== bmp.width || el.height !== bmp.height) { el.width = bmp.width; el.height = bmp.height; }
      el.getContext('2d').drawImage(bmp, 0, 0);
      setNatural(bmp.width, bmp.height);
      bmp.close();
      return;
    }
    var url = URL.createObjectURL(blob);
    el.src = url;
    try { await el.decode(); } catch (e) { }
    if (st.objUrl && st.objUrl !== url) URL.revokeObjectURL(st.objUrl);
    st.objUrl = url;
    if (g !== st.gen) return;
    setNatural(el.naturalWidth, el.naturalHeight);
  }

  function loadImg(el, src) {
    return new Promise(function (resolve) {
      function done(ok) { el.removeEventListener('load', onLoad); el.removeEventListener('error', onErr); resolve(ok); }
      function onLoad() { done(true); }
      function onErr() { done(false); }
      el.addEventListener('load', onLoad);
      el.addEventListener('error', onErr);
      el.src = src;
    });
  }

  // Fallback when script requests to the frame server fail: the <img> loads the current frame
  // itself, one request after another (no sequence number, so paced at about 30 fps).
  async function imgLoop(g) {
    var n = 0;
    while (g === st.gen) {
      var el = resolveEl();
      if (!el || el.tagName !== 'IMG') { await sleep(200); continue; }
      var t0 = performance.now();
      var ok = await loadImg(el, st.url + (st.url.indexOf('?') < 0 ? '?' : '&') + 't=' + (++n));
      if (g !== st.gen) return;
      if (ok) setNatural(el.naturalWidth, el.naturalHeight);
      var wait = (ok ? 33 : 200) - (performance.now() - t0);
      if (wait > 0) await sleep(wait);
    }
  }

  // Long-poll loop: one request per frame, parked by the server until the next frame.
  async function loop(g) {
    var seq = -1, failures = 0;
    while (g === st.gen) {
      var t0 = performance.now();
      try {
        var ctl = new AbortController();
        st.abort = ctl;
        var u = st.url;
        if (seq >= 0) u += (u.indexOf('?') < 0 ? '?' : '&') + 'after=' + seq;
        var res = await fetch(u, { cache: 'no-store', signal: ctl.signal });
        if (g !== st.gen) return;
        if (res.status === 200) {
          var s = parseInt(res.headers.get('X-Frame-Seq'), 10);
          var blob = await res.blob();
          if (g !== st.gen) return;
          failures = 0;
          if (blob.size > 0) await showFrame(blob, g);
          if (isNaN(s)) { seq = -1; await sleep(33); } else { seq = s; }
          continue;
        }
        // 204: no frame yet (answered at once) or long-poll timeout (answered after ~1 s).
        if (performance.now() - t0 < 100) await sleep(100);
      } catch (e) {
        if (g !== st.gen) return;
        if (++failures >= 3 && !st.useCanvas) { revokeUrl(); return imgLoop(g); }
        await sleep(500);
      }
    }
  }

  function bind(elementId, useCanvas) {
    if (st.id !== elementId) { st.el = null; }
    st.id = elementId;
    st.useCanvas = !!useCanvas;
    resolveEl();
    applyTransform();
  }

  // Drag panning of a zoomed preview; the end position goes to dotNetRef.OnZoomDragEnd(u, v, aspect).
  function onPointerDown(e) {
    var d = st.drag;
    var area = st.area;
    if (!d || d.pointerId !== null || !area || !area.contains(e.target)) return;
    if (!(st.zoom > 1.000001)) return;
    d.pointerId = e.pointerId;
    d.x = e.clientX; d.y = e.clientY;
    d.cx = st.cx; d.cy = st.cy;
    d.moved = false;
    try { area.setPointerCapture(e.pointerId); } catch (err) { }
    e.preventDefault();
  }

  function onPointerMove(e) {
    var d = st.drag;
    if (!d || d.pointerId !== e.pointerId) return;
    var el = resolveEl();
    if (!el) return;
    var dx = e.clientX - d.x, dy = e.clientY - d.y;
    if (!d.moved && Math.abs(dx) + Math.abs(dy) < 3) return;
    d.moved = true;
    // Screen delta back into the element's unrotated frame.
    var a = st.rot * Math.PI / 180, c = Math.cos(a), s = Math.sin(a);
    var ex = dx * c + dy * s, ey = -dx * s + dy * c;
    var area = st.area;
    var ew = quarterTurn() ? area.clientHeight : (el.clientWidth || area.clientWidth);
    var eh = quarterTurn() ? area.clientWidth : (el.clientHeight || area.clientHeight);
    if (!(ew > 0 && eh > 0)) return;
    var half = 0.5 / st.zoom;
    st.cx = Math.min(1 - half, Math.max(half, d.cx - ex / st.zoom / ew));
    st.cy = Math.min(1 - half, Math.max(half, d.cy - ey / st.zoom / eh));
    applyTransform();
  }

  function onPointerUp(e) {
    var d = st.drag;
    if (!d || d.pointerId !== e.pointerId) return;
    d.pointerId = null;
    if (d.moved && d.ref) {
      d.ref.invokeMethodAsync('OnZoomDragEnd', st.cx, st.cy, api.getDisplayedAspect());
    }
  }

  var api = {
    // start(url, elementId, useCanvas): bind the element and stream frames from url.
    start: function (url, elementId, useCanvas) {
      stopLoop();
      st.url = url;
      bind(elementId, useCanvas);
      if (url) loop(st.gen);
    },
    // init(elementId, useCanvas): bind the element only (no frame source known).
    init: function (elementId, useCanvas) {
      stopLoop();
      st.url = null;
      bind(elementId, useCanvas);
    },
    // stop(): end streaming and release the element.
    stop: function () {
      stopLoop();
      revokeUrl();
      if (st.ro) { st.ro.disconnect(); st.ro = null; }
      st.url = null; st.id = null; st.el = null; st.area = null;
      st.natW = 0; st.natH = 0;
    },
    // clearPreview(): drop the last frame and show the element's placeholder again.
    clearPreview: function () {
      var el = resolveEl();
      if (el) {
        if (el.tagName === 'CANVAS') {
          el.getContext('2d').clearRect(0, 0, el.width, el.height);
        } else {
          el.src = st.placeholder || BLANK;
        }
      }
      revokeUrl();
      st.natW = 0; st.natH = 0;
      applyTransform();
    },
    // setBrightness(percent): -100..100 offset, as CSS brightness(1 + percent/100).
    setBrightness: function (value) {
      st.brightness = Number(value) || 0;
      var el = resolveEl();
      if (el) applyBrightness(el);
    },
    // setTransform(rotationDeg, flipH, flipV, zoom, centerX, centerY): centre in 0..1 display coordinates.
    setTransform: function (rotation, flipH, flipV, zoom, cx, cy) {
      st.rot = Number(rotation) || 0;
      st.flipH = !!flipH;
      st.flipV = !!flipV;
      st.zoom = Number(zoom) > 1 ? Number(zoom) : 1;
      st.cx = isFinite(cx) ? Number(cx) : 0.5;
      st.cy = isFinite(cy) ? Number(cy) : 0.5;
      applyTransform();
    },
    // getDisplayedAspect(): width/height of the visible preview area, 0 when unknown.
    getDisplayedAspect: function () {
      resolveEl();
      var a = st.area;
      if (!a || !(a.clientWidth > 0) || !(a.clientHeight > 0)) return 0;
      return a.clientWidth / a.clientHeight;
    },
    // enableZoomDrag(dotNetRef): drag pans a zoomed preview; release calls OnZoomDragEnd(u, v, aspect).
    enableZoomDrag: function (dotNetRef) {
      api.disableZoomDrag();
      st.drag = { ref: dotNetRef, pointerId: null, x: 0, y: 0, cx: 0.5, cy: 0.5, moved: false };
      document.addEventListener('pointerdown', onPointerDown, true);
      document.addEventListener('pointermove', onPointerMove, true);
      document.addEventListener('pointerup', onPointerUp, true);
      document.addEventListener('pointercancel', onPointerUp, true);
      resolveEl();
      if (st.area) st.area.style.touchAction = 'none';
    },
    disableZoomDrag: function () {
      document.removeEventListener('pointerdown', onPointerDown, true);
      document.removeEventListener('pointermove', onPointerMove, true);
      document.removeEventListener('pointerup', onPointerUp, true);
      document.removeEventListener('pointercancel', onPointerUp, true);
      if (st.drag && st.area) st.area.style.touchAction = '';
      st.drag = null;
    }
  };

  window.addEventListener('resize', function () { if (st.id) applyTransform(); });
  return api;
})();
