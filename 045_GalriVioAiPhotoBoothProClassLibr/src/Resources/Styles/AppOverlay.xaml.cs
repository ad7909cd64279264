/*
 * Code-behind for a MAUI resource dictionary whose constructor builds its XAML-defined resources.
 */
using CommunityToolkit.Maui.Views;

using Microsoft.Maui.Graphics;


namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Resources.Styles;

public partial class AppOverlay : ResourceDictionary
{
    public AppOverlay()
    {
        // Loads the paired XAML markup; the dictionary holds no resources before this call.
        InitializeComponent();
    }

    private void OnPinToastLoaded(object? sender, EventArgs e)
    {
    }

    private void OnGlobalDialogOverlayLoaded(object? sender, EventArgs e)
    {
    }
}
