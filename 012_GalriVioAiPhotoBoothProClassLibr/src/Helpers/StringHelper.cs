using System.Globalization;
namespace GalriVio.AiPhotoBoothProClassLibrary.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Casing depends on culture, and everything after the first character is lowered, so
        /// "hELLO wORLD" becomes "Hello world".
        /// </summary>
        public static string ToFirstLetterUpper(this string s, CultureInfo culture = null)
        {
            // A null input yields an empty string instead of null.
            if (string.IsNullOrEmpty(s))
            {
                // Return the original string if it's null or empty
                return s ?? "";
            }
            // Use the provided culture or the current culture if none is provided
            culture = culture ?? CultureInfo.CurrentUICulture;
            // Capitalize the first letter and lower the case of the rest
            return char.ToUpper(s[0], culture)
                   + (s.Length > 1 ? s.Substring(1).ToLower(culture) : "");
        }
    }
}
