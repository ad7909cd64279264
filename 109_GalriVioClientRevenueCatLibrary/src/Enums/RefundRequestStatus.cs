namespace GalriVio.Client.RevenueCatLibrary.Enums
{
    /// <summary>
    /// Outcome of a store refund request for the active entitlement.
    /// </summary>
    public enum RefundRequestStatus
    {
        /// <summary>The store accepted the request and shows it to the user.</summary>
        Submitted,
        /// <summary>The user closed the request without submitting it.</summary>
        Failed,
        /// <summary>The request could not be started (no store, not initialised, SDK error).</summary>
        Error,
    }
}
