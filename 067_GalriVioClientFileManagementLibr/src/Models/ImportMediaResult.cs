using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;

namespace GalriVio.Client.FileManagementLibrary.Models;

/// <summary>
/// Response wrapper for a media import: the success flag, a message and, on success, the
/// imported (or already stored) media entity.
/// </summary>
public class ImportMediaResult : BasicResponse
{
    public ImportMediaResult()
    {
    }

    public ImportMediaResult(bool success) : base(success, "")
    {
    }

    public MediaLocalEntity? Media { get; set; }
}
