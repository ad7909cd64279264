using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;

namespace GalriVio.Client.FileManagementLibrary.Models;

/// <summary>
/// Response wrapper for a file import: the success flag, a message and, on success, the
/// imported (or already stored) file entity.
/// </summary>
public class ImportFileResult : BasicResponse
{
    public FileLocalEntity? File { get; set; }
}
