/*
 * Supplies the face swap repository and result codes to a shared result service base, which
 * receives the image processor. FaceSwapResultCloudSyncService reads ResultRepository from this
 * class, so both services share one repository instance.
 */
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public class FaceSwapResultService : BaseMediaTransformerResultService<FaceSwapGenerateResultLocalEntity, FaceSwapGenerateResultDto, FaceSwapGenerateRunRequest, FaceSwapResultCode, FaceSwapGenerateInputParameters, FaceSwapTargetDtoModel>, IMediaTransformerResultService
{
    private readonly FaceSwapGenerateResultRepository _resultRepository;
    private readonly ImageProcessorLocalService _imageService;
    /// <summary>
    /// Returns the concrete face swap repository type in place of the base's repository type.
    /// </summary>
    public override FaceSwapGenerateResultRepository ResultRepository => _resultRepository;
    /// <summary>
    /// ResultNotFound doubles as the not-found code, and the cloud sync service uses the same value.
    /// </summary>
    public override FaceSwapResultCode NotFoundResultCode => FaceSwapResultCode.ResultNotFound;
    public override FaceSwapResultCode SuccessResultCode => FaceSwapResultCode.Success;

    /// <summary>
    /// The image processor is handed to the base and also kept in _imageService.
    /// </summary>
    public FaceSwapResultService(FaceSwapGenerateResultRepository resultRepository, ImageProcessorLocalService imageService)
        : base(imageService)
    {
        _resultRepository = resultRepository;
        _imageService = imageService;
    }
}
