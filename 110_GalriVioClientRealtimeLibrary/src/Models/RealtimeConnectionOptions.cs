namespace GalriVio.Client.RealtimeLibrary.Models;

/// <summary>
/// Per-connection settings given to <see cref="Interfaces.IRealtimeConnectionFactory.Create"/>.
/// </summary>
public class RealtimeConnectionOptions
{
    /// <summary>
    /// Sent with every attempt on top of the API client's standard headers; a name that is in
    /// both takes this value.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Headers { get; set; }
}
