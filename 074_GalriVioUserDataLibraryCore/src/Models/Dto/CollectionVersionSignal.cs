namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// The list state of one collection, as GetUserDataVersions reports it per collection name.
/// </summary>
public class CollectionVersionSignal
{
}
