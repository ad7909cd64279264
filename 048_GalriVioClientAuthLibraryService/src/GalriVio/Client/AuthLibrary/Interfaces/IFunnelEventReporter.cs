namespace GalriVio.Client.AuthLibrary.Interfaces
{
    /// <summary>
    /// Reports a first-use funnel event of the signed-in user to the server, once per user.
    /// </summary>
    public interface IFunnelEventReporter
    {
        void Report(string eventName, string? detail = null, string? eventCloudId = null);
    }
}
