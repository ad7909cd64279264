namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// One step of the start-up auto login. A null <see cref="Outcome"/> marks a step in
    /// progress; a set one ends the flow ("ui_released" when the login screen was let go before
    /// the flow ended).
    /// </summary>
    public class AutoLoginProgressEventArgs : EventArgs
    {
        public AutoLoginProgressEventArgs(string stage, string? outcome, long elapsedMs)
        {
            Stage = stage;
            Outcome = outcome;
            ElapsedMs = elapsedMs;
        }

        public string Stage { get; }
        public string? Outcome { get; }
        public long ElapsedMs { get; }
    }
}
