namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// A media item named by its cloud id, as a setting holds it.
/// </summary>
public class MediaInfoDtoModel
{
    public string? CloudId { get; set; }

    public bool IsToggled { get; set; }

    public MediaType MediaType { get; set; }
}
