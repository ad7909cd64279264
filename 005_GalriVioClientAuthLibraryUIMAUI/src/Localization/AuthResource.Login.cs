namespace GalriVio.Client.AuthLibrary.UI.MAUI.Localization {
    
    
    /// <summary>
    ///   Login texts the login screen names that the generated part of this class lacks; their
    ///   entries sit in AuthResource.resx with the others.
    /// </summary>
    internal partial class AuthResource {
        
        /// <summary>
        ///   Looks up a localized string similar to This account is scheduled for deletion. Contact support to keep it..
        /// </summary>
        internal static string AccountDeletionPending {
            get {
                return ResourceManager.GetString("AccountDeletionPending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your code was accepted, but an active subscription is required to continue..
        /// </summary>
        internal static string LoginSubscriptionRequired {
            get {
                return ResourceManager.GetString("LoginSubscriptionRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are signed in, but an active subscription is required to continue..
        /// </summary>
        internal static string LoginSubscriptionRequiredSignIn {
            get {
                return ResourceManager.GetString("LoginSubscriptionRequiredSignIn", resourceCulture);
            }
        }
    }
}
