/*
 * Animates a color on a visual element and exposes the animation as a `Task<bool>`. `ColorTo`
 * builds a function that blends each RGBA channel linearly between two colors. `AnimateColor` runs
 * that function through MAUI's `Animate` and completes a task from its finished callback.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Animations;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Extensions
{
    public static class AnimationExtensions
    {
        public static Task<bool> ColorTo(this VisualElement self, Microsoft.Maui.Graphics.Color fromColor, Microsoft.Maui.Graphics.Color toColor, TimeSpan duration, Action<Microsoft.Maui.Graphics.Color> callback)
        {
            // For each channel, `t` runs from 0 to 1. Red from 0.2 to 0.8 at t = 0.5 gives 0.2 +
            // 0.5 × 0.6 = 0.5.
            Func<double, Microsoft.Maui.Graphics.Color> transform = new Func<double, Microsoft.Maui.Graphics.Color>((t) =>
                Microsoft.Maui.Graphics.Color.FromRgba(
                    fromColor.Red + t * (toColor.Red - fromColor.Red),
                    fromColor.Green + t * (toColor.Green - fromColor.Green),
                    fromColor.Blue + t * (toColor.Blue - fromColor.Blue),
                    fromColor.Alpha + t * (toColor.Alpha - fromColor.Alpha)));

            return self.AnimateColor("ColorTo", transform, callback, 16, duration);
        }

        public static Task<bool> AnimateColor(this VisualElement element, string name, Func<double, Microsoft.Maui.Graphics.Color> transform, Action<Microsoft.Maui.Graphics.Color> callback, uint rate, TimeSpan length)
        {
            // The task completes only when `Animate` invokes the finished callback. Its result is
            // the boolean flag passed to that callback.
            var taskCompletionSource = new TaskCompletionSource<bool>();
            element.Animate<Microsoft.Maui.Graphics.Color>(
                name,
                transform,
                callback,
                16,
                (uint)length.TotalMilliseconds,
                Easing.Linear,
                (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}
