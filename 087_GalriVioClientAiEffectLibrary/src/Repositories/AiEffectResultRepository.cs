/*
 * Binds the shared media transformer result repository to the AI effect result types and the
 * "AiEffectResults" collection. This class only supplies the collection name and the auth source,
 * and the base class provides the storage behaviour.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;

namespace GalriVio.Client.AiEffectLibrary.Repositories;

public class AiEffectResultRepository : MediaTransformerResultRepository<AiEffectGenerateResultLocalEntity, AiEffectGenerateResultDto, AiEffectGenerateRunRequest, AiEffectResultCode, AiEffectGenerateInputParameters, AiEffectDtoModel>
{
    private const string CollectionName = "AiEffectResults";


    public AiEffectResultRepository(CommonLibrary.Interfaces.IAuthReadOnly auth) : base(CollectionName, auth)
    {

    }
}
