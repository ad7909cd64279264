// Stands in for Windows.UI.Text.FontWeight of the Windows SDK projection: a font weight from 100
// (thin) to 900 (black), as Microsoft.UI.Text.FontWeights hands them out.
namespace Windows.UI.Text;

public struct FontWeight
{
    public ushort Weight;

    public FontWeight(ushort _Weight)
    {
        Weight = _Weight;
    }
}
