/*
 * Holds one obsolete resource key for the no-internet badge text; the attribute redirects callers.
 */
using System;

namespace GalriVio.Client.InAppLibrary.Constants
{
    [Obsolete("InAppScreenKeys.NoInternetBadgeText (GalriVio.InAppLibrary.Core 1.1.0) kullanin.")]
    public static class NoInternetBadgeTextKeys
    {
        public const string NoInternetBadgeText = "NoInternetBadgeText";
    }
}
