/*
 * Settings holding a primary and a backup base URL plus an API secret key.
 */
namespace GalriVio.Client.ApiClientLibrary.Models;

public class ApiClientOptions
{
    public string BaseUrl { get; set; }
    public string BaseBackupUrl { get; set; }
    /// <summary>
    /// Defaults to empty rather than null, unlike both URLs.
    /// </summary>
    public string ApiSecretKey { get; set; } = string.Empty;
}
