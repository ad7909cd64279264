/*
 * User part of a login reply; it carries only the user's id.
 */
namespace GalriVio.AuthLibrary.Core.Models.OAuth;

public class OAuthUserInfo
{
    public string? Id { get; set; }
}
