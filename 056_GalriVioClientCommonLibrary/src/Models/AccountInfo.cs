/*
 * Plain holder for account profile data with settable, nullable fields and a tester flag.
 */
namespace GalriVio.Client.CommonLibrary.Models;

public class AccountInfo
{
    public string? Email { get; set; }
    public string? UserId { get; set; }
    public string? Name { get; set; }
    public string? Surname { get; set; }
    public bool IsTesterUser { get; set; }
    public string? AvatarUrl { get; set; }
}
