// Stands in for Windows.Devices.Enumeration.Panel of the Windows SDK projection.
namespace Windows.Devices.Enumeration;

public enum Panel
{
    Unknown = 0,
    Front = 1,
    Back = 2,
    Top = 3,
    Bottom = 4,
    Left = 5,
    Right = 6,
}
