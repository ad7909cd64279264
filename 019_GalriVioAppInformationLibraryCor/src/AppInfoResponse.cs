/*
 * Extends ApiResponse with an AppInfoResultCode, so callers learn why a request failed and not
 * only whether it did.
 */
using GalriVio.AppInformationLibrary.Core.Enums;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.AppInformationLibrary.Core.Models
{
    public class AppInfoResponse : ApiResponse
    {
        public AppInfoResponse() { }
        /// <summary>
        /// Success defaults to false, so passing only a result code builds a failure response.
        /// </summary>
        public AppInfoResponse(AppInfoResultCode resultCode, bool success = false)
        {
            this.Success = success;
            ResultCode = resultCode;
        }
        public AppInfoResultCode ResultCode { get; set; }
    }
}
