/*
 * Marks an entity that carries a nullable, settable cloud identifier.
 */
namespace GalriVio.Client.UserDataLibrary.Interfaces;

public interface ICloudSyncable
{
    string? CloudId { get; set; }
}
