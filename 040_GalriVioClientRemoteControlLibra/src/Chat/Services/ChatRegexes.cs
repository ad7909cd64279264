using System.Text.RegularExpressions;

namespace GalriVio.Client.RemoteControlLibrary.Chat.Services;

/// <summary>
/// Source-generated regexes for turning chat HTML into plain text: matching any tag, matching
/// line-breaking block tags, and collapsing runs of blank lines.
/// </summary>
internal static partial class ChatRegexes
{
	[GeneratedRegex(@"<[^>]+>")]
	internal static partial Regex AnyTag();

	/// <summary>
	/// Matches &lt;br&gt;, &lt;br/&gt; and closing block tags, where a line break belongs; case
	/// ignored.
	/// </summary>
	[GeneratedRegex(@"<\s*(br|/p|/div|/li|/h[1-6])\s*/?>", RegexOptions.IgnoreCase)]
	internal static partial Regex BlockTag();

	/// <summary>
	/// Three or more newlines in a row.
	/// </summary>
	[GeneratedRegex(@"\n{3,}")]
	internal static partial Regex ExcessNewlines();
}
