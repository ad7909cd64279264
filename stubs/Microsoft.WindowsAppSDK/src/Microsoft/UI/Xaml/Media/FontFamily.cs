// Stands in for Microsoft.UI.Xaml.Media.FontFamily of WinUI 3: a font family named by its source (a
// family name, or a font file path followed by #family).
namespace Microsoft.UI.Xaml.Media;

public class FontFamily
{
    public FontFamily(string familyName)
    {
        Source = familyName;
    }

    public string Source { get; }
}
