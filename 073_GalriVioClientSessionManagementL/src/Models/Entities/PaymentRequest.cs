/*
 * Immutable value record carrying two integer counts: one for prints, one for downloads.
 */
namespace GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;

public record PaymentRequest(int PrintCount, int DownloadCount);
