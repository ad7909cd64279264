/*
 * Describes one changelog release for the client, with its notes collected in a list that starts
 * empty rather than null.
 */
namespace GalriVio.Client.AppInformationLibrary.Models;

public class ChangelogReleaseInfo
{
    public string VersionName { get; set; } = "";
    public int VersionCode { get; set; }
    public DateTime ReleaseDateTime { get; set; }
    public string? ShortDescription { get; set; }
    public List<ChangelogNoteInfo> Notes { get; set; } = new();
}
