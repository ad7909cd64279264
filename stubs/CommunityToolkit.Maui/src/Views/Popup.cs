// Stands in for CommunityToolkit.Maui.Views.Popup of the .NET MAUI Community Toolkit. The files import the
// namespace but call no popup member, so the stand-in is the bare view.
namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
}
