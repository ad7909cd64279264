/*
 * MAUI resource dictionary whose constructor loads its XAML-declared resources through the
 * generated InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Resources.Styles
{
    public partial class FontsCore : ResourceDictionary
    {
        public FontsCore()
        {
            InitializeComponent();
        }
    }
}
