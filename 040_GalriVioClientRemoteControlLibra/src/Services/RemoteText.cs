using System.Net;
using System.Text.RegularExpressions;

namespace GalriVio.Client.RemoteControlLibrary.Services;

/// <summary>
/// Best-effort plain text from the XAML HTML strings bound by several screens
/// (ClientDataCnf, NumberPad): block tags become newlines, everything else is
/// stripped, HTML entities are decoded, lines are trimmed and runs of blank
/// lines are collapsed.
/// </summary>
public static partial class RemoteText
{
    [GeneratedRegex(@"<\s*(br|/p|/div|/li|/h[1-6])\s*/?>", RegexOptions.IgnoreCase)]
    private static partial Regex LineBreakTags();

    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex AnyTag();

    [GeneratedRegex("\\n{3,}")]
    private static partial Regex ManyBreaks();

    public static string FromHtml(string? html)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return string.Empty;
        }

        // Break tags become newlines before all other tags are stripped, which preserves the
        // breaks. Entities are decoded afterwards, so "&lt;b&gt;" survives as literal text.
        var text = AnyTag().Replace(LineBreakTags().Replace(html, "\n"), string.Empty);
        text = WebUtility.HtmlDecode(text).Replace("\r", string.Empty);
        text = string.Join("\n", text.Split('\n').Select(l => l.Trim()));
        // Three or more newlines collapse to one blank line. For example, "a\n\n\n\nb" becomes
        // "a\n\nb".
        return ManyBreaks().Replace(text, "\n\n").Trim();
    }
}
