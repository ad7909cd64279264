/*
 * Extends GenericResponse with an HTTP status code, built either through the timing constructor or
 * through factory methods that skip timing.
 */
using System;
using System.Net;

namespace GalriVio.BaseClassLibrary.Core.Responses
{
    public class ApiResponse : GenericResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public ApiResponse()
        {

        }

        public ApiResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "")
            : base(success, dtStart, message)
        {
            StatusCode = statusCode;
            // A success always reports 200 OK, so passing true with, say, Created still yields OK.
            if (success)
            {
                StatusCode = HttpStatusCode.OK; // Override status code if the operation was successful
            }
        }

        /// <summary>
        /// Uses the parameterless constructor, so ProcessingTime and the start time stay unset.
        /// </summary>
        public static ApiResponse CreateSuccessResponse(string message = "")
        {
            return new ApiResponse { Success = true, StatusCode = HttpStatusCode.OK, Message = message };
        }

        public static ApiResponse CreateErrorResponse(string message, HttpStatusCode statusCode = HttpStatusCode.BadRequest)
        {
            return new ApiResponse { Success = false, StatusCode = statusCode, Message = message };
        }
    }
}
