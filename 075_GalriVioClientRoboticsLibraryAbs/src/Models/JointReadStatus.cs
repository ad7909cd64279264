namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Bir eklem okumasının sonucu.
/// </summary>
public enum JointReadStatus
{
    /// <summary>Taze okuma.</summary>
    Ok,
    /// <summary>Okuma var ama eski.</summary>
    Stale,
    /// <summary>Robot bağlı değil.</summary>
    NotConnected,
    /// <summary>Bağlı, ama henüz geri besleme gelmedi.</summary>
    NoFeedbackYet,
    /// <summary>Sürücü eklem okumasını desteklemiyor.</summary>
    NotSupported,
    /// <summary>Okuma sırasında hata.</summary>
    Error,
}
