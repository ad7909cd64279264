/*
 * Stores AI motion video generation results in the "AiMotionVideoResults" collection. All of its
 * behavior comes from the generic base, bound here to the result entity, DTO, run request, result
 * code, input parameter and video DTO types.
 */
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;

namespace GalriVio.Client.AiMotionVideoLibrary.Repositories;

public class AiMotionVideoResultRepository
    : MediaTransformerResultRepository<
        AiMotionVideoGenerateResultLocalEntity, AiMotionVideoGenerateResultDto,
        AiMotionVideoGenerateRunRequest, AiMotionVideoResultCode,
        AiMotionVideoGenerateInputParameters,
        AiMotionVideoDtoModel>
{
    private const string CollectionName = "AiMotionVideoResults";

    public AiMotionVideoResultRepository(IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
    }
}
