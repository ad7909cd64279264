/*
 * Supplies payment options for sessions and handles a payment carried over into a new session. It
 * can also cancel a pending payment and check a session for carry-over by local id.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Data.Interfaces;

public interface ISessionPaymentProvider
{
    SessionPaymentOptions CreateOptions();
    bool ApplyCarryOver(SessionResultEntity newSession);
    void OnCarryOverSessionInserted(SessionResultEntity session);
    void CancelPendingPayment();
    bool IsPaymentCarriedOver(int sessionLocalId);
}
