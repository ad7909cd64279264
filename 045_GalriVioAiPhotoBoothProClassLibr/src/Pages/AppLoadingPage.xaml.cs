/*
 * Code-behind for a page that only loads its XAML layout.
 */
namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Pages;

public partial class AppLoadingPage : ContentPage
{
    public AppLoadingPage()
    {
        InitializeComponent();
    }
}
