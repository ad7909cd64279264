namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Senkron isler icin donem baglami. Is baslarken gecerli donem AsyncLocal'e
/// yazilir; donem sonradan ilerlediyse is eskimis sayilir.
/// </summary>
public static class SyncWriteContext
{
    /// <summary>
    /// Kept per async flow, so concurrent scans each compare against the epoch they recorded.
    /// </summary>
    public static readonly AsyncLocal<long?> ExpectedEpoch = new();

    private static long _epoch;
    public static long CurrentEpoch => Interlocked.Read(ref _epoch);

    public static void BeginSyncWork()
    {
        // Bu akisin bekledigi donemi gecerli doneme esitler.
        ExpectedEpoch.Value = CurrentEpoch;
    }

    // Donem hic kaydedilmediyse is eski sayilmaz.
    public static bool IsStale => ExpectedEpoch.Value is long e && e != CurrentEpoch;

    /// <summary>
    /// Any flow that recorded an earlier epoch reads as stale from here on.
    /// </summary>
    public static void AdvanceEpoch() => Interlocked.Increment(ref _epoch);
}
