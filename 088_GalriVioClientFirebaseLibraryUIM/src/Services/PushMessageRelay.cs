/*
 * Relays push message data and notification taps to one subscriber each, and each subscribe
 * replaces the earlier handler. Publishing does nothing for null or empty data or when no handler
 * is set. The handler receives a copied dictionary, so later changes to the caller's data don't
 * reach it.
 */
using System.Collections.Generic;

namespace GalriVio.Client.FirebaseLibrary.UI.MAUI.Services;

public static class PushMessageRelay
{
    private static Action<IDictionary<string, string>>? _handler;
    private static Action<IDictionary<string, string>>? _tapHandler;

    /// <summary>
    /// Subscribe to user-tap events from a push notification.
    /// </summary>
    public static void SubscribeTapped(Action<IDictionary<string, string>> handler) => _tapHandler = handler;

    public static void PublishTapped(IDictionary<string, string> data)
    {
        if (data is null || data.Count <= 0)
            return;

        // The handler is read once into a local, so the check and the call use the same delegate
        // even if Subscribe replaces it meanwhile.
        var handler = _tapHandler;
        if (handler is null)
            return;

        var snapshot = new Dictionary<string, string>(data.Count);
        foreach (var kv in data)
            snapshot[kv.Key] = kv.Value;

        handler(snapshot);
    }

    public static void Subscribe(Action<IDictionary<string, string>> handler) => _handler = handler;

    public static void Publish(IDictionary<string, string> data)
    {
        if (data is null || data.Count <= 0)
            return;

        var handler = _handler;
        if (handler is null)
            return;

        var snapshot = new Dictionary<string, string>(data.Count);
        foreach (var kv in data)
            snapshot[kv.Key] = kv.Value;

        handler(snapshot);
    }
}
