// Stands in for SharpIpp.Protocol.Models.MediaCol: the media-col collection (PWG 5100.7); only the margins the
// code reads, in hundredths of a millimetre.
namespace SharpIpp.Protocol.Models;

/// <summary>
/// Only the four margins are read; other media-col members, such as media-size, are dropped.
/// </summary>
public class MediaCol
{
    public int? MediaBottomMargin { get; set; }

    public int? MediaLeftMargin { get; set; }

    public int? MediaRightMargin { get; set; }

    public int? MediaTopMargin { get; set; }

    internal static MediaCol? From(List<IppValue> values)
    {
        var members = values.FirstOrDefault(v => v.Members is not null)?.Members;
        if (members is null)
        {
            return null;
        }

        return new MediaCol
        {
            MediaBottomMargin = Margin(members, "media-bottom-margin"),
            MediaLeftMargin = Margin(members, "media-left-margin"),
            MediaRightMargin = Margin(members, "media-right-margin"),
            MediaTopMargin = Margin(members, "media-top-margin"),
        };
    }

    static int? Margin(Dictionary<string, List<IppValue>> members, string name)
        => members.TryGetValue(name, out var v) && v.Count > 0 && v[0].Value is int margin ? margin : null;
}
