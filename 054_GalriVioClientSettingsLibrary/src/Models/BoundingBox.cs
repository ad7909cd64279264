namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// A box drawn over a gallery item, in fractions of the item's width and height (0..1).
/// </summary>
public class BoundingBox
{
    public float Width { get; set; }

    public float Height { get; set; }

    public float Left { get; set; }

    public float Top { get; set; }
}
