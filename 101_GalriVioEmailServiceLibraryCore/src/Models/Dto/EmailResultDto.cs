using GalriVio.EmailServiceLibrary.Core.Models.Api;

namespace GalriVio.EmailServiceLibrary.Core.Models.Dto;

/// <summary>
/// One email send, with the request it came from and the session, event and media it belongs to.
/// </summary>
public class EmailResultDto
{
    public string? CloudId { get; set; }

    public string? Message { get; set; }

    public EmailResultCode ResultCode { get; set; }

    public string? SessionResultCloudId { get; set; }

    public string? EventCloudId { get; set; }

    public string? SelectedMediaCloudId { get; set; }

    public EmailSendRequest? Request { get; set; }
}
