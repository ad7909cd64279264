/*
 * Contract for DTOs exposing cloud id, version number, update time and owning user id.
 */
namespace GalriVio.UserDataLibrary.Core.Interfaces;

public interface IVersionControlDtoModel
{
    string CloudId { get; }
    long VersionNumber { get; }
    DateTime UpdatedAtUtc { get; }
    
    string UserId { get; }
}
