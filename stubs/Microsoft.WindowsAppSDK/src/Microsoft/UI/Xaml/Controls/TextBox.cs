// Stands in for Microsoft.UI.Xaml.Controls.TextBox of WinUI 3: a text entry box (what Control holds).
namespace Microsoft.UI.Xaml.Controls;

public class TextBox : Control
{
}
