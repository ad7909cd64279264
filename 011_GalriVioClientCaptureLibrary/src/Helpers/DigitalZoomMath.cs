using System;
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Models;

namespace GalriVio.Client.CaptureLibrary.Helpers
{
    /// <summary>
    /// Math for the digital zoom: normalising, mirroring, rotation and the
    /// crop window baked into captured frames.
    /// </summary>
    public static class DigitalZoomMath
    {
        /// <summary>
        /// Clamps the zoom to 1..3 in 0.1 steps, drops a non-positive aspect
        /// and keeps the centre inside the frame; non-finite input resets to
        /// no zoom.
        /// </summary>
        public static DigitalZoom Normalize(DigitalZoom zoom)
        {
            // This check has to come first because Clamp and Round pass NaN straight through. The
            // centre must be finite even when the zoom is 1.
            if (!IsFinite(zoom.Zoom) || !IsFinite(zoom.CenterX) || !IsFinite(zoom.CenterY))
                return DigitalZoom.None;

            // The zoom is rounded to tenths with midpoints going to the even tenth: 1.26 becomes
            // 1.3, 1.25 becomes 1.2, and 3.7 is clamped to 3.0.
            var z = Math.Round(Math.Clamp(zoom.Zoom, 1, 3) * 10) / 10;
            // An aspect of 0 means the preview aspect is unknown, and GetCropRect then skips
            // letterboxing.
            var aspect = IsFinite(zoom.PreviewAspect) && zoom.PreviewAspect > 0
                ? zoom.PreviewAspect
                : 0;

            var snapped = zoom with { Zoom = z, PreviewAspect = aspect };
            if (!snapped.IsActive) return snapped;

            // Keep the selection inside the frame: half its size is 0.5 / zoom.
            var halfSelection = 0.5 / z;
            return snapped with
            {
                CenterX = Math.Clamp(zoom.CenterX, halfSelection, 1 - halfSelection),
                CenterY = Math.Clamp(zoom.CenterY, halfSelection, 1 - halfSelection),
            };
        }

        /// <summary>
        /// Sets the zoom level; <see cref="DigitalZoom.PreviewAspect"/> is only
        /// refreshed when a positive value arrives.
        /// </summary>
        public static DigitalZoom WithZoom(DigitalZoom current, double zoom, double displayedAspect)
        {
            var next = current with { Zoom = zoom };
            // A zero, negative or NaN aspect keeps the previous value.
            if (displayedAspect > 0) next = next with { PreviewAspect = displayedAspect };
            return Normalize(next);
        }

        /// <summary>
        /// 0..1 in the stored frame → 0..1 in the displayed (mirrored) frame. The
        /// mirror is its own inverse, so this maps both ways: feed it a committed
        /// crop centre to reposition the lens without re-committing.
        /// </summary>
        public static (double U, double V) ToDisplayCenter(DigitalZoom zoom, PreviewMirrorMode mirror)
        {
            var u = mirror == PreviewMirrorMode.MirrorHorizontal ? 1 - zoom.CenterX : zoom.CenterX;
            var v = mirror == PreviewMirrorMode.MirrorVertical ? 1 - zoom.CenterY : zoom.CenterY;
            return (u, v);
        }

        /// <summary>
        /// Takes a new committed centre → mirrored back into stored space, and the
        /// aspect the preview is currently drawn at. The aspect has to ride along:
        /// <see cref="GetCropRect"/> reconstructs the source↔destination frame from
        /// it, and a stale one would re-fit the crop against the *other* frame.
        /// </summary>
        public static DigitalZoom FromDisplayCenter(
            DigitalZoom current,
            double u,
            double v,
            double displayedAspect,
            PreviewMirrorMode mirror)
        {
            // Normalize then pulls a centre near the edge inward so the window stays inside the
            // frame.
            var cx = mirror == PreviewMirrorMode.MirrorHorizontal ? 1 - u : u;
            var cy = mirror == PreviewMirrorMode.MirrorVertical ? 1 - v : v;
            var next = current with { CenterX = cx, CenterY = cy };
            if (displayedAspect > 0) next = next with { PreviewAspect = displayedAspect };
            return Normalize(next);
        }

        /// <summary>
        /// Recentres an active zoom on a rotation change, since the committed
        /// centre was framed against the old orientation. A change between an
        /// upright and a quarter-turn rotation also swaps the stored preview
        /// aspect.
        /// </summary>
        public static DigitalZoom OnRotationChanged(
            DigitalZoom current,
            CameraRotation from,
            CameraRotation to)
        {
            if (!current.IsActive) return current;

            // Going from 0 to 90 turns 16/9 into 9/16, while 90 to 270 keeps it. An unknown aspect
            // of 0 stays 0 instead of becoming infinity.
            var aspect = IsQuarter(from) != IsQuarter(to) && current.PreviewAspect > 0
                ? 1 / current.PreviewAspect
                : current.PreviewAspect;
            return current with { CenterX = 0.5, CenterY = 0.5, PreviewAspect = aspect };
        }

        /// <summary>
        /// Swaps in the live preview's aspect just before baking a capture. A
        /// non-finite or non-positive live aspect (no preview frame yet) leaves
        /// the stored value untouched.
        /// </summary>
        public static DigitalZoom ForCapture(DigitalZoom stored, double livePreviewAspect)
        {
            if (!stored.IsActive) return stored;
            if (!IsFinite(livePreviewAspect) || livePreviewAspect <= 0) return stored;
            return stored with { PreviewAspect = livePreviewAspect };
        }

        /// <summary>
        /// Aspect (w/h) of a frame after applying its rotation; 0 when a size
        /// is missing.
        /// </summary>
        public static double FrameAspect(int width, int height, int rotationDegrees)
        {
            if (width <= 0 || height <= 0) return 0;
            // This brings negative angles into 0..179, so −90 and −270 both give 90. 1920 × 1080
            // at 90 gives 0.5625. Any other remainder, such as 45, uses width / height.
            var q = ((rotationDegrees % 180) + 180) % 180;
            return q == 90 ? (double)height / width : (double)width / height;
        }

        /// <summary>
        /// Locates the committed window on a source of <paramref name="sourceAspect"/>.
        /// ⚠ <see cref="DigitalZoom.PreviewAspect"/> may be recorded against the
        /// OPPOSITE orientation from the source (a portrait preview inside a
        /// landscape frame). Without reconciling that, the letterbox is computed
        /// on the wrong axis and the committed centre gets placed outside the
        /// visible image.
        /// </summary>
        public static NormalizedRect GetCropRect(double sourceAspect, DigitalZoom zoom)
        {
            // The zoom is normalised here so that a raw, unclamped value still yields an in-frame
            // rect.
            var z = Normalize(zoom);
            if (!z.IsActive) return new NormalizedRect(0, 0, 1, 1);

            double letterboxX = 0;
            double letterboxY = 0;
            double visibleWidth = 1;
            double visibleHeight = 1;

            var destAspect = z.PreviewAspect;

            // Reconcile opposite-oriented aspect representation.
            if (destAspect > 0 && sourceAspect > 0)
            {
                // The 1% bands leave near-square aspects unflipped. A 16/9 source with a stored
                // 9/16 flips the stored value to 16/9 and needs no letterbox.
                var sourceIsLandscape = sourceAspect > 1.01;
                var sourceIsPortrait = sourceAspect < 0.99;
                var destIsPortrait = destAspect < 0.99;
                var destIsLandscape = destAspect > 1.01;

                if ((sourceIsLandscape && destIsPortrait) ||
                    (sourceIsPortrait && destIsLandscape))
                {
                    destAspect = 1 / destAspect;
                }
            }

            // Mismatches under 1% are ignored, and the whole source counts as visible.
            if (destAspect > 0 && sourceAspect > 0 &&
                Math.Abs(sourceAspect / destAspect - 1) > 0.01)
            {
                // With a 16/9 source (1.778) and a 4/3 preview (1.333), the visible width is 0.75
                // at offset 0.125. At zoom 2 with centre 0.5, the rect is (0.3125, 0.25, 0.375,
                // 0.5).
                if (destAspect > sourceAspect)
                {
                    visibleHeight = sourceAspect / destAspect;
                    letterboxY = (1 - visibleHeight) / 2;
                }
                else
                {
                    visibleWidth = destAspect / sourceAspect;
                    letterboxX = (1 - visibleWidth) / 2;
                }
            }

            // Normalize's centre clamp keeps this rect inside the visible window, and so within
            // 0..1.
            var selWidth = visibleWidth / z.Zoom;
            var selHeight = visibleHeight / z.Zoom;
            return new NormalizedRect(
                letterboxX + z.CenterX * visibleWidth - selWidth / 2,
                letterboxY + z.CenterY * visibleHeight - selHeight / 2,
                selWidth,
                selHeight);
        }

        /// <summary>
        /// The committed rect resolved into a source window of whole, even
        /// pixels, clamped inside the frame.
        /// </summary>
        public static (int Left, int Top, int Width, int Height) GetCropPixels(
            int width,
            int height,
            DigitalZoom zoom)
        {
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width);
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(height);

            var rect = GetCropRect((double)width / height, zoom);
            // Every returned value is even. For 1920 × 1080 with the rect (0.3125, 0.25, 0.375,
            // 0.5), the result is 600, 270, 720, 540.
            var frameWidth = Math.Max(2, width & ~1);
            var frameHeight = Math.Max(2, height & ~1);
            var cropWidth = Math.Clamp(EvenFloor(Math.Round(rect.Width * width)), 2, frameWidth);
            var cropHeight = Math.Clamp(EvenFloor(Math.Round(rect.Height * height)), 2, frameHeight);
            // For an odd frame the limit width − cropWidth can be odd, so the result is floored to
            // even again after the clamp.
            var left = EvenFloor(Math.Clamp(EvenFloor(Math.Round(rect.X * width)), 0, Math.Max(0, width - cropWidth)));
            var top = EvenFloor(Math.Clamp(EvenFloor(Math.Round(rect.Y * height)), 0, Math.Max(0, height - cropHeight)));
            return (left, top, cropWidth, cropHeight);
        }

        /// <summary>
        /// This truncates and then clears the low bit, so 7.9 gives 6. A negative result is clamped
        /// by the callers afterwards.
        /// </summary>
        private static int EvenFloor(double v) => (int)v & ~1;

        /// <summary>
        /// Base height scaled by the normalised zoom factor.
        /// </summary>
        public static int DslrTargetHeight(int baseHeight, DigitalZoom zoom)
            => (int)Math.Round(baseHeight * Normalize(zoom).Zoom);

        private static bool IsQuarter(CameraRotation r) =>
            r is CameraRotation.Rotate90 or CameraRotation.Rotate270;

        private static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);

    }
}
