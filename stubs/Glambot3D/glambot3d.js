// Stand-in for the glambot 3D preview's renderer module, which 036 GlambotPreview3D imports as
// ./js/glambot3d/glambot3d.js (094 serves this file at that path). The real module is a 3D renderer and is
// not rebuilt here. This one plays the plan's frames in real time and draws the shown pose as one line
// through the link positions: each 12-number pose's x and z, a side view scaled to the scene canvas.
// Meshes are kept and not drawn; the camera canvas stays blank.

const views = new Map();
let nextId = 1;

export function create(sceneCanvas, camCanvas, dotNetRef) {
    const id = nextId++;
    views.set(id, { canvas: sceneCanvas, cam: camCanvas, ref: dotNetRef, model: null, meshes: {}, scene: null, plan: null, pose: null, time: 0, frame: -1, playing: false, handle: 0 });
    return id;
}

export function setModel(id, model) {
    const view = views.get(id);
    if (!view) return;
    view.model = model;
    view.meshes = {};
    view.pose = null;
    draw(view);
}

export function setMesh(id, index, bytes) {
    const view = views.get(id);
    if (view) view.meshes[index] = bytes;
}

export function setScene(id, scene) {
    const view = views.get(id);
    if (view) view.scene = scene;
}

export function setPlan(id, plan) {
    const view = views.get(id);
    if (!view) return;
    stop(view);
    // A plan without frames keeps the pose shown; null clears it.
    view.plan = plan && plan.frames.length ? plan : null;
    view.time = 0;
    view.frame = -1;
    if (!plan) view.pose = null;
    if (view.plan) show(view, 0);
    else draw(view);
}

export function setPose(id, pose) {
    const view = views.get(id);
    if (!view) return;
    view.pose = pose;
    draw(view);
}

export function play(id, on) {
    const view = views.get(id);
    if (!view) return;
    stop(view);
    if (!on || !view.plan) return;
    view.playing = true;
    const startTime = view.time;
    const startClock = performance.now();
    const tick = () => {
        if (!view.playing) return;
        const total = view.plan.totalSeconds;
        const t = Math.min(total, startTime + (performance.now() - startClock) / 1000);
        if (show(view, t) || t >= total) view.ref.invokeMethodAsync('OnPlaybackTime', t);
        if (t >= total) {
            view.playing = false;
            view.ref.invokeMethodAsync('OnPlaybackEnded');
            return;
        }
        view.handle = requestAnimationFrame(tick);
    };
    view.handle = requestAnimationFrame(tick);
}

export function seek(id, t) {
    const view = views.get(id);
    if (view && view.plan) show(view, t);
}

export function dispose(id) {
    const view = views.get(id);
    if (view) stop(view);
    views.delete(id);
}

function stop(view) {
    view.playing = false;
    cancelAnimationFrame(view.handle);
}

// Shows the frame at time t; returns whether the shown frame changed.
function show(view, t) {
    const plan = view.plan;
    view.time = t;
    const index = Math.max(0, Math.min(plan.frames.length - 1, Math.floor(t / plan.frameSeconds + 1e-9)));
    if (index === view.frame) return false;
    view.frame = index;
    view.pose = plan.frames[index];
    draw(view);
    return true;
}

function draw(view) {
    const canvas = view.canvas;
    canvas.width = canvas.clientWidth;
    canvas.height = canvas.clientHeight;
    const g = canvas.getContext('2d');
    g.clearRect(0, 0, canvas.width, canvas.height);
    const pose = view.pose;
    if (!pose || pose.length < 24) return;

    // The view fits the box of the plan's (or the pose's) points, so the arm keeps its size while it plays.
    let minX = Infinity, maxX = -Infinity, minZ = Infinity, maxZ = -Infinity;
    for (const frame of view.plan ? view.plan.frames : [pose])
        for (let i = 0; i + 11 < frame.length; i += 12) {
            minX = Math.min(minX, frame[i + 3]); maxX = Math.max(maxX, frame[i + 3]);
            minZ = Math.min(minZ, frame[i + 11]); maxZ = Math.max(maxZ, frame[i + 11]);
        }
    const scale = 0.9 * Math.min(canvas.width / Math.max(maxX - minX, 1), canvas.height / Math.max(maxZ - minZ, 1));
    const baseX = canvas.width / 2 - (minX + maxX) / 2 * scale, baseY = canvas.height / 2 + (minZ + maxZ) / 2 * scale;

    g.strokeStyle = '#3a3f4a';
    g.beginPath();
    g.moveTo(0, baseY);
    g.lineTo(canvas.width, baseY);
    g.stroke();

    g.strokeStyle = '#e6e8ee';
    g.fillStyle = '#f3c06b';
    g.lineWidth = 3;
    g.beginPath();
    for (let i = 0; i + 11 < pose.length; i += 12) {
        const x = baseX + pose[i + 3] * scale, y = baseY - pose[i + 11] * scale;
        if (i === 0) g.moveTo(x, y); else g.lineTo(x, y);
    }
    g.stroke();
    for (let i = 0; i + 11 < pose.length; i += 12)
        g.fillRect(baseX + pose[i + 3] * scale - 3, baseY - pose[i + 11] * scale - 3, 6, 6);
}
