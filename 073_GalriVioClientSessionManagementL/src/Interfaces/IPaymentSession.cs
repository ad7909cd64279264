/*
 * Contract for moving a session result through payment. It exposes the current result and a way to
 * reload one by local id. Callers save or apply payment outcomes, leave payment, or skip it.
 * SessionChanged reports changes, and the flags say which payment screen is needed.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;

namespace GalriVio.Client.SessionManagementLibrary.Data.Interfaces;

public interface IPaymentSession
{
    SessionResultEntity CurrentResult { get; }

    SessionResultEntity Reload(int localId);

    event EventHandler<SessionResultEntity>? SessionChanged;

    void SavePaymentState(SessionResultEntity session, bool raiseSessionChanged);
    void ApplyPaymentResult(SessionResultEntity session, bool paid);
    void BackFromPayment();
    /// <summary>
    /// Raising SessionChanged is the default here; callers pass false to suppress it.
    /// </summary>
    void BackFromPaymentQR(bool raiseSessionChanged = true);
    void ProceedWithoutPayment();
    void SetPaymentFinishClicked();

    bool IsStartScreenPaymentNeeded { get; }
    bool IsStartScreenPaymentQrPageNeeded { get; }
    bool IsStartScreenPaymentCompletedNeeded { get; }
    bool IsAfterCapturePaymentNeeded { get; }
}
