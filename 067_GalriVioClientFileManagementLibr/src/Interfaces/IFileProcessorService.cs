/*
 * Contract for a processor of one file type: it looks up stored file entities by local or cloud
 * id, checks extension support, and imports files from a local path.
 */
using System.Collections.Generic;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.FileManagementLibrary.Interfaces;

public interface IFileProcessorService
{
    public FileLocalEntity? GetFile(int localId);

    public FileLocalEntity? GetFileByCloudId(string cloudId);

    public FileType? GetFileTypeByExtention(string extension);

    public FileType GetFileType();

    public bool IsSupportedFormat(string extension);

    public List<string> GetSupportedFormatList();

    /// <summary>
    /// The default implementation compares against GetFileType, so an implementer only has to
    /// supply that method.
    /// </summary>
    public bool HandlesFileType(FileType fileType) => GetFileType() == fileType;

    public ImportFileResult ImportFileFromLocalPath(string fullPath);
}
