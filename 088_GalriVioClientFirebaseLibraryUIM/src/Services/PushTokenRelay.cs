/*
 * Keeps the latest non-blank push token and delivers it to a single subscriber. A subscriber that
 * joins late has the last token replayed at once.
 */
namespace GalriVio.Client.FirebaseLibrary.UI.MAUI.Services;

public static class PushTokenRelay
{
    private static readonly object _gate = new();
    private static string? _lastToken;
    private static Action<string>? _handler;

    public static void Publish(string? token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return;

        Action<string>? handler;
        lock (_gate)
        {
            _lastToken = token;
            handler = _handler;
        }

        // The handler runs outside the lock, so a slow handler does not hold up other Publish or
        // Subscribe calls.
        handler?.Invoke(token);
    }

    public static void Subscribe(Action<string> handler)
    {
        string? replay;
        lock (_gate)
        {
            _handler = handler;
            replay = _lastToken;
        }

        if (replay is not null)
            handler(replay);
    }
}
