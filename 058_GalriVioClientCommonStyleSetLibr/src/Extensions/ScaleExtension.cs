/*
 * Turns a XAML number into that number times a shared scale factor, rounded to two decimals. For
 * bindable targets, the unscaled and scaled values are stored as application resources, and the
 * target gets a dynamic resource reference instead of a fixed number. Setting `ScaleFactor` raises
 * `ScaleFactorChanged` at once. It then queues a dispatcher pass that recomputes every stored
 * scaled value from its original, so the bound properties follow.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Extensions
{
    /// <summary>
    /// Multiplies a XAML number by the global ScaleFactor and keeps it live through a per-value
    /// application resource.
    /// </summary>
    [ContentProperty(nameof(Value))]
    public class ScaleExtension : IMarkupExtension
    {
        /// <summary>
        /// 1.0 leaves values unscaled until a factor is set.
        /// </summary>
        private static double _scaleFactor = 1.0;
        public static event EventHandler<double>? ScaleFactorChanged;

        public static double ScaleFactor
        {
            get => _scaleFactor;
            set
            {
                // Setting the same factor again raises no event and rewrites nothing.
                if (_scaleFactor != value)
                {
                    _scaleFactor = value;
                    // Handlers run before the queued resource rewrite, so at this point they still
                    // see the old scaled resources.
                    ScaleFactorChanged?.Invoke(null, _scaleFactor);

                    Application.Current?.Dispatcher.Dispatch(() =>
                    {
                        try
                        {
                            if (Application.Current?.Resources != null)
                            {
                                foreach (var key in Application.Current.Resources.Keys)
                                {
                                    if (key is string stringKey && stringKey.StartsWith("ScaleValue_"))
                                    {
                                        var originalKey = stringKey.Replace("ScaleValue_", "OriginalScaleValue_");
                                        // Only entries whose original is stored as a double are
                                        // rescaled. Others keep their current value.
                                        if (Application.Current.Resources.TryGetValue(originalKey, out var originalValue) && originalValue is double originalDouble)
                                        {
                                            // An original of 12 at factor 1.25 becomes 15. An
                                            // original of 10.3 at factor 1.333 gives 13.7299,
                                            // which is stored as 13.73.
                                            var newValue = Math.Round(originalDouble * _scaleFactor, 2);
                                            Application.Current.Resources[stringKey] = newValue;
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

        public double Value { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

                if (target?.TargetObject is BindableObject &&
                    target.TargetProperty is BindableProperty)
                {
                    // Uses of the same number share one key. The unscaled value is stored under the
                    // matching OriginalScaleValue_ key, which the setter looks up.
                    var resourceKey = "ScaleValue_" + Value.ToString("R", CultureInfo.InvariantCulture);
                    var originalKey = resourceKey.Replace("ScaleValue_", "OriginalScaleValue_");

                    // Using the same number again just rewrites both resources with the current
                    // factor.
                    Application.Current!.Resources[originalKey] = Value;
                    Application.Current!.Resources[resourceKey] = Math.Round(Value * ScaleFactor, 2);

                    // Return as DynamicResource so it updates when ScaleFactor changes
                    return new DynamicResourceExtension { Key = resourceKey }.ProvideValue(serviceProvider);
                }

                // A target that is not a bindable property gets a plain number, which does not
                // change when the factor changes later.
                return Math.Round(Value * ScaleFactor, 2);
            }
            catch
            {
                // If anything throws, the unscaled number is returned.
                return Value;
            }
        }
    }
}
