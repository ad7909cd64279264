/*
 * Code-behind for a resource dictionary whose entries are declared in its paired XAML file.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Resources.Styles
{
    public partial class FontsCore : ResourceDictionary
    {
        public FontsCore()
        {
            // Fills this dictionary from that XAML when it is constructed.
            InitializeComponent();
        }
    }
}
