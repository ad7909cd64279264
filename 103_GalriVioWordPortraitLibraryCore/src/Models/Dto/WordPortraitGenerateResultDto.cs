using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models.Api;

namespace GalriVio.WordPortraitLibrary.Core.Models.Dto;

public class WordPortraitGenerateResultDto
{
    public string? CloudId { get; set; }

    /// <summary>
    /// Completed and Success are separate: a finished run can still have failed.
    /// </summary>
    public bool Completed { get; set; }

    public bool Success { get; set; }

    public string? Message { get; set; }

    public string? ResultMediaCloudId { get; set; }

    public MediaType ResultMediaType { get; set; }

    public WordPortraitResultCode ResultCode { get; set; }

    /// <summary>
    /// The run request this result belongs to.
    /// </summary>
    public WordPortraitGenerateRunRequest? Request { get; set; }
}
