/*
 * Specializes the generic media-transformer result repository for face-swap generation results by
 * fixing its six type arguments to the face-swap entity, DTO, request, result code, parameters and
 * target model, and stores them under one named collection.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.Client.FaceSwapLibrary.Repositories;

public class FaceSwapGenerateResultRepository : MediaTransformerResultRepository
<
    FaceSwapGenerateResultLocalEntity,
    FaceSwapGenerateResultDto,
    FaceSwapGenerateRunRequest,
    FaceSwapResultCode,
    FaceSwapGenerateInputParameters,
    FaceSwapTargetDtoModel>
{
    /// <summary>
    /// Collection name passed to the base constructor; it selects where these results are stored.
    /// </summary>
    const string CollectionName = "FaceSwapGenerateResults";
    
    public FaceSwapGenerateResultRepository(IAuthReadOnly auth) : base(CollectionName, auth)
    {
    }
}
