using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// A file named by its cloud id, with its file type, as a setting holds it.
/// </summary>
public class FileInfoDtoModel
{
    public string? CloudId { get; set; }

    public bool IsToggled { get; set; }

    public FileType MediaType { get; set; }
}
