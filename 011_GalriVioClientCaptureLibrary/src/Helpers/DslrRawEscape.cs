namespace GalriVio.Client.CaptureLibrary.Helpers
{
    /// <summary>
    /// One raw camera setting change: its key, the value it has now and the
    /// value to set.
    /// </summary>
    public sealed record DslrRawEscape(
        string Key,
        string CurrentValue,
        string TargetValue);
}
