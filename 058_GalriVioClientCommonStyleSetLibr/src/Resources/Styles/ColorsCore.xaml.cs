/*
 * Code-behind for a MAUI resource dictionary whose constructor loads its XAML-defined entries.
 */
using Microsoft.Maui.Controls;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Resources.Styles
{
    public partial class ColorsCore : ResourceDictionary
    {
        public ColorsCore()
        {
            // Without this generated call, the dictionary would stay empty when created from code.
            InitializeComponent();
        }
    }
}
