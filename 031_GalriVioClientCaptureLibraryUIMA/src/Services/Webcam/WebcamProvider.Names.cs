using System.Text;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Webcam;

public partial class WebcamProvider
{
    /// <summary>
    /// The form in which a WinRT and a DirectShow name of the same camera compare equal: trimmed,
    /// runs of white space made one space, upper case (invariant). Null becomes empty.
    /// </summary>
    private static string NormalizeName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        var sb = new StringBuilder(name.Length);
        var lastWasSpace = false;
        foreach (var c in name.Trim())
        {
            if (char.IsWhiteSpace(c))
            {
                if (!lastWasSpace)
                    sb.Append(' ');
                lastWasSpace = true;
                continue;
            }
            sb.Append(char.ToUpperInvariant(c));
            lastWasSpace = false;
        }
        return sb.ToString();
    }
}
