// Stands in for Windows.Media.Capture.PowerlineFrequency of the Windows SDK projection.
namespace Windows.Media.Capture;

public enum PowerlineFrequency
{
    Disabled = 0,
    FiftyHertz = 1,
    SixtyHertz = 2,
    Auto = 3,
}
