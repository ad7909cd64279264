namespace GalriVio.Client.PhotoCaptureFlowLibrary.Constants
{
    /// <summary>
    /// Canonical URL paths for the default camera/capture flow surfaces.
    /// </summary>
    public static class CaptureFlowRoutes
    {
        /// <summary>
        /// Paths are lowercase with no leading slash; renaming one changes the URL that navigation
        /// uses.
        /// </summary>
        public const string Gallery = "gallery";
        public const string Welcome = "welcomescreen";
        public const string Shooting = "shooting";
        public const string Sharing = "sharing";
        public const string Drawing = "drawing";
        public const string PhotoPayment = "photopayment";
    }
}
