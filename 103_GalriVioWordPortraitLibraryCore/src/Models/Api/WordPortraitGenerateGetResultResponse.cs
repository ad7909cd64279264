/*
 * Reply to a word-portrait result query: the result code, and the result record itself, which is
 * null when the reply carries none.
 */
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models.Dto;

namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

public class WordPortraitGenerateGetResultResponse : ApiResponse
{
    public WordPortraitResultCode ResultCode { get; set; }

    public WordPortraitGenerateResultDto? WordPortraitResult { get; set; }
}
