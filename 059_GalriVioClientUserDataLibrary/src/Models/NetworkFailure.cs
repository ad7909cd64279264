/*
 * Classifies failed HTTP results from a status code and message. Both checks require 503
 * ServiceUnavailable; offline also needs the exact offline message.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace GalriVio.Client.UserDataLibrary.Models;

public static class NetworkFailure
{
    public const string OfflineMessage = "No internet connection";

    public static bool IsOffline(HttpStatusCode? status, string? message)
        => status == HttpStatusCode.ServiceUnavailable
           && string.Equals(message, OfflineMessage, System.StringComparison.Ordinal);

    /// <summary>
    /// Also counts as unreachable when the message ends in a parenthesised host and port, such as
    /// "refused (server:443)".
    /// </summary>
    public static bool IsUnreachable(HttpStatusCode? status, string? message)
        => IsOffline(status, message)
           || (status == HttpStatusCode.ServiceUnavailable && message is not null && HostPortSuffix.IsMatch(message));

    /// <summary>
    /// Accepts letters, digits, dots and hyphens for the host, a port of one to five digits, and
    /// trailing whitespace.
    /// </summary>
    private static readonly Regex HostPortSuffix = new(@"\([A-Za-z0-9.\-]+:\d{1,5}\)\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
}
