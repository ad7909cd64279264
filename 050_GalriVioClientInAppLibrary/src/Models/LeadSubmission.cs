/*
 * Immutable record of submitted field values by key, plus optional player name.
 */
using System.Collections.Generic;

namespace GalriVio.Client.InAppLibrary.Models
{
    public sealed record LeadSubmission(
        IReadOnlyDictionary<string, string> Values,
        string? PlayerName);
}
