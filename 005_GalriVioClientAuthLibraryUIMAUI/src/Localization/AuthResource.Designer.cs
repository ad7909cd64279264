namespace GalriVio.Client.AuthLibrary.UI.MAUI.Localization {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // コードがツールによって自動生成されました。
#pragma warning disable 1591

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class AuthResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal AuthResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalriVio.Client.AuthLibrary.UI.MAUI.Localization.AuthResource", typeof(AuthResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activate.
        /// </summary>
        internal static string Activate {
            get {
                return ResourceManager.GetString("Activate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activate Full Version.
        /// </summary>
        internal static string ActivateFullVersion {
            get {
                return ResourceManager.GetString("ActivateFullVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activation link sent to.
        /// </summary>
        internal static string ActivationLinkSentTo {
            get {
                return ResourceManager.GetString("ActivationLinkSentTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to AI Photo Booth Pro.
        /// </summary>
        internal static string AIPhotoBoothPro {
            get {
                return ResourceManager.GetString("AIPhotoBoothPro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The application does not exist. Please check your application ID..
        /// </summary>
        internal static string AppDoesNotExist {
            get {
                return ResourceManager.GetString("AppDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sign in with your account.
        /// </summary>
        internal static string AppNameSubTitle {
            get {
                return ResourceManager.GetString("AppNameSubTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authenticating....
        /// </summary>
        internal static string Authenticating {
            get {
                return ResourceManager.GetString("Authenticating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brands Used With us.
        /// </summary>
        internal static string BrandsCount {
            get {
                return ResourceManager.GetString("BrandsCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Active Brands.
        /// </summary>
        internal static string BrandsLabel {
            get {
                return ResourceManager.GetString("BrandsLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back to Sign In.
        /// </summary>
        internal static string BtnBackSignIn {
            get {
                return ResourceManager.GetString("BtnBackSignIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  Back To Login.
        /// </summary>
        internal static string BtnBackToLogin {
            get {
                return ResourceManager.GetString("BtnBackToLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t have an account?.
        /// </summary>
        internal static string BtnRegister {
            get {
                return ResourceManager.GetString("BtnRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send activation link.
        /// </summary>
        internal static string BtnSendActivationLink {
            get {
                return ResourceManager.GetString("BtnSendActivationLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send Code.
        /// </summary>
        internal static string BtnSendCode {
            get {
                return ResourceManager.GetString("BtnSendCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send license code.
        /// </summary>
        internal static string BtnSendLicenseCode {
            get {
                return ResourceManager.GetString("BtnSendLicenseCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send activation link.
        /// </summary>
        internal static string BtnSentLink {
            get {
                return ResourceManager.GetString("BtnSentLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sign In.
        /// </summary>
        internal static string BtnSignIn {
            get {
                return ResourceManager.GetString("BtnSignIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start Trial.
        /// </summary>
        internal static string BtnStartTrial {
            get {
                return ResourceManager.GetString("BtnStartTrial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel activation and go back to login.
        /// </summary>
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change Email.
        /// </summary>
        internal static string ChangeEmail {
            get {
                return ResourceManager.GetString("ChangeEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remember me.
        /// </summary>
        internal static string CheckboxRemember {
            get {
                return ResourceManager.GetString("CheckboxRemember", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checking account....
        /// </summary>
        internal static string CheckingAccount {
            get {
                return ResourceManager.GetString("CheckingAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check your email.
        /// </summary>
        internal static string CheckYourEmail {
            get {
                return ResourceManager.GetString("CheckYourEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter your email address to proceed.
        /// </summary>
        internal static string CodeTooltip {
            get {
                return ResourceManager.GetString("CodeTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Completing purchase...
        /// </summary>
        internal static string CompletingPurchase {
            get {
                return ResourceManager.GetString("CompletingPurchase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DeviceAlreadyUsedWithLicense.
        /// </summary>
        internal static string DeviceAlreadyUsedWithLicense {
            get {
                return ResourceManager.GetString("DeviceAlreadyUsedWithLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum concurrent device limit exceeded for this license.
        /// </summary>
        internal static string DeviceLimitExceeded {
            get {
                return ResourceManager.GetString("DeviceLimitExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device logged out successfully.
        /// </summary>
        internal static string DeviceLoggedOut {
            get {
                return ResourceManager.GetString("DeviceLoggedOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to create email entry.
        /// </summary>
        internal static string EmailEntryCreationFailed {
            get {
                return ResourceManager.GetString("EmailEntryCreationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email is not valid.
        /// </summary>
        internal static string EmailIsNotValid {
            get {
                return ResourceManager.GetString("EmailIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to send email..
        /// </summary>
        internal static string EmailSendError {
            get {
                return ResourceManager.GetString("EmailSendError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email send limit exceeded. Please try again later..
        /// </summary>
        internal static string EmailSendLimitExceeded {
            get {
                return ResourceManager.GetString("EmailSendLimitExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter a valid email address to continue.
        /// </summary>
        internal static string EmailTooltip {
            get {
                return ResourceManager.GetString("EmailTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter Email.
        /// </summary>
        internal static string EnterEmail {
            get {
                return ResourceManager.GetString("EnterEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter your email which one was registered.
        /// </summary>
        internal static string EnterRegisteredEmailForLicense {
            get {
                return ResourceManager.GetString("EnterRegisteredEmailForLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email / License already exists.
        /// </summary>
        internal static string ErrorMessageForEmail {
            get {
                return ResourceManager.GetString("ErrorMessageForEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string ErrorTitle {
            get {
                return ResourceManager.GetString("ErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forget Password.
        /// </summary>
        internal static string ForgetPassword {
            get {
                return ResourceManager.GetString("ForgetPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send link on the email to reenter a purchase code.
        /// </summary>
        internal static string ForgotCodeDescription {
            get {
                return ResourceManager.GetString("ForgotCodeDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forgot Code?.
        /// </summary>
        internal static string ForgotCodeTitle {
            get {
                return ResourceManager.GetString("ForgotCodeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free Version.
        /// </summary>
        internal static string FreeBadge {
            get {
                return ResourceManager.GetString("FreeBadge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free Trial.
        /// </summary>
        internal static string FreeTrialBadge {
            get {
                return ResourceManager.GetString("FreeTrialBadge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Don&apos;t have a license? Try it free.
        /// </summary>
        internal static string FreeTrialDescription {
            get {
                return ResourceManager.GetString("FreeTrialDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to rated this app.
        /// </summary>
        internal static string FromReviewCount {
            get {
                return ResourceManager.GetString("FromReviewCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string GenericError {
            get {
                return ResourceManager.GetString("GenericError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get 5% off using the coupon code.
        /// </summary>
        internal static string Get5PercentOff {
            get {
                return ResourceManager.GetString("Get5PercentOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get Support.
        /// </summary>
        internal static string GetSupport {
            get {
                return ResourceManager.GetString("GetSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verification code is not valid or expired.
        /// </summary>
        internal static string InvalidVerificationCode {
            get {
                return ResourceManager.GetString("InvalidVerificationCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scan the QR code with your phone camera. Webpage will open and link will be sent to your email..
        /// </summary>
        internal static string IosCodeTooltip {
            get {
                return ResourceManager.GetString("IosCodeTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar: Please take note that we cannot process your order until you &quot;use&quot; the app. So you won&apos;t forget, make sure you scan the QR code and land at the webpage after clicking the &quot;Send Link&quot; button.
        ///
        ///
        ///Maximum of 1 device only.
        ///
        ///You can reset available device in your  sign in page.
        /// </summary>
        internal static string IosLoginDesc {
            get {
                return ResourceManager.GetString("IosLoginDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Purchase code.
        /// </summary>
        internal static string LicenseCodeLabel {
            get {
                return ResourceManager.GetString("LicenseCodeLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License code sent.
        /// </summary>
        internal static string LicenseCodeSent {
            get {
                return ResourceManager.GetString("LicenseCodeSent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is not valid.
        /// </summary>
        internal static string LicenseIsNotValid {
            get {
                return ResourceManager.GetString("LicenseIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License is valid.
        /// </summary>
        internal static string LicenseIsValid {
            get {
                return ResourceManager.GetString("LicenseIsValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License time exceeded..
        /// </summary>
        internal static string LicenseTimeExceeded {
            get {
                return ResourceManager.GetString("LicenseTimeExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activate Free Trial.
        /// </summary>
        internal static string LinkActivateFreeTrial {
            get {
                return ResourceManager.GetString("LinkActivateFreeTrial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forget Code?.
        /// </summary>
        internal static string LinkForgetCode {
            get {
                return ResourceManager.GetString("LinkForgetCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading your workspace....
        /// </summary>
        internal static string LoadingWorkspace {
            get {
                return ResourceManager.GetString("LoadingWorkspace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loading your experience....
        /// </summary>
        internal static string LoadingYourExperience {
            get {
                return ResourceManager.GetString("LoadingYourExperience", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login.
        /// </summary>
        internal static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login Failed.
        /// </summary>
        internal static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use your credentials to access your account.
        /// </summary>
        internal static string LoginInstruction {
            get {
                return ResourceManager.GetString("LoginInstruction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter your details to access your workspace..
        /// </summary>
        internal static string LoginPageSubtitle {
            get {
                return ResourceManager.GetString("LoginPageSubtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized title of the login page.
        /// </summary>
        internal static string LoginTitle {
            get {
                return ResourceManager.GetString("LoginTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome Back.
        /// </summary>
        internal static string LoginWelcomeBack {
            get {
                return ResourceManager.GetString("LoginWelcomeBack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login with your account.
        /// </summary>
        internal static string LoginWithGalriVio {
            get {
                return ResourceManager.GetString("LoginWithGalriVio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login With OTP.
        /// </summary>
        internal static string LoginWithOtp {
            get {
                return ResourceManager.GetString("LoginWithOtp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logout.
        /// </summary>
        internal static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to logout?.
        /// </summary>
        internal static string LogoutConfirmationMessage {
            get {
                return ResourceManager.GetString("LogoutConfirmationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to We sent you an activation link.Please check your email.
        /// </summary>
        internal static string MessageActivateEmail {
            get {
                return ResourceManager.GetString("MessageActivateEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email available.
        /// </summary>
        internal static string MessageEmail {
            get {
                return ResourceManager.GetString("MessageEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message.
        /// </summary>
        internal static string MessageErrorEmail {
            get {
                return ResourceManager.GetString("MessageErrorEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Information.
        /// </summary>
        internal static string MessageInfoEmail {
            get {
                return ResourceManager.GetString("MessageInfoEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        internal static string MessageWarning {
            get {
                return ResourceManager.GetString("MessageWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Need help?.
        /// </summary>
        internal static string Needhelp {
            get {
                return ResourceManager.GetString("Needhelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No internet connection. Please check your network settings..
        /// </summary>
        internal static string NoInternetConnection {
            get {
                return ResourceManager.GetString("NoInternetConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Non-trial account already exists.
        /// </summary>
        internal static string NonTrialAccountAlreadyExists {
            get {
                return ResourceManager.GetString("NonTrialAccountAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not Subscribed.
        /// </summary>
        internal static string NotSubscribed {
            get {
                return ResourceManager.GetString("NotSubscribed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OAuth sign-in is incomplete. Please set a password to secure your account..
        /// </summary>
        internal static string OAuthSignInIncomplete {
            get {
                return ResourceManager.GetString("OAuthSignInIncomplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OAuth sign-in is unverified. Please check your email..
        /// </summary>
        internal static string OAuthSignInUnverified {
            get {
                return ResourceManager.GetString("OAuthSignInUnverified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OAuth sign-in timed out. Please try again..
        /// </summary>
        internal static string OAuthTimeout {
            get {
                return ResourceManager.GetString("OAuthTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Or.
        /// </summary>
        internal static string Or {
            get {
                return ResourceManager.GetString("Or", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum attempts exceeded. Please request a new code..
        /// </summary>
        internal static string OtpAttemptsExceeded {
            get {
                return ResourceManager.GetString("OtpAttemptsExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid code. {0} attempts remaining..
        /// </summary>
        internal static string OtpAttemptsRemaining {
            get {
                return ResourceManager.GetString("OtpAttemptsRemaining", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OTP Code.
        /// </summary>
        internal static string OtpCodeLabel {
            get {
                return ResourceManager.GetString("OtpCodeLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OTP is only available for accounts registered with email.
        /// </summary>
        internal static string OtpLoginDescription {
            get {
                return ResourceManager.GetString("OtpLoginDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login With OTP.
        /// </summary>
        internal static string OtpLoginTitle {
            get {
                return ResourceManager.GetString("OtpLoginTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OTP is only available for accounts registered with email.
        /// </summary>
        internal static string OtpSendFailed {
            get {
                return ResourceManager.GetString("OtpSendFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verification Failed.
        /// </summary>
        internal static string OtpVerifyFailed {
            get {
                return ResourceManager.GetString("OtpVerifyFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remember Me.
        /// </summary>
        internal static string PanelMoreInfo {
            get {
                return ResourceManager.GetString("PanelMoreInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your license is active.
        /// </summary>
        internal static string PaywallManagedElsewhereManual {
            get {
                return ResourceManager.GetString("PaywallManagedElsewhereManual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your license is active.
        /// </summary>
        internal static string PaywallManagedElsewhereReseller {
            get {
                return ResourceManager.GetString("PaywallManagedElsewhereReseller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Already subscribed.
        /// </summary>
        internal static string PaywallManagedElsewhereTitle {
            get {
                return ResourceManager.GetString("PaywallManagedElsewhereTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account is active through {0}.
        /// </summary>
        internal static string PaywallStoreGeneric {
            get {
                return ResourceManager.GetString("PaywallStoreGeneric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account is currently managed by {0}. Manage it from {0}.
        /// </summary>
        internal static string PaywallStoreManagedMessage {
            get {
                return ResourceManager.GetString("PaywallStoreManagedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Managed by {0}.
        /// </summary>
        internal static string PaywallStoreManagedTitle {
            get {
                return ResourceManager.GetString("PaywallStoreManagedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open {0}.
        /// </summary>
        internal static string PaywallStoreOpenButton {
            get {
                return ResourceManager.GetString("PaywallStoreOpenButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email address.
        /// </summary>
        internal static string PlaceholderEmail {
            get {
                return ResourceManager.GetString("PlaceholderEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email address.
        /// </summary>
        internal static string PlaceholderEmailAddress {
            get {
                return ResourceManager.GetString("PlaceholderEmailAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email address.
        /// </summary>
        internal static string PlaceholderEnterEmail {
            get {
                return ResourceManager.GetString("PlaceholderEnterEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        internal static string PlaceholderEnterPassword {
            get {
                return ResourceManager.GetString("PlaceholderEnterPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type your license code.
        /// </summary>
        internal static string PlaceholderLicenseCode {
            get {
                return ResourceManager.GetString("PlaceholderLicenseCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter your license code.
        /// </summary>
        internal static string PlaceholderLicenseCodeEntry {
            get {
                return ResourceManager.GetString("PlaceholderLicenseCodeEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter your email address..
        /// </summary>
        internal static string PleaseEnterEmail {
            get {
                return ResourceManager.GetString("PleaseEnterEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter the OTP.
        /// </summary>
        internal static string PleaseEnterOtpCode {
            get {
                return ResourceManager.GetString("PleaseEnterOtpCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter the code we sent.
        /// </summary>
        internal static string PleaseEnterVerificationCode {
            get {
                return ResourceManager.GetString("PleaseEnterVerificationCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Privacy Policy.
        /// </summary>
        internal static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ready.
        /// </summary>
        internal static string Ready {
            get {
                return ResourceManager.GetString("Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Request is not valid.
        /// </summary>
        internal static string RequestIsNotValid {
            get {
                return ResourceManager.GetString("RequestIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resend licence code.
        /// </summary>
        internal static string ResendLicenceCode {
            get {
                return ResourceManager.GetString("ResendLicenceCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resend OTP Code.
        /// </summary>
        internal static string ResendOtpCode {
            get {
                return ResourceManager.GetString("ResendOtpCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to We sent a reset link to.
        /// </summary>
        internal static string ResetLinkSentTo {
            get {
                return ResourceManager.GetString("ResetLinkSentTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sending reset code....
        /// </summary>
        internal static string Sending {
            get {
                return ResourceManager.GetString("Sending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send OTP Code.
        /// </summary>
        internal static string SendOtpCode {
            get {
                return ResourceManager.GetString("SendOtpCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send reset link.
        /// </summary>
        internal static string SendResetLink {
            get {
                return ResourceManager.GetString("SendResetLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service unavailable.
        /// </summary>
        internal static string ServiceUnavailable {
            get {
                return ResourceManager.GetString("ServiceUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signing in....
        /// </summary>
        internal static string SigningIn {
            get {
                return ResourceManager.GetString("SigningIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Submitting...
        /// </summary>
        internal static string Submitting {
            get {
                return ResourceManager.GetString("Submitting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subscribe Now.
        /// </summary>
        internal static string SubscribeNowLink {
            get {
                return ResourceManager.GetString("SubscribeNowLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Success.
        /// </summary>
        internal static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Terms &amp;  Conditions.
        /// </summary>
        internal static string TermsConditions {
            get {
                return ResourceManager.GetString("TermsConditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send login link.
        /// </summary>
        internal static string TextClickLink {
            get {
                return ResourceManager.GetString("TextClickLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email.
        /// </summary>
        internal static string TextEmail {
            get {
                return ResourceManager.GetString("TextEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Already have an account?.
        /// </summary>
        internal static string TextHaveAccount {
            get {
                return ResourceManager.GetString("TextHaveAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password.
        /// </summary>
        internal static string TextPassword {
            get {
                return ResourceManager.GetString("TextPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please write your email address...
        /// </summary>
        internal static string TextWriteEmail {
            get {
                return ResourceManager.GetString("TextWriteEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Forget Code.
        /// </summary>
        internal static string TitleForgetCode {
            get {
                return ResourceManager.GetString("TitleForgetCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free Trial.
        /// </summary>
        internal static string TitleFreeTrial {
            get {
                return ResourceManager.GetString("TitleFreeTrial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized welcome title.
        /// </summary>
        internal static string TitleWelcomeKing {
            get {
                return ResourceManager.GetString("TitleWelcomeKing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To proceed, please enter both your email and purchase license code..
        /// </summary>
        internal static string ToastBothRequired {
            get {
                return ResourceManager.GetString("ToastBothRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To proceed, please enter your email address.
        /// </summary>
        internal static string ToastEmailRequired {
            get {
                return ResourceManager.GetString("ToastEmailRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a valid email address.
        /// </summary>
        internal static string ToastInvalidEmail {
            get {
                return ResourceManager.GetString("ToastInvalidEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To proceed, please enter your license key..
        /// </summary>
        internal static string ToastLicenseRequired {
            get {
                return ResourceManager.GetString("ToastLicenseRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login Error.
        /// </summary>
        internal static string ToastLoginError {
            get {
                return ResourceManager.GetString("ToastLoginError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login Successfull.
        /// </summary>
        internal static string ToastLoginSuccess {
            get {
                return ResourceManager.GetString("ToastLoginSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If the email is registered, an activation link has been sent.
        /// </summary>
        internal static string ToastResetCodeSent {
            get {
                return ResourceManager.GetString("ToastResetCodeSent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The email address is already in use. Login page is opening..
        /// </summary>
        internal static string ToastUserExist {
            get {
                return ResourceManager.GetString("ToastUserExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Token is not valid.
        /// </summary>
        internal static string TokenIsNotValid {
            get {
                return ResourceManager.GetString("TokenIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License error.
        /// </summary>
        internal static string TrialLicenseError {
            get {
                return ResourceManager.GetString("TrialLicenseError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your trial is ready. You can log in with the email and password we sent.
        /// </summary>
        internal static string TrialStartedSuccess {
            get {
                return ResourceManager.GetString("TrialStartedSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trial time exceeded..
        /// </summary>
        internal static string TrialTimeExceeded {
            get {
                return ResourceManager.GetString("TrialTimeExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Try Again.
        /// </summary>
        internal static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown Error.
        /// </summary>
        internal static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User type not valid.
        /// </summary>
        internal static string UserCreateError {
            get {
                return ResourceManager.GetString("UserCreateError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User does not exist.
        /// </summary>
        internal static string UserDoesNotExist {
            get {
                return ResourceManager.GetString("UserDoesNotExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verification code sent.
        /// </summary>
        internal static string VerificationCodeSent {
            get {
                return ResourceManager.GetString("VerificationCodeSent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verification successful.
        /// </summary>
        internal static string VerificationSuccessful {
            get {
                return ResourceManager.GetString("VerificationSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify &amp; Sign In.
        /// </summary>
        internal static string VerifyAndSignIn {
            get {
                return ResourceManager.GetString("VerifyAndSignIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verifying....
        /// </summary>
        internal static string Verifying {
            get {
                return ResourceManager.GetString("Verifying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verifying license....
        /// </summary>
        internal static string VerifyingLicense {
            get {
                return ResourceManager.GetString("VerifyingLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify OTP.
        /// </summary>
        internal static string VerifyOtpTitle {
            get {
                return ResourceManager.GetString("VerifyOtpTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for internet....
        /// </summary>
        internal static string WaitingForInternet {
            get {
                return ResourceManager.GetString("WaitingForInternet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome.
        /// </summary>
        internal static string WelcomeTitle {
            get {
                return ResourceManager.GetString("WelcomeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
