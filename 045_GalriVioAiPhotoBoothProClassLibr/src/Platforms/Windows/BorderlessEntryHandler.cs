/*
 * Replaces the Windows Entry handler so the native TextBox shows no border, background, padding,
 * margin or system focus visual. RemoveBorders sets these as local values and also swaps in a
 * freshly built style carrying the same values. It runs once on connect and again whenever the
 * TextBox raises its focus, load, layout or theme events. DisconnectHandler unsubscribes the same
 * five handlers that ConnectHandler attached and stops the timer if one exists.
 */
using System;
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MauiEntry = Microsoft.Maui.Controls.Entry;
using WindowsTextBox = Microsoft.UI.Xaml.Controls.TextBox;
using Thickness = Microsoft.UI.Xaml.Thickness;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Platforms.Windows
{
    /// <summary>
    /// Windows-specific Entry handler that removes blue borders when focused
    /// </summary>
    public class BorderlessEntryHandler : EntryHandler
    {
        /// <summary>
        /// Holds the repeating timer created by StartBorderRemovalTimer; it is null whenever no
        /// timer is running, which StopBorderRemovalTimer relies on.
        /// </summary>
        private DispatcherTimer? _borderRemovalTimer;

        protected override void ConnectHandler(WindowsTextBox platformView)
        {
            // The base setup runs first, so RemoveBorders then overwrites anything it applied to
            // these TextBox properties.
            base.ConnectHandler(platformView);

            // Remove borders immediately
            RemoveBorders(platformView);

            // Re-apply on focus, load, layout and theme changes
            platformView.GotFocus += OnGotFocus;
            platformView.LostFocus += OnLostFocus;
            platformView.Loaded += OnLoaded;
            // LayoutUpdated fires on every layout pass, so RemoveBorders may run often, each time
            // allocating new brushes and a new Style.
            platformView.LayoutUpdated += OnLayoutUpdated;
            platformView.ActualThemeChanged += OnThemeChanged;

           
        }

        protected override void DisconnectHandler(WindowsTextBox platformView)
        {
            // Clean up timer
            StopBorderRemovalTimer();

            if (platformView != null)
            {
                platformView.GotFocus -= OnGotFocus;
                platformView.LostFocus -= OnLostFocus;
                platformView.Loaded -= OnLoaded;
                platformView.LayoutUpdated -= OnLayoutUpdated;
                platformView.ActualThemeChanged -= OnThemeChanged;
            }

            // The handlers are detached before the base call so that a disconnected handler stops
            // restyling the TextBox.
            base.DisconnectHandler(platformView);
        }

        /// <summary>
        /// Creates a DispatcherTimer that calls RemoveBorders on the given TextBox every 50 ms
        /// until StopBorderRemovalTimer stops it.
        /// </summary>
        private void StartBorderRemovalTimer(WindowsTextBox textBox)
        {
            _borderRemovalTimer = new DispatcherTimer();
            _borderRemovalTimer.Interval = TimeSpan.FromMilliseconds(50); // Very aggressive - every 50ms
            _borderRemovalTimer.Tick += (s, e) => RemoveBorders(textBox);
            _borderRemovalTimer.Start();
        }

        /// <summary>
        /// Does nothing when no timer exists; otherwise it stops the timer and clears the field.
        /// </summary>
        private void StopBorderRemovalTimer()
        {
            if (_borderRemovalTimer != null)
            {
                _borderRemovalTimer.Stop();
                _borderRemovalTimer = null;
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Remove borders when focus is gained
            if (sender is WindowsTextBox textBox)
            {
                RemoveBorders(textBox);
            }
        }

        /// <summary>
        /// Each event handler re-applies RemoveBorders only when the sender is a TextBox; any other
        /// sender is ignored.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is WindowsTextBox textBox)
            {
                RemoveBorders(textBox);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is WindowsTextBox textBox)
            {
                RemoveBorders(textBox);
            }
        }

        private void OnLayoutUpdated(object sender, object e)
        {
            if (sender is WindowsTextBox textBox)
            {
                RemoveBorders(textBox);
            }
        }

        private void OnThemeChanged(FrameworkElement sender, object args)
        {
            if (sender is WindowsTextBox textBox)
            {
                RemoveBorders(textBox);
            }
        }

        /// <summary>
        /// Sets local values first, then replaces Style with a new borderless style.
        /// UseSystemFocusVisuals is set only here because the style has no setter for it.
        /// </summary>
        private void RemoveBorders(WindowsTextBox textBox)
        {
            if (textBox == null) return;

            // Any exception from an assignment is swallowed, leaving the assignments made before
            // it in place.
            try
            {
                // AGGRESSIVE approach - completely override all border properties
                textBox.BorderThickness = new Thickness(0);
                textBox.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
                textBox.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
                textBox.Padding = new Thickness(0);
                textBox.Margin = new Thickness(0);

                // Remove focus visual effects
                textBox.FocusVisualMargin = new Thickness(0);
                textBox.UseSystemFocusVisuals = false;

                // Force remove any inherited styles that might have borders
                textBox.Style = CreateBorderlessStyle();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a new TextBox Style on each call, with six setters that mirror the local values
        /// set in RemoveBorders.
        /// </summary>
        private Microsoft.UI.Xaml.Style CreateBorderlessStyle()
        {
            var style = new Microsoft.UI.Xaml.Style(typeof(WindowsTextBox));
            style.Setters.Add(new Microsoft.UI.Xaml.Setter(WindowsTextBox.BorderThicknessProperty, new Thickness(0)));
            style.Setters.Add(new Microsoft.UI.Xaml.Setter(WindowsTextBox.BorderBrushProperty, new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent)));
            style.Setters.Add(new Microsoft.UI.Xaml.Setter(WindowsTextBox.BackgroundProperty, new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent)));
            style.Setters.Add(new Microsoft.UI.Xaml.Setter(WindowsTextBox.PaddingProperty, new Thickness(0)));
            style.Setters.Add(new Microsoft.UI.Xaml.Setter(WindowsTextBox.MarginProperty, new Thickness(0)));
            style.Setters.Add(new Microsoft.UI.Xaml.Setter(WindowsTextBox.FocusVisualMarginProperty, new Thickness(0)));
            return style;
        }
    }
}
