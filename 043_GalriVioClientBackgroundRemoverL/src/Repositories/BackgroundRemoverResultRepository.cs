/*
 * Binds the shared result repository to the background-remover entity, transfer object, request,
 * result code, parameter and model types. It adds only a fixed collection name and passes it to
 * the base together with the auth service.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Dto;
using GalriVio.BackgroundRemoverLibrary.Core.Models;
using GalriVio.Client.BackgroundRemoverLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;

namespace GalriVio.Client.BackgroundRemoverLibrary.Repositories;

public class BackgroundRemoverResultRepository
    : MediaTransformerResultRepository<
        BackgroundRemoverGenerateResultLocalEntity,
        BackgroundRemoverGenerateResultDto,
        BackgroundRemoverGenerateRunRequest,
        BackgroundRemoverResultCode,
        ChromeKeyParameters,
        BackgroundRemoverModel>
{
    /// <summary>
    /// Changing this name points the repository at a different collection.
    /// </summary>
    private const string CollectionName = "BackgroundRemoverResults";
    public BackgroundRemoverResultRepository(IAuthReadOnly auth) : base(CollectionName, auth) { }
}
