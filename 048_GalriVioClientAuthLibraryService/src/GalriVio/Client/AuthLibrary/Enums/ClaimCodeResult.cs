namespace GalriVio.Client.AuthLibrary.Enums
{
    /// <summary>
    /// Outcome of exchanging a pasted attribution code.
    /// </summary>
    public enum ClaimCodeResult
    {
        Success,
        /// <summary>The service rejected the code, or the code was blank.</summary>
        InvalidCode,
        /// <summary>Network failure, timeout, 429 or 5xx: try again later.</summary>
        TransientError,
    }
}
