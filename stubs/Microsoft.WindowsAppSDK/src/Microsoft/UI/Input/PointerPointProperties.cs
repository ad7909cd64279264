// Stands in for Microsoft.UI.Input.PointerPointProperties of the Windows App SDK: the state of a pointer
// at one point.
namespace Microsoft.UI.Input;

public sealed class PointerPointProperties
{
    internal PointerPointProperties(bool isPrimary, float pressure)
    {
        IsPrimary = isPrimary;
        Pressure = pressure;
    }

    public bool IsPrimary { get; }

    public float Pressure { get; }
}
