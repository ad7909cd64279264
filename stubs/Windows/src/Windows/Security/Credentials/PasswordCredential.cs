// Stands in for Windows.Security.Credentials.PasswordCredential of the Windows SDK projection: a
// user name and password (here only held, never stored in a vault).
namespace Windows.Security.Credentials;

public sealed class PasswordCredential
{
    public string UserName { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    public string Resource { get; set; } = string.Empty;
}
