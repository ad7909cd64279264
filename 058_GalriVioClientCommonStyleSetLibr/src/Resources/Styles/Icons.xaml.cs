/*
 * Resource dictionary whose construction fills it with the resources declared in its paired XAML.
 */
using Microsoft.Maui.Controls;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Resources.Styles
{
    public partial class Icons : ResourceDictionary
    {
        public Icons()
        {
            InitializeComponent();
        }
    }
}
