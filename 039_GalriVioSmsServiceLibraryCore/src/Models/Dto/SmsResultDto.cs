/*
 * Carries the outcome of one SMS send (identifiers, message, result code and the request behind
 * it), which SmsSendResponse reads for its code.
 */
using GalriVio.SmsServiceLibrary.Core.Models.Api;

namespace GalriVio.SmsServiceLibrary.Core.Models.Dto
{
    public class SmsResultDto
    {
        public string CloudId { get; set; }

        public string Message { get; set; }

        public string SessionResultCloudId { get; set; }

        public string EventCloudId { get; set; }

        public SmsResultCode ResultCode { get; set; }

        public SmsSendRequest Request { get; set; }
    }
}
