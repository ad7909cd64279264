/*
 * Holds the settings a modal presentation reads: whether tapping the backdrop or a close button
 * dismisses it, backdrop opacity and optional color, content padding, alignment and binding
 * context. All values except the color and binding context start with a default.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI
{
    public class ModalOptions
    {
        #region Properties

        public bool CloseOnBackgroundTap { get; set; } = true;

        public bool CloseButtonVisible { get; set; } = true;

        public double BackgroundOpacity { get; set; } = 0.84;

        public Color? BackgroundColor { get; set; }

        public Thickness Padding { get; set; } = GetDefaultPadding();

        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;

        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;

        public object? BindingContext { get; set; }

        #region Private Members

        /// <summary>
        /// Thickness(width, height) applies the first value to left and right and the second to top
        /// and bottom, so the default is 60 horizontally and 30 vertically.
        /// </summary>
        private static Thickness GetDefaultPadding()
        {
            var width = 60;
            var height = 30;

            return new Thickness(width, height);
        }

        #endregion

        #endregion
    }
}
