/*
 * Response for fetching a background-removal result, adding an optional result DTO to the shared
 * background-remover response. The constructors hand code, success, status and start time to the
 * base. The base fills an empty Message from the code's DisplayName text, and these constructors
 * repeat that fallback. SuccessResponse builds the successful case and attaches the DTO.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Dto;
using GalriVio.BaseClassLibrary.Core.Extensions;
using System;
using System.Net;

namespace GalriVio.BackgroundRemoverLibrary.Core.Models.Api
{
    public class BackgroundRemoverGenerateGetResultResponse : BackgroundRemoverResponse
    {
        public BackgroundRemoverGenerateGetResultResponse() : base()
        {
        }

        /// <summary>
        /// This overload always overwrites Message with the code's display text. Status comes from
        /// the base: BadRequest unless success is true.
        /// </summary>
        public BackgroundRemoverGenerateGetResultResponse(BackgroundRemoverResultCode resultCode, bool success)
            : base(resultCode, success)
        {
            Message = resultCode.DisplayName()!;
        }

        public BackgroundRemoverGenerateGetResultResponse(BackgroundRemoverResultCode resultCode, bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "") : base(
            success, resultCode, statusCode, dtStart, message)
        {
            if (string.IsNullOrEmpty(Message))
            {
                Message = resultCode.DisplayName()!;
            }
        }

        public BackgroundRemoverGenerateResultDto? BackgroundRemoverResult { get; set; }

        /// <summary>
        /// Example: SuccessResponse(dto, start) yields Success true, ResultCode Success (19),
        /// status 200, Message from the Success code, and BackgroundRemoverResult set to dto.
        /// </summary>
        public static BackgroundRemoverGenerateGetResultResponse SuccessResponse(BackgroundRemoverGenerateResultDto result, DateTime dtStart)
        {
            return new BackgroundRemoverGenerateGetResultResponse(BackgroundRemoverResultCode.Success,
     true, HttpStatusCode.OK, dtStart)
            {
                BackgroundRemoverResult = result
            };
        }
    }
}
