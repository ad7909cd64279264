/*
 * Code-behind for a MAUI resource dictionary whose entries are declared in its paired XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Resources.Styles
{
    public partial class ElementStyles : ResourceDictionary
    {
        public ElementStyles()
        {
            // Loads the XAML-declared entries into this dictionary when it is constructed.
            InitializeComponent();
        }
    }
}
