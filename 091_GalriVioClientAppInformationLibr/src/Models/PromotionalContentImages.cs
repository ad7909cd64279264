/*
 * Links one promotional content id to its main image id and optional profile image ids.
 */
namespace GalriVio.Client.AppInformationLibrary.Models;

public class PromotionalContentImages
{
    public string? PromotionalContentId { get; set; }
    public int MainImageId { get; set; }
    public List<int>? ProfileImageIds { get; set; }
}
