namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// One box shown over a gallery item (for example a detected face): where it sits, its position in
/// the item's box list and whether it is switched off.
/// </summary>
public class GalleryItemBoxData
{
    public BoundingBox UiBox { get; set; }

    public bool Disabled { get; set; }

    public int Index { get; set; }
}
