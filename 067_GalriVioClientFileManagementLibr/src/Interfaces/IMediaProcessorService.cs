/*
 * Extends the file processor contract with media work. It loads media entities by local or cloud
 * id, imports media from raw bytes or from the cloud by cloud id, and reports the media type,
 * including by extension. It also lists supported fonts and applies chroma keying to a file given
 * by path.
 */
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;


namespace GalriVio.Client.FileManagementLibrary.Interfaces;

public interface IMediaProcessorService : IFileProcessorService
{
    MediaLocalEntity GetMedia(int localId);

    ImportMediaResult ImportMediaFromData(byte[] data);

    RepositoryResponse<MediaLocalEntity> GetByCloudId(string cloudId);

    Task<RepositoryResponse<MediaLocalEntity>> ImportFromCloudByCloudIdAsync(
        string cloudId,
        bool highPriority = false,
        bool guestWaiting = false);

    RepositoryResponse<MediaLocalEntity> GetByLocalId(int locaId);

    MediaType GetMediaType();

    List<string> GetSupportedFonts();

    MediaType GetMediaTypeByExtention(string extension);

    /// <summary>
    /// By default, pure green given as a hex color string is keyed out with a threshold of 30.
    /// </summary>
    MediaData ApplyChromaKey(string inputPath, string chromaKeyColor = "#00FF00", int chromaKeyThreshold = 30);
}
