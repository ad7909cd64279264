// Camera settings page helpers around the live preview (#camera-preview-img / #camera-preview-canvas):
// a test shot is shown over the live view until retake.
window.CameraManager = (function () {
  var CAPTURE_ID = 'camera-capture-result';
  var captureUrl = null;

  function previewEl() {
    return document.getElementById('camera-preview-img') || document.getElementById('camera-preview-canvas');
  }

  // byte[] arrives as a Uint8Array (or a base64 string from older interop).
  function toUrl(bytes) {
    if (typeof bytes === 'string') {
      return bytes.indexOf('data:') === 0 ? bytes : 'data:image/jpeg;base64,' + bytes;
    }
    var arr = bytes instanceof Uint8Array ? bytes : new Uint8Array(bytes || []);
    var png = arr.length > 4 && arr[0] === 137 && arr[1] === 80 && arr[2] === 78 && arr[3] === 71;
    captureUrl = URL.createObjectURL(new Blob([arr], { type: png ? 'image/png' : 'image/jpeg' }));
    return captureUrl;
  }

  function removeCapture() {
    var old = document.getElementById(CAPTURE_ID);
    if (old) old.remove();
    if (captureUrl) { URL.revokeObjectURL(captureUrl); captureUrl = null; }
  }

  return {
    // setBrightness(percent): same CSS brightness as the live preview.
    setBrightness: function (value) {
      if (window.CameraPoller) window.CameraPoller.setBrightness(value);
    },
    // showCapture(bytes): shows the test shot (JPEG/PNG bytes) over the live preview.
    showCapture: function (bytes) {
      removeCapture();
      var pv = previewEl();
      var host = pv ? pv.parentElement : null;
      if (!host || !bytes) return;
      if (getComputedStyle(host).position === 'static') host.style.position = 'relative';
      var img = document.createElement('img');
      img.id = CAPTURE_ID;
      img.alt = '';
      img.draggable = false;
      img.style.cssText = 'position:absolute; inset:0; width:100%; height:100%; object-fit:contain; ' +
        'background:#000; z-index:3; pointer-events:none;';
      img.src = toUrl(bytes);
      host.appendChild(img);
    },
    // retake(): removes the test shot so the live preview shows again.
    retake: function () {
      removeCapture();
    }
  };
})();
