// Stands in for Microsoft.UI.Xaml.Controls.ComboBox of WinUI 3: a drop-down list (what Control holds).
namespace Microsoft.UI.Xaml.Controls;

public class ComboBox : Control
{
}
