/*
 * Code-behind for a MAUI ResourceDictionary whose entries are declared in its paired XAML.
 */
namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Resources.Styles
{
	public partial class TextStyles : global::Microsoft.Maui.Controls.ResourceDictionary
	{
		/// <summary>
		/// InitializeComponent loads those XAML-declared resources into this dictionary when it is
		/// constructed.
		/// </summary>
		public TextStyles() => InitializeComponent();
	}
}
