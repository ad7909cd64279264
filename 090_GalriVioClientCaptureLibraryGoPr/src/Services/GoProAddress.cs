using System;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services;

/// <summary>
/// The camera's HTTP address. The camera answers at 10.5.5.9 on its own ports 80 (gpControl) and
/// 8080 (OpenGoPro); the environment variable GALRIVIO_GOPRO_ADDRESS (host[:port] or a base URL
/// such as http://127.0.0.1:8089) replaces that address, read at each request. With a port, the
/// requests of both camera ports go to it; with a host alone, each keeps its own port.
/// </summary>
public static class GoProAddress
{
    public const string SettingName = "GALRIVIO_GOPRO_ADDRESS";

    /// <summary>
    /// The url (one of the camera's fixed 10.5.5.9 urls) at the address the setting names, or
    /// unchanged when it names none.
    /// </summary>
    public static string Http(string url)
    {
        var setting = Environment.GetEnvironmentVariable(SettingName)?.Trim();
        if (string.IsNullOrEmpty(setting)) return url;
        var address = new Uri(setting.Contains("://") ? setting : "http://" + setting);
        var target = new UriBuilder(url) { Scheme = address.Scheme, Host = address.Host };
        // A port written in the setting takes both camera ports; Uri reports none written as the
        // scheme's default.
        if (!address.IsDefaultPort) target.Port = address.Port;
        return target.Uri.AbsoluteUri;
    }
}
