/*
 * Carries the model to create; null! only silences the nullable warning, so it starts null.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Api
{
    public class CreateNewAiMotionVideoRequest
    {
        public AiMotionVideoDtoModel AiMotionVideoDtoModel { get; set; } = null!;
    }
}
