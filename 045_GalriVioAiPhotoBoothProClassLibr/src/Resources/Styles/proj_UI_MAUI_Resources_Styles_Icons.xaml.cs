/*
 * Code-behind for a XAML resource dictionary, loaded when an instance is constructed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Resources.Styles
{
    public partial class Icons : ResourceDictionary
    {
        public Icons()
        {
            // Adds the XAML-declared resources to this dictionary.
            InitializeComponent();
        }
    }
}
