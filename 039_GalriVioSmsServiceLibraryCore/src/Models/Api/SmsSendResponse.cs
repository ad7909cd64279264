/*
 * Wraps the outcome of an SMS send in the shared API response shape, carrying the result DTO and
 * its code. Both constructors fill an empty message with the result code's display name and use
 * Unknown when the result is null.
 */
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.SmsServiceLibrary.Core.Models.Dto;
using System;
using System.Net;

namespace GalriVio.SmsServiceLibrary.Core.Models.Api
{
    public class SmsSendResponse : ApiResponse
    {
        public SmsResultDto Result { get; set; }

        public SmsResultCode ResultCode { get; set; }

        public SmsSendResponse()
        {
        }

        public SmsSendResponse(bool success, SmsResultDto result, HttpStatusCode statusCode, DateTime dtStart,
            string message = "")
            : base(success, statusCode, dtStart, message)
        {
            Result = result;
            // Message is read after the base constructor has set it, so text the caller passes is
            // kept.
            if (string.IsNullOrEmpty(Message))
            {
                Message = (result?.ResultCode ?? SmsResultCode.Unknown).DisplayName();
            }
            ResultCode = result?.ResultCode ?? SmsResultCode.Unknown;
        }

        /// <summary>
        /// The status starts as BadRequest and only success switches it to OK.
        /// </summary>
        public SmsSendResponse(SmsResultDto result, bool success = false)
            : base(success, HttpStatusCode.BadRequest, DateTime.UtcNow, "")
        {
            Success = success;
            Result = result;
            if (string.IsNullOrEmpty(Message))
            {
                Message = (result?.ResultCode ?? SmsResultCode.Unknown).DisplayName();
            }

            if (success)
            {
                StatusCode = HttpStatusCode.OK;
            }
            ResultCode = result?.ResultCode ?? SmsResultCode.Unknown;
        }

        public static SmsSendResponse SuccessResponse(SmsResultDto smsResult, DateTime dtStart)
        {
            // No message is passed, so the text comes from smsResult's code display name.
            return new SmsSendResponse(true, smsResult, HttpStatusCode.OK, dtStart);
        }
    }
}
