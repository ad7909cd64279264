namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// A document as the server stores it. The upload calls only pass it through.
/// </summary>
public class DocumentDtoModel
{
}
