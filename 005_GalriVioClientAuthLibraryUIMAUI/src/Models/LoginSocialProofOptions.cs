/*
 * Login-page trust badge settings: shown by default, rating defaults to "5.0", and the counts stay
 * null unless set.
 */
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Models;

/// <summary>
/// Social proof / trust badges on the login page — optional fixed values.
/// </summary>
public class LoginSocialProofOptions
{
    public bool Show { get; set; } = true;
    public string Rating { get; set; } = "5.0";
    public int? ReviewCount { get; set; }
    public string? BrandsCount { get; set; }
}
