/*
 * Checks whether a string looks like an international phone number before an SMS is sent to it.
 */
using System.Text.RegularExpressions;

namespace GalriVio.SmsServiceLibrary.Core.Helpers
{
    public class SmsHelper
    {
        /// <summary>
        /// Validates an E.164-style destination (e.g. +14155551234).
        /// </summary>
        public static bool IsValidPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                return false;
            }

            try
            {
                // An optional plus, then 7 to 15 digits with no leading zero, so " +14155551234 "
                // passes after trimming with 11 digits.
                return Regex.IsMatch(phoneNumber.Trim(), @"^\+?[1-9]\d{6,14}$");
            }
            catch
            {
                return false;
            }
        }
    }
}
