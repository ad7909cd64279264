/*
 * Local store for Word Portrait run results. All behaviour comes from the generic base, which
 * receives the collection name and the auth service.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models.Api;
using GalriVio.WordPortraitLibrary.Core.Models.Dto;
using GalriVio.WordPortraitLibrary.Core.Models;
using GalriVio.Client.WordPortraitLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;

namespace GalriVio.Client.WordPortraitLibrary.Repositories
{
    public class WordPortraitResultRepository : MediaTransformerResultRepository<WordPortraitGenerateResultLocalEntity, WordPortraitGenerateResultDto, WordPortraitGenerateRunRequest, WordPortraitResultCode, WordPortraitParameters, WordPortraitModel>
    {
        /// <summary>
        /// Renaming this collection makes the repository read and write a different collection, so
        /// results already stored under this name are no longer read.
        /// </summary>
        const string CollectionName = "WordPortraitResults";
        public WordPortraitResultRepository(IAuthReadOnly auth) : base(CollectionName, auth)
        {
        }
    }
}
