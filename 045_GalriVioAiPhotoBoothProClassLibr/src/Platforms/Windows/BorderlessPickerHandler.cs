/*
 * Replaces the Windows Picker handler and, only while the handler connects, strips the native
 * ComboBox's border, background, padding and system focus visual when the Picker opts in.
 * ConnectHandler checks four opt-in signals, one of them the attached IsBorderless property that
 * this class defines together with its Get/Set accessors.
 */
using Microsoft.Maui.Handlers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MauiPicker = Microsoft.Maui.Controls.Picker;
using MauiBindableProperty = Microsoft.Maui.Controls.BindableProperty;
using WindowsComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using Thickness = Microsoft.UI.Xaml.Thickness;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Platforms.Windows
{
    public class BorderlessPickerHandler : PickerHandler
    {
        // Define the attached property properly
        public static readonly MauiBindableProperty IsBorderlessProperty = MauiBindableProperty.CreateAttached(
            "IsBorderless",
            typeof(bool),
            typeof(BorderlessPickerHandler),
            false);

        /// <summary>
        /// The decision is made once, at connection. Changing StyleId, AutomationId, Title or
        /// IsBorderless later does not restyle a ComboBox that is already connected.
        /// </summary>
        protected override void ConnectHandler(WindowsComboBox platformView)
        {
            base.ConnectHandler(platformView);


            // Decide from the Picker's own properties
            if (VirtualView is MauiPicker picker)
            {
                // Check if this picker should be borderless based on various properties
                var shouldBeBorderless = false;

                // Check StyleId
                if (picker.StyleId == "BorderlessPicker" || picker.StyleId == "NoBorderPicker" || picker.StyleId == "TransparentPicker")
                {
                    shouldBeBorderless = true;
                }

                // Check AutomationId
                var automationId = picker.GetValue(Microsoft.Maui.Controls.Element.AutomationIdProperty)?.ToString();
                // Only this exact AutomationId qualifies; comparison is ordinal equality.
                if (automationId == "BorderlessPicker")
                {
                    shouldBeBorderless = true;
                }

                // Check Title
                if (!string.IsNullOrEmpty(picker.Title))
                {
                    // Contains is an ordinal, case-sensitive test, so a Title like "Pick NoBorder
                    // size" qualifies but "noborder size" does not.
                    if (picker.Title.Contains("Borderless") || picker.Title.Contains("NoBorder"))
                    {
                        shouldBeBorderless = true;
                    }
                }

                // Check our custom property
                if (GetIsBorderless(picker))
                {
                    shouldBeBorderless = true;
                }

                // The signals are combined with OR: any single match is enough, and none of them
                // can turn borderless off.
                if (shouldBeBorderless)
                {
                    RemovePickerBorder(platformView);
                }
            }
        }

     
        /// <summary>
        /// Sets local values on the ComboBox once; unlike the Entry handler, nothing applies them
        /// again later.
        /// </summary>
        private void RemovePickerBorder(WindowsComboBox comboBox)
        {
            if (comboBox == null) return;

       

            comboBox.BorderThickness = new Thickness(0);
            comboBox.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            comboBox.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            comboBox.Padding = new Thickness(0);
            comboBox.UseSystemFocusVisuals = false;  // Remove focus rectangle


          
        }

        // Property to mark pickers that should have no borders
        public static bool GetIsBorderless(Microsoft.Maui.Controls.BindableObject view)
        {
            // Casts directly to bool; the attached property defaults to false, so a Picker without
            // it set reads false.
            return (bool)view.GetValue(IsBorderlessProperty);
        }

        public static void SetIsBorderless(Microsoft.Maui.Controls.BindableObject view, bool value)
        {
            view.SetValue(IsBorderlessProperty, value);
        }
    }
}
