/*
 * Holds the relative route used to call the SMS send endpoint.
 */
using System;

namespace GalriVio.SmsServiceLibrary.Core
{
    public static class SmsServiceEndPoints
    {
        public const String SendSms = "sms/sendsms";
    }
}
