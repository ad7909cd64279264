/*
 * Scales a XAML `Thickness` by its own static factor, rounding each side to two decimals. For
 * bindable targets, the unscaled and scaled thickness are stored as application resources under a
 * key built from the four sides, and the target gets a dynamic resource reference. Setting
 * `ScaleFactor` raises `ScaleFactorChanged` and then queues a dispatcher pass that recomputes
 * every stored scaled thickness. If a `ThicknessScaleFactorChanged` resource exists, that pass
 * also refreshes it, and `ProvideValue` adds a handler that rescales a target's resource when its
 * binding context changes.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Extensions
{
    [ContentProperty(nameof(Value))]
    public class ScaleThicknessExtension : IMarkupExtension
    {
        /// <summary>
        /// This factor is separate from `ScaleExtension.ScaleFactor`. Changing one does not affect
        /// the other.
        /// </summary>
        private static double _scaleFactor = 1.0;
        public static event EventHandler<double>? ScaleFactorChanged;

        public static double ScaleFactor
        {
            get => _scaleFactor;
            set
            {
                // An unchanged factor causes no event and no rewrite.
                if (_scaleFactor != value)
                {
                    _scaleFactor = value;
                    ScaleFactorChanged?.Invoke(null, _scaleFactor);

                    Application.Current?.Dispatcher.Dispatch(() =>
                    {
                        try
                        {
                            if (Application.Current?.Resources != null)
                            {
                                // The marker is only updated when it already exists, never created
                                // here. Writing the current tick count gives it a new value, so
                                // anything bound to it sees a change.
                                if (Application.Current.Resources.ContainsKey("ThicknessScaleFactorChanged"))
                                {
                                    Application.Current.Resources["ThicknessScaleFactorChanged"] = DateTime.Now.Ticks;
                                }

                                foreach (var key in Application.Current.Resources.Keys)
                                {
                                    if (key is string stringKey && stringKey.StartsWith("ScaleThickness_"))
                                    {
                                        var originalKey = stringKey.Replace("ScaleThickness_", "OriginalScaleThickness_");
                                        // Only entries whose original is stored as a `Thickness`
                                        // are recomputed.
                                        if (Application.Current.Resources.TryGetValue(originalKey, out var originalValue) && originalValue is Microsoft.Maui.Thickness originalThickness)
                                        {
                                            // Thickness(8,4,8,4) at factor 1.5 becomes
                                            // (12,6,12,6). 10.333 at factor 1.5 gives 15.4995,
                                            // which is stored as 15.5.
                                            var newThickness = new Microsoft.Maui.Thickness(
                                                Math.Round(originalThickness.Left * _scaleFactor, 2),
                                                Math.Round(originalThickness.Top * _scaleFactor, 2),
                                                Math.Round(originalThickness.Right * _scaleFactor, 2),
                                                Math.Round(originalThickness.Bottom * _scaleFactor, 2)
                                            );
                                            Application.Current.Resources[stringKey] = newThickness;
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Without a value, the extension yields a zero thickness.
        /// </summary>
        public Microsoft.Maui.Thickness Value { get; set; } = new Microsoft.Maui.Thickness(0);

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

                if (target?.TargetObject is BindableObject targetObject &&
                    target.TargetProperty is BindableProperty)
                {
                    // A Thickness of 8,4 has sides 8, 4, 8 and 4, so its key is
                    // `ScaleThickness_8_4_8_4`. Equal thicknesses share one resource.
                    var resourceKey = "ScaleThickness_" + string.Join("_", new[] { Value.Left, Value.Top, Value.Right, Value.Bottom }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
                    var originalKey = resourceKey.Replace("ScaleThickness_", "OriginalScaleThickness_");

                    // The unscaled thickness is kept so later factor changes always scale from the
                    // original, not from an already rounded result.
                    Application.Current!.Resources[originalKey] = Value;
                    
                    var scaledThickness = new Microsoft.Maui.Thickness(
                        Math.Round(Value.Left * ScaleFactor, 2),
                        Math.Round(Value.Top * ScaleFactor, 2),
                        Math.Round(Value.Right * ScaleFactor, 2),
                        Math.Round(Value.Bottom * ScaleFactor, 2)
                    );
                    Application.Current!.Resources[resourceKey] = scaledThickness;

                    // The reference is made after the scaled resource is written, so it resolves
                    // to a value at once.
                    var dynamicResource = new DynamicResourceExtension { Key = resourceKey }.ProvideValue(serviceProvider);

                    // The binding-context handler is attached only when the marker resource exists
                    // when this runs.
                    if (Application.Current.Resources.ContainsKey("ThicknessScaleFactorChanged"))
                    {
                        // Rescales the shared resource from Value with the current factor whenever
                        // the target's binding context changes. On failure the previous thickness
                        // stays.
                        targetObject.BindingContextChanged += (sender, e) =>
                        {
                            try
                            {
                                // This reads the current `ScaleFactor`, so the handler picks up
                                // any factor set since the value was first provided.
                                var newThickness = new Microsoft.Maui.Thickness(
                                    Math.Round(Value.Left * ScaleFactor, 2),
                                    Math.Round(Value.Top * ScaleFactor, 2),
                                    Math.Round(Value.Right * ScaleFactor, 2),
                                    Math.Round(Value.Bottom * ScaleFactor, 2)
                                );
                                Application.Current!.Resources[resourceKey] = newThickness;
                            }
                            catch
                            {
                            }
                        };
                    }

                    return dynamicResource;
                }

                // A target that is not a bindable property gets a fixed scaled thickness, which
                // does not follow later factor changes.
                return new Microsoft.Maui.Thickness(
                    Math.Round(Value.Left * ScaleFactor, 2),
                    Math.Round(Value.Top * ScaleFactor, 2),
                    Math.Round(Value.Right * ScaleFactor, 2),
                    Math.Round(Value.Bottom * ScaleFactor, 2)
                );
            }
            catch
            {
                // If anything throws, the unscaled thickness is returned.
                return Value;
            }
        }
    }
}
