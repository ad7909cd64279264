using System.ComponentModel;

namespace GalriVio.SmsServiceLibrary.Core.Models.Api
{
    /// <summary>
    /// Values are set explicitly so a stored number keeps its meaning; the SmsProvider setting
    /// defaults to the name "Twilio", matching Twilio = 0.
    /// </summary>
    public enum SmsProvider
    {
        [Description("Twilio")]
        Twilio = 0,

        [Description("Vonage")]
        Vonage = 1,

        [Description("MessageBird")]
        MessageBird = 2,

        [Description("Custom")]
        Custom = 3
    }

    public class SmsSendRequest
    {
        /// <summary>
        /// Alphanumeric sender; max 11 chars in some countries.
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Fallback when SenderName is empty, or a Twilio From number.
        /// </summary>
        public string SenderPhoneNumber { get; set; }

        public string AccountSid { get; set; }

        /// <summary>
        /// Twilio Auth Token.
        /// </summary>
        public string AuthToken { get; set; }

        /// <summary>
        /// Optional override (e.g. Twilio API host for testing).
        /// </summary>
        public string ApiBaseUrl { get; set; }

        /// <summary>
        /// Use the form SmsHelper.IsValidPhoneNumber accepts, e.g. +14155551234.
        /// </summary>
        public string ToPhoneNumber { get; set; }

        public string Message { get; set; }

        public SmsProvider Provider { get; set; }

        /// <summary>
        /// Future providers (MessageBird, etc.).
        /// </summary>
        public string AccessToken { get; set; }
    }
}
