/*
 * Holds four-character string codes that name the video, audio, text and metadata media kinds.
 */
namespace GalriVio.Client.FileManagementLibrary.Constants;
public class AVStringMediaType
{
    public const string Video = "vide";
    public const string Audio = "soun";
    public const string Text = "text";
    public const string Metadata = "meta";
}
