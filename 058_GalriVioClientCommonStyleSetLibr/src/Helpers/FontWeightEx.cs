/*
 * Adds an attached `Weight` property for Labels that sets the font weight of the native WinUI
 * `TextBlock` from a number. The weight is applied now if the label has a handler, or when the
 * handler changes if it does not. A per-label flag keeps the font-change subscription from being
 * added more than once while the label stays loaded. After a change to font size, family or
 * attributes, the native weight is applied again.
 */
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Text;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Extensions;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers
{
    public static class FontWeightEx
    {
        /// <summary>
        /// The default of 400 maps to Normal.
        /// </summary>
        public static readonly BindableProperty WeightProperty =
            BindableProperty.CreateAttached(
                "Weight",
                typeof(int),
                typeof(FontWeightEx),
                400,
                BindingMode.OneWay,
                propertyChanged: OnWeightChanged);

        /// <summary>
        /// This private flag records whether the font-change handlers are already attached to the
        /// label.
        /// </summary>
        private static readonly BindableProperty SubscribedProperty =
            BindableProperty.CreateAttached(
                "Subscribed",
                typeof(bool),
                typeof(FontWeightEx),
                false);

        public static int GetWeight(BindableObject v)
            => (int)v.GetValue(WeightProperty);

        public static void SetWeight(BindableObject v, int value)
            => v.SetValue(WeightProperty, value);

        private static void OnWeightChanged(
            BindableObject bindable,
            object oldValue,
            object newValue)
        {
            // Setting a weight on anything other than a Label changes nothing.
            if (bindable is not Label lbl)
            {
                return;
            }

            void Apply()
            {
                // `Apply` reads the label's current weight when it runs, not the value that
                // triggered it, so deferred calls use the latest weight.
                if (lbl.Handler?.PlatformView is TextBlock tb)
                {
                    // The first threshold that is met wins. 650 maps to SemiBold, 950 to
                    // ExtraBold, and anything below 100, such as 0, maps to Normal.
                    tb.FontWeight = GetWeight(lbl) switch
                    {
                        >= 800 => FontWeights.ExtraBold,
                        >= 700 => FontWeights.Bold,
                        >= 600 => FontWeights.SemiBold,
                        >= 500 => FontWeights.Medium,
                        >= 400 => FontWeights.Normal,
                        >= 300 => FontWeights.Light,
                        >= 200 => FontWeights.ExtraLight,
                        >= 100 => FontWeights.Thin,
                        _ => FontWeights.Normal
                    };
                }
            }

            // Without a handler there is no native view yet, so applying waits for
            // `HandlerChanged`.
            if (lbl.Handler == null)
            {
                lbl.HandlerChanged += (_, __) => Apply();
            }
            else
            {
                Apply();
            }

            if (!(bool)lbl.GetValue(SubscribedProperty))
            {
                lbl.SetValue(SubscribedProperty, true);

                lbl.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == Label.FontSizeProperty.PropertyName ||
                        e.PropertyName == Label.FontFamilyProperty.PropertyName ||
                        e.PropertyName == Label.FontAttributesProperty.PropertyName)
                    {
                        Apply();
                    }
                };

                lbl.Unloaded += (_, __) =>
                {
                    // Clearing the flag on unload lets the next weight change attach the
                    // font-change handlers again.
                    lbl.SetValue(SubscribedProperty, false);
                };
            }
        }
    }
}
