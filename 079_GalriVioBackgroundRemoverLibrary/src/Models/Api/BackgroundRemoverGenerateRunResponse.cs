/*
 * Response for starting a background-removal run, carrying an optional GenerateResult DTO on top
 * of the shared response fields. Its constructors mirror the get-result response: they delegate to
 * the base and fall back to the code's DisplayName text for Message. SuccessResponse builds the
 * status 200, Success case with the DTO attached.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;
using System;
using System.Net;

namespace GalriVio.BackgroundRemoverLibrary.Core.Models.Api
{
    public class BackgroundRemoverGenerateRunResponse : BackgroundRemoverResponse
    {
        public BackgroundRemoverGenerateResultDto? GenerateResult { get; set; }

        /// <summary>
        /// This constructor leaves ResultCode at zero (LicenseIsValid) and does not set Message.
        /// </summary>
        public BackgroundRemoverGenerateRunResponse() { }

        /// <summary>
        /// Through the base, status is BadRequest unless success is true, and Message is then
        /// replaced with the code's display text in every case.
        /// </summary>
        public BackgroundRemoverGenerateRunResponse(BackgroundRemoverResultCode resultCode, bool success) : base(
            resultCode, success)
        {
            Message = resultCode.DisplayName()!;
        }

        public BackgroundRemoverGenerateRunResponse(BackgroundRemoverResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(
            success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName()!;
            }
        }

        public static BackgroundRemoverGenerateRunResponse SuccessResponse(BackgroundRemoverGenerateResultDto generateResult, DateTime dtStart)
        {
            return new BackgroundRemoverGenerateRunResponse(BackgroundRemoverResultCode.Success,
     true, HttpStatusCode.OK, dtStart)
            {
                GenerateResult = generateResult
            };
        }
    }
}
