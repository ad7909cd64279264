/*
 * Plain mutable holder for an image's name, data URL, cloud ID and local ID.
 */
namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

public class PendingImage
{
    public string Name { get; set; } = "";
    public string DataUrl { get; set; } = "";
    public string CloudId { get; set; } = "";
    public int LocalId { get; set; } = -1;
}
