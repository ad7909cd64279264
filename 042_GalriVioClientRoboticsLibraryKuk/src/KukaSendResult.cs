#nullable enable

using System.Net.Sockets;

namespace GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;

/// <summary>Bir UDP komut gönderiminin sonucu: gönderildi mi, onay alındı mı, yanıt ve soket hatası.</summary>
internal readonly record struct KukaSendResult(bool Sent, bool Acknowledged, string? Reply, SocketError Error)
{
    /// <summary>
    /// Nothing was sent, no ACK arrived and there is no reply. KukaIiwa reports this as SendFailed.
    /// </summary>
    internal static KukaSendResult Failure(SocketError error) => new(false, false, null, error);
}
