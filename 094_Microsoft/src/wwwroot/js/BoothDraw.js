// Drawing page: a canvas over the result photo (or looping video) for finger/mouse strokes.
// Strokes are kept in the media's natural pixel coordinates, so they export at full resolution
// and reload unchanged (getStrokesJson / loadStrokes). Brushes: pen, marker, neon, spray, rainbow;
// the eraser removes strokes only, never the photo.
window.BoothDraw = (function () {
  var S = null;  // drawing session (init .. dispose)
  var P = null;  // draggable tool panel

  var tool = { brush: 'neon', color: '#ff2d55', size: 10, eraser: false };

  // ---------- helpers ----------

  function toBlob(bytes, mime) {
    if (typeof bytes === 'string') {
      var bin = atob(bytes.indexOf(',') >= 0 ? bytes.slice(bytes.indexOf(',') + 1) : bytes);
      var a = new Uint8Array(bin.length);
      for (var i = 0; i < bin.length; i++) a[i] = bin.charCodeAt(i);
      bytes = a;
    }
    return new Blob([bytes], { type: mime || 'application/octet-stream' });
  }

  function waitEvent(el, ok, fail, ms) {
    return new Promise(function (resolve) {
      var t = null;
      function done(v) {
        el.removeEventListener(ok, onOk); el.removeEventListener(fail, onFail);
        if (t) clearTimeout(t);
        resolve(v);
      }
      function onOk() { done(true); }
      function onFail() { done(false); }
      el.addEventListener(ok, onOk); el.addEventListener(fail, onFail);
      t = setTimeout(function () { done(false); }, ms);
    });
  }

  // Seeded random numbers, so a spray stroke redraws identically.
  function rng(seed) {
    var s = seed >>> 0;
    return function () {
      s = (s + 0x6D2B79F5) >>> 0;
      var t = s;
      t = Math.imul(t ^ (t >>> 15), t | 1);
      t ^= t + Math.imul(t ^ (t >>> 7), t | 61);
      return ((t ^ (t >>> 14)) >>> 0) / 4294967296;
    };
  }

  // ---------- stroke drawing ----------

  function pathOf(ctx, p) {
    ctx.beginPath();
    ctx.moveTo(p[0], p[1]);
    if (p.length === 2) { ctx.lineTo(p[0] + 0.01, p[1]); return; }
    // Quadratic curves through segment midpoints for smooth lines.
    for (var i = 2; i < p.length - 2; i += 2) {
      ctx.quadraticCurveTo(p[i], p[i + 1], (p[i] + p[i + 2]) / 2, (p[i + 1] + p[i + 3]) / 2);
    }
    ctx.lineTo(p[p.length - 2], p[p.length - 1]);
  }

  function strokeLine(ctx, p, width, style) {
    pathOf(ctx, p);
    ctx.lineWidth = width;
    ctx.strokeStyle = style;
    ctx.stroke();
  }

  // scale: device pixels per natural unit (shadowBlur ignores the transform).
  function drawStroke(ctx, st, scale) {
    var p = st.p;
    if (!p || p.length < 2) return;
    ctx.save();
    ctx.lineCap = 'round';
    ctx.lineJoin = 'round';
    if (st.e) {
      ctx.globalCompositeOperation = 'destination-out';
      strokeLine(ctx, p, st.s * 2, '#000');
    } else if (st.b === 'marker') {
      ctx.globalAlpha = 0.5;
      strokeLine(ctx, p, st.s * 1.8, st.c);
    } else if (st.b === 'neon') {
      ctx.shadowColor = st.c;
      ctx.shadowBlur = st.s * 1.5 * scale;
      strokeLine(ctx, p, st.s, st.c);
      ctx.shadowBlur = 0;
      strokeLine(ctx, p, Math.max(1, st.s * 0.35), 'rgba(255,255,255,0.85)');
    } else if (st.b === 'spray') {
      var r = rng(st.seed), radius = st.s * 1.5, dot = Math.max(1, st.s / 8);
      ctx.fillStyle = st.c;
      for (var i = 0; i < p.length; i += 2) {
        for (var k = 0; k < 14; k++) {
          var ang = r() * Math.PI * 2, dist = Math.sqrt(r()) * radius;
          ctx.fillRect(p[i] + Math.cos(ang) * dist, p[i + 1] + Math.sin(ang) * dist, dot, dot);
        }
      }
    } else if (st.b === 'rainbow') {
      ctx.lineWidth = st.s;
      var hue = st.seed % 360;
      if (p.length === 2) { strokeLine(ctx, p, st.s, 'hsl(' + hue + ',100%,55%)'); }
      for (var j = 2; j < p.length; j += 2) {
        ctx.beginPath();
        ctx.moveTo(p[j - 2], p[j - 1]);
        ctx.lineTo(p[j], p[j + 1]);
        ctx.strokeStyle = 'hsl(' + ((hue + j * 2) % 360) + ',100%,55%)';
        ctx.stroke();
      }
    } else {
      strokeLine(ctx, p, st.s, st.c);
    }
    ctx.restore();
  }

  function drawAll(ctx, strokes, scale) {
    for (var i = 0; i < strokes.length; i++) drawStroke(ctx, strokes[i], scale);
  }

  // ---------- canvas layers ----------

  function scaleOf() { return S.canvas.width / S.natW; }

  // Rebuilds the committed layer from all strokes.
  function rebuild() {
    var c = S.committed, ctx = c.getContext('2d');
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.clearRect(0, 0, c.width, c.height);
    var k = scaleOf();
    ctx.setTransform(k, 0, 0, k, 0, 0);
    drawAll(ctx, S.strokes, k);
    render();
  }

  function render() {
    var ctx = S.ctx, c = S.canvas;
    ctx.setTransform(1, 0, 0, 1, 0, 0);
    ctx.clearRect(0, 0, c.width, c.height);
    ctx.drawImage(S.committed, 0, 0);
    if (S.cur) {
      var k = scaleOf();
      ctx.setTransform(k, 0, 0, k, 0, 0);
      drawStroke(ctx, S.cur, k);
    }
  }

  // Fits the media (contain) into the stage and sizes the canvas; the frame follows the canvas.
  function fit() {
    if (!S) return;
    var stage = S.stage, cs = getComputedStyle(stage);
    var w = stage.clientWidth - (parseFloat(cs.paddingLeft) || 0) - (parseFloat(cs.paddingRight) || 0);
    var h = stage.clientHeight - (parseFloat(cs.paddingTop) || 0) - (parseFloat(cs.paddingBottom) || 0);
    if (!(w > 0 && h > 0)) { w = window.innerWidth; h = window.innerHeight; }
    var aspect = S.natW / S.natH;
    var dw = w, dh = w / aspect;
    if (dh > h) { dh = h; dw = h * aspect; }
    dw = Math.max(1, Math.floor(dw)); dh = Math.max(1, Math.floor(dh));
    var dpr = Math.min(window.devicePixelRatio || 1, 2);
    var c = S.canvas;
    c.style.width = dw + 'px';
    c.style.height = dh + 'px';
    c.width = Math.round(dw * dpr);
    c.height = Math.round(dh * dpr);
    S.committed.width = c.width;
    S.committed.height = c.height;
    S.cssW = dw;
    rebuild();
  }

  function toNatural(e) {
    var r = S.canvas.getBoundingClientRect();
    return [
      Math.round((e.clientX - r.left) * S.natW / r.width * 10) / 10,
      Math.round((e.clientY - r.top) * S.natH / r.height * 10) / 10
    ];
  }

  function onDown(e) {
    if (!S || S.cur) return;
    S.pointerId = e.pointerId;
    try { S.canvas.setPointerCapture(e.pointerId); } catch (err) { }
    var unit = S.natW / (S.cssW || S.natW);
    S.cur = {
      b: tool.brush, c: tool.color, s: Math.round(tool.size * unit * 10) / 10,
      e: tool.eraser ? 1 : 0, seed: Math.floor(Math.random() * 1e9), p: toNatural(e)
    };
    render();
    e.preventDefault();
  }

  function onMove(e) {
    if (!S || !S.cur || e.pointerId !== S.pointerId) return;
    var list = e.getCoalescedEvents ? e.getCoalescedEvents() : [e];
    if (!list.length) list = [e];
    var p = S.cur.p;
    for (var i = 0; i < list.length; i++) {
      var q = toNatural(list[i]);
      var dx = q[0] - p[p.length - 2], dy = q[1] - p[p.length - 1];
      if (dx * dx + dy * dy < 1) continue;
      p.push(q[0], q[1]);
    }
    render();
  }

  function onUp(e) {
    if (!S || !S.cur || e.pointerId !== S.pointerId) return;
    var st = S.cur;
    S.cur = null;
    S.pointerId = null;
    S.strokes.push(st);
    var ctx = S.committed.getContext('2d'), k = scaleOf();
    ctx.setTransform(k, 0, 0, k, 0, 0);
    drawStroke(ctx, st, k);
    render();
  }

  // Sets up a session over an already loaded photo/video of natural size w x h.
  function setup(canvas, stage, media, w, h, url, isVideo) {
    tool.eraser = false;  // the page starts with the eraser off
    S = {
      canvas: canvas, ctx: canvas.getContext('2d'), stage: stage, media: media, isVideo: isVideo,
      natW: w, natH: h, url: url, cssW: 0,
      committed: document.createElement('canvas'),
      strokes: [], cleared: null, cur: null, pointerId: null
    };
    canvas.style.display = 'block';
    canvas.style.position = 'relative';
    canvas.style.zIndex = '2';
    canvas.style.touchAction = 'none';
    canvas.addEventListener('pointerdown', onDown);
    canvas.addEventListener('pointermove', onMove);
    canvas.addEventListener('pointerup', onUp);
    canvas.addEventListener('pointercancel', onUp);
    window.addEventListener('resize', fit);
    fit();
  }

  function endSession() {
    if (!S) return;
    var c = S.canvas;
    c.removeEventListener('pointerdown', onDown);
    c.removeEventListener('pointermove', onMove);
    c.removeEventListener('pointerup', onUp);
    c.removeEventListener('pointercancel', onUp);
    window.removeEventListener('resize', fit);
    if (S.isVideo && S.media) { try { S.media.pause(); } catch (e) { } }
    if (S.url) URL.revokeObjectURL(S.url);
    S = null;
  }

  // Renders the strokes alone at natural size.
  function strokesCanvas() {
    var c = document.createElement('canvas');
    c.width = S.natW; c.height = S.natH;
    drawAll(c.getContext('2d'), S.strokes, 1);
    return c;
  }

  // ---------- draggable panel ----------

  function panelClamp() {
    if (!P) return;
    var w = P.panel.offsetWidth, h = P.panel.offsetHeight;
    P.x = Math.max(0, Math.min(P.x, window.innerWidth - w));
    P.y = Math.max(0, Math.min(P.y, window.innerHeight - h));
    P.panel.style.transform = 'translate(' + Math.round(P.x) + 'px, ' + Math.round(P.y) + 'px)';
  }

  function panelDown(e) {
    if (!P) return;
    P.drag = { id: e.pointerId, sx: e.clientX, sy: e.clientY, x: P.x, y: P.y };
    try { P.handle.setPointerCapture(e.pointerId); } catch (err) { }
    e.preventDefault();
  }

  function panelMove(e) {
    if (!P || !P.drag || P.drag.id !== e.pointerId) return;
    P.x = P.drag.x + e.clientX - P.drag.sx;
    P.y = P.drag.y + e.clientY - P.drag.sy;
    panelClamp();
  }

  function panelUp(e) {
    if (!P || !P.drag || P.drag.id !== e.pointerId) return;
    P.drag = null;
    try { localStorage.setItem(P.key, JSON.stringify({ x: Math.round(P.x), y: Math.round(P.y) })); } catch (err) { }
  }

  function endPanel() {
    if (!P) return;
    P.handle.removeEventListener('pointerdown', panelDown);
    P.handle.removeEventListener('pointermove', panelMove);
    P.handle.removeEventListener('pointerup', panelUp);
    P.handle.removeEventListener('pointercancel', panelUp);
    window.removeEventListener('resize', panelClamp);
    P = null;
  }

  // ---------- API ----------

  return {
    // init(canvas, stage, img, bytes, mime) -> Promise<bool>: loads the photo and sizes the canvas.
    init: async function (canvas, stage, photo, bytes, mime) {
      endSession();
      if (!canvas || !stage || !photo || !bytes) return false;
      var url = URL.createObjectURL(toBlob(bytes, mime || 'image/jpeg'));
      var loaded = waitEvent(photo, 'load', 'error', 15000);
      photo.src = url;
      if (!(await loaded) || !(photo.naturalWidth > 0)) { URL.revokeObjectURL(url); return false; }
      setup(canvas, stage, photo, photo.naturalWidth, photo.naturalHeight, url, false);
      return true;
    },
    // initVideo(canvas, stage, video, bytes, mime, muted) -> Promise<bool>: loads and plays the video.
    initVideo: async function (canvas, stage, video, bytes, mime, muted) {
      endSession();
      if (!canvas || !stage || !video || !bytes) return false;
      var url = URL.createObjectURL(toBlob(bytes, mime || 'video/mp4'));
      var loaded = waitEvent(video, 'loadedmetadata', 'error', 15000);
      video.muted = !!muted;
      video.loop = true;
      video.playsInline = true;
      video.src = url;
      if (!(await loaded) || !(video.videoWidth > 0)) { URL.revokeObjectURL(url); return false; }
      setup(canvas, stage, video, video.videoWidth, video.videoHeight, url, true);
      try { await video.play(); } catch (e) {
        // Autoplay with sound may be refused; play muted instead.
        video.muted = true;
        try { await video.play(); } catch (e2) { }
      }
      return true;
    },
    setColor: function (c) { if (c) tool.color = c; tool.eraser = false; },
    setBrush: function (key) { if (key) tool.brush = key; tool.eraser = false; },
    // setBrushSize(px): stroke width in screen pixels.
    setBrushSize: function (n) { if (Number(n) > 0) tool.size = Number(n); },
    setEraser: function (on) { tool.eraser = !!on; },
    // undo(): removes the last stroke; after clear() it brings the cleared strokes back.
    undo: function () {
      if (!S) return;
      if (S.strokes.length) S.strokes.pop();
      else if (S.cleared) { S.strokes = S.cleared; S.cleared = null; }
      else return;
      rebuild();
    },
    clear: function () {
      if (!S || !S.strokes.length) return;
      S.cleared = S.strokes;
      S.strokes = [];
      rebuild();
    },
    hasStrokes: function () { return !!(S && S.strokes.length); },
    // getStrokesJson(): {"w","h","strokes":[{b,c,s,e,seed,p:[x,y,...]}]} in natural pixels.
    getStrokesJson: function () {
      if (!S) return '';
      return JSON.stringify({ w: S.natW, h: S.natH, strokes: S.strokes });
    },
    // loadStrokes(json): restores strokes from getStrokesJson, rescaled if the media size differs.
    loadStrokes: function (json) {
      if (!S || !json) return;
      var data;
      try { data = typeof json === 'string' ? JSON.parse(json) : json; } catch (e) { return; }
      var list = Array.isArray(data) ? data : (data && data.strokes) || [];
      var sx = data && data.w > 0 ? S.natW / data.w : 1;
      var sy = data && data.h > 0 ? S.natH / data.h : 1;
      S.strokes = list.filter(function (st) { return st && Array.isArray(st.p) && st.p.length >= 2; })
        .map(function (st) {
          var p = st.p.map(function (v, i) { return v * (i % 2 ? sy : sx); });
          return { b: st.b, c: st.c, s: (Number(st.s) || 1) * sx, e: st.e ? 1 : 0, seed: st.seed >>> 0, p: p };
        });
      S.cleared = null;
      rebuild();
    },
    // exportPng() -> "data:image/png;base64,..." of photo + strokes at the photo's natural size.
    exportPng: function () {
      if (!S) return null;
      var out = document.createElement('canvas');
      out.width = S.natW; out.height = S.natH;
      var ctx = out.getContext('2d');
      ctx.drawImage(S.media, 0, 0, S.natW, S.natH);
      ctx.drawImage(strokesCanvas(), 0, 0);
      return out.toDataURL('image/png');
    },
    // exportStrokesPng() -> PNG data URL of the strokes alone (transparent) at the media's natural size.
    exportStrokesPng: function () {
      if (!S) return null;
      return strokesCanvas().toDataURL('image/png');
    },
    // initDragPanel(panel, handle, storageKey): drag the fixed panel by its handle; position is remembered.
    initDragPanel: function (panel, handle, storageKey) {
      endPanel();
      if (!panel || !handle) return;
      P = { panel: panel, handle: handle, key: storageKey || 'boothDrawPanelPos', x: 0, y: 0, drag: null };
      var saved = null;
      try { saved = JSON.parse(localStorage.getItem(P.key) || 'null'); } catch (e) { }
      if (saved && isFinite(saved.x) && isFinite(saved.y)) {
        P.x = saved.x; P.y = saved.y;
      } else {
        P.x = (window.innerWidth - panel.offsetWidth) / 2;
        P.y = window.innerHeight - panel.offsetHeight - 16;
      }
      panelClamp();
      handle.style.touchAction = 'none';
      handle.addEventListener('pointerdown', panelDown);
      handle.addEventListener('pointermove', panelMove);
      handle.addEventListener('pointerup', panelUp);
      handle.addEventListener('pointercancel', panelUp);
      window.addEventListener('resize', panelClamp);
    },
    // dispose(): ends the session and the panel drag; safe to call more than once.
    dispose: function () {
      endSession();
      endPanel();
    }
  };
})();
