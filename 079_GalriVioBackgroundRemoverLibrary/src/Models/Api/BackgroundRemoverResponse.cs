/*
 * Shared base for background-remover responses: it adds a ResultCode to ApiResponse and fills an
 * empty Message from that code's DisplayName text.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.BackgroundRemoverLibrary.Core.Models.Api
{
    public class BackgroundRemoverResponse : ApiResponse
    {
        /// <summary>
        /// This constructor leaves ResultCode at its zero value, LicenseIsValid.
        /// </summary>
        public BackgroundRemoverResponse() { }

        public BackgroundRemoverResponse(bool success, BackgroundRemoverResultCode resultCode, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(
            success, statusCode, dtStart, message)
        {
            ResultCode = resultCode;

            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName()!;
            }
        }

        /// <summary>
        /// In this short form, the start time is now in UTC and the status starts as BadRequest,
        /// switching to OK only when success is true. For example, (NotEnoughCredits) gives Success
        /// false and status 400.
        /// </summary>
        public BackgroundRemoverResponse(BackgroundRemoverResultCode resultCode, bool success = false) : base(
            success, HttpStatusCode.BadRequest, DateTime.UtcNow, "")
        {
            Success = success;
            ResultCode = resultCode;

            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName()!;
            }

            if (success)
            {
                StatusCode = HttpStatusCode.OK;
            }
        }

        public BackgroundRemoverResultCode ResultCode { get; set; }
    }
}
