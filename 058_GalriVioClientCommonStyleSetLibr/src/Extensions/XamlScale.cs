/*
 * Turns a comma-separated XAML string of one, two or four numbers into a scaled number or
 * `Thickness`. It stores the result as an application resource keyed by the parsed numbers and
 * returns a dynamic resource reference. Each distinct key is also recorded in `ScaleEntries` with
 * its unscaled numbers. `UpdateAllEntries` walks that list on the dispatcher and rewrites every
 * resource for a new factor. `ProvideValue` uses `ScaleExtension.ScaleFactor` when first storing a
 * value. Nothing in this class calls `UpdateAllEntries` when that factor changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Extensions
{
    [ContentProperty(nameof(Value))]
    public class XamlScale : IMarkupExtension
    {
        /// <summary>
        /// The input is comma-separated, such as "8", "8,4" or "8,4,8,4".
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// Every distinct input is recorded once here so all can be rescaled together. Access is
        /// guarded by locking the list itself.
        /// </summary>
        public static readonly List<XamlScaleEntry> ScaleEntries = new();

        /// <summary>
        /// `Format` holds the number of parts in the input, and `Values` holds the unscaled parsed
        /// numbers. Together they decide which resource type is rebuilt.
        /// </summary>
        public class XamlScaleEntry
        {
            public string ResourceKey { get; set; }
            public double[] Values { get; set; }
            public int Format { get; set; }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                var currentScale = ScaleExtension.ScaleFactor;
                var inputParts = Value?.Split(',') ?? Array.Empty<string>();

                // Only a null `Value` reaches this point. An empty string splits into one empty
                // part, which parses as 0.
                if (inputParts.Length == 0)
                    return 0;

                var values = new double[inputParts.Length];
                for (int i = 0; i < inputParts.Length; i++)
                {
                    // Unparsable parts become 0, so "8,x" scales as 8,0. Parsing uses the invariant
                    // culture.
                    if (!double.TryParse(inputParts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        values[i] = 0.0;
                    else
                        values[i] = value;
                }

                // The key is built from the parsed numbers, not the raw text. "4, 8" and "4,8"
                // both become `XamlScale_4_8` and share one resource.
                var resourceKey = $"XamlScale_{string.Join("_", Array.ConvertAll(values, v => v.ToString("R", CultureInfo.InvariantCulture)))}";

                // An existing key is not overwritten here. Later uses get the stored value until
                // `UpdateAllEntries` runs.
                if (Application.Current?.Resources != null && !Application.Current.Resources.ContainsKey(resourceKey))
                {
                    if (inputParts.Length == 1)
                    {
                        Application.Current.Resources[resourceKey] = Math.Round(values[0] * currentScale, 2);
                    }
                    else if (inputParts.Length == 2)
                    {
                        // Two numbers become a horizontal and a vertical size. "8,4" at factor 1.5
                        // gives 12 on the left and right and 6 on the top and bottom.
                        Application.Current.Resources[resourceKey] = new Microsoft.Maui.Thickness(
                            Math.Round(values[0] * currentScale, 2),
                            Math.Round(values[1] * currentScale, 2)
                        );
                    }
                    else if (inputParts.Length == 4)
                    {
                        Application.Current.Resources[resourceKey] = new Microsoft.Maui.Thickness(
                            Math.Round(values[0] * currentScale, 2),
                            Math.Round(values[1] * currentScale, 2),
                            Math.Round(values[2] * currentScale, 2),
                            Math.Round(values[3] * currentScale, 2)
                        );
                    }
                }

                // The lock keeps the existence check and the add together against concurrent
                // callers and `UpdateAllEntries`, which takes the same lock.
                lock (ScaleEntries)
                {
                    if (!ScaleEntries.Exists(e => e.ResourceKey == resourceKey))
                    {
                        ScaleEntries.Add(new XamlScaleEntry
                        {
                            ResourceKey = resourceKey,
                            Values = values,
                            Format = inputParts.Length
                        });
                    }
                }

                // The dynamic reference keeps the target linked to the key, so any later rewrite
                // of the resource reaches it.
                return new DynamicResourceExtension { Key = resourceKey }.ProvideValue(serviceProvider);
            }
            catch
            {
                // On any failure the target gets a zero thickness, whatever its expected type.
                return new Microsoft.Maui.Thickness(0);
            }
        }

        /// <summary>
        /// This uses the given factor, not `ScaleExtension.ScaleFactor`. An entry for "10" at 1.25
        /// becomes 12.5.
        /// </summary>
        public static void UpdateAllEntries(double scaleFactor)
        {
            try
            {
                Application.Current?.Dispatcher.Dispatch(() =>
                {
                    lock (ScaleEntries)
                    {
                        foreach (var entry in ScaleEntries)
                        {
                            // Each entry is guarded on its own, so one failing entry does not stop
                            // the others from updating.
                            try
                            {
                                if (entry.Format == 1)
                                {
                                    Application.Current.Resources[entry.ResourceKey] = Math.Round(entry.Values[0] * scaleFactor, 2);
                                }
                                else if (entry.Format == 2)
                                {
                                    Application.Current.Resources[entry.ResourceKey] = new Microsoft.Maui.Thickness(
                                        Math.Round(entry.Values[0] * scaleFactor, 2),
                                        Math.Round(entry.Values[1] * scaleFactor, 2)
                                    );
                                }
                                else if (entry.Format == 4)
                                {
                                    Application.Current.Resources[entry.ResourceKey] = new Microsoft.Maui.Thickness(
                                        Math.Round(entry.Values[0] * scaleFactor, 2),
                                        Math.Round(entry.Values[1] * scaleFactor, 2),
                                        Math.Round(entry.Values[2] * scaleFactor, 2),
                                        Math.Round(entry.Values[3] * scaleFactor, 2)
                                    );
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                });
            }
            catch
            {
            }
        }
    }
}
