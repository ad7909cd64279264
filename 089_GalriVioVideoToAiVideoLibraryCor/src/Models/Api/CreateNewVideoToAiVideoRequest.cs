/*
 * Wraps the AI video DTO sent to create a record; it may be null.
 */
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class CreateNewVideoToAiVideoRequest
{
    public VideoToAiVideoDtoModel? VideoToAiVideoDtoModel { get; set; }
}
