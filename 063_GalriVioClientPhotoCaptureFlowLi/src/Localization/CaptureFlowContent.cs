/*
 * Exposes the capture flow's localized text by forwarding every member to GuestContent, so both
 * share one resource set and language list.
 */
using GalriVio.Client.InAppLibrary.Localization;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
namespace GalriVio.Client.PhotoCaptureFlowLibrary.Localization
{
    public static class CaptureFlowContent
    {
        public static ResourceManager Resources 
            => GuestContent.Resources;

        /// <summary>
        /// Handling of an unknown key or culture is whatever GuestContent.Get does.
        /// </summary>
        public static string Get(string key, CultureInfo culture)
            => GuestContent.Get(key, culture);

        public static IReadOnlyList<string> SupportedLanguageCodes 
            => GuestContent.SupportedLanguageCodes;
    }
}
