/*
 * Request model for the versions call; it declares no fields.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Api.Versions;

public class GetUserDataVersionsRequest
{
}
