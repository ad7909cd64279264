namespace GalriVio.Client.InAppLibrary.Constants
{
    /// <summary>
    /// Shared URL segments behind the sharing tools' navigation actions
    /// (sharing, gallery, drawing, photo payment).
    /// </summary>
    public static class SharingRoutes
    {
        /// <summary>
        /// These values are const and baked into callers at build time, so a change requires
        /// rebuilding dependent assemblies.
        /// </summary>
        public const string Sharing      = "sharing";
        public const string Gallery      = "gallery";
        public const string Drawing      = "drawing";
        public const string PhotoPayment = "photopayment";
    }
}
