/*
 * API reply to an email send, carrying that send's result record.
 */
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.EmailServiceLibrary.Core.Models.Dto;

namespace GalriVio.EmailServiceLibrary.Core.Models.Api;

public class EmailSendResponse : ApiResponse
{
    public EmailResultDto Result { get; set; }
}
