using System.Collections.Generic;

namespace GalriVio.MediaTransformersBaseLibrary.Core.Models
{
    /// <summary>
    /// Helpers for AllowedAppPackageNames semantics shared across DTOs, jobs, APIs, and filters.
    /// Null or empty list means visible to all apps. Otherwise the calling app's normalized identifier
    /// must appear in the list (ordinal, case-insensitive). Callers should normalize with Normalize() at ingestion
    /// boundaries and pass a single normalized currentAppId.
    /// </summary>
    public static class AppScope
    {
        /// <summary>
        /// Returns true when the current app is allowed to see an entity.
        /// Empty/null list = all apps visible (backwards compatible).
        /// Non-empty list requires exact (trimmed) ordinal match after normalization.
        /// </summary>
        public static bool IsAllowedForApp(
            List<string>? allowedApps,
            string? appIdentifier)
        {
            // A list holding only blank entries still counts as restricted here and hides the item
            // from every app. After Normalize, the same list becomes empty and visible to all.
            if (allowedApps == null || allowedApps.Count == 0)
                return true; // no restriction = visible to all apps

            // A restricted list with a null, empty or whitespace identifier hides the item.
            if (string.IsNullOrWhiteSpace(appIdentifier))
                return false; // restricted and no identifier = hidden

            var id = appIdentifier.Trim();
            for (var i = 0; i < allowedApps.Count; i++)
            {
                var entry = allowedApps[i];
                // Entries are trimmed on each comparison, so lists that were never normalized
                // still match. Blank entries never match.
                if (!string.IsNullOrWhiteSpace(entry) &&
                    string.Equals(entry.Trim(), id, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Trims, dedupes (ordinal, case-insensitive), and removes empty entries.
        /// Returns null when the input is null (preserving "visible to all apps" semantics).
        /// Always call this before persisting AllowedAppPackageNames to guarantee stored form
        /// matches the normalized currentAppId passed by clients (e.g. AndroidApp).
        /// </summary>
        public static List<string>? Normalize(List<string>? input)
        {
            if (input == null) return null;
            var result = new List<string>(input.Count);
            foreach (var raw in input)
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;
                var trimmed = raw.Trim();
                var exists = false;
                // The linear scan keeps the first-seen casing and the input order. It is quadratic
                // in the list length.
                for (var i = 0; i < result.Count; i++)
                {
                    if (string.Equals(result[i], trimmed, System.StringComparison.OrdinalIgnoreCase))
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists) result.Add(trimmed);
            }
            // A non-null input always yields a list, possibly empty. For example, [" A ", "a", ""]
            // gives ["A"].
            return result;
        }
    }
}
