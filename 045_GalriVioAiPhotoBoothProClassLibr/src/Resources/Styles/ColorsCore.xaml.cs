/*
 * Code-behind whose constructor loads the markup from the paired XAML file by calling the
 * generated initializer.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Xaml;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Resources.Styles;

public partial class ColorsCore
{
	public ColorsCore()
	{
		InitializeComponent();
	}
}
