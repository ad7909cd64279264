namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Localization {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class InAppResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal InAppResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Localization.InAppResource", typeof(InAppResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AIAssets {
            get {
                return ResourceManager.GetString("AIAssets", resourceCulture);
            }
        }
        
        internal static string AIAssetsDescription {
            get {
                return ResourceManager.GetString("AIAssetsDescription", resourceCulture);
            }
        }
        
        internal static string Dashboard {
            get {
                return ResourceManager.GetString("Dashboard", resourceCulture);
            }
        }
        
        internal static string EnterPinCodeDesc {
            get {
                return ResourceManager.GetString("EnterPinCodeDesc", resourceCulture);
            }
        }
        
        internal static string EventManagement {
            get {
                return ResourceManager.GetString("EventManagement", resourceCulture);
            }
        }
        
        internal static string EventManagementDescription {
            get {
                return ResourceManager.GetString("EventManagementDescription", resourceCulture);
            }
        }
        
        internal static string Events {
            get {
                return ResourceManager.GetString("Events", resourceCulture);
            }
        }
        
        internal static string EventSettings {
            get {
                return ResourceManager.GetString("EventSettings", resourceCulture);
            }
        }
        
        internal static string EventSettingsDescription {
            get {
                return ResourceManager.GetString("EventSettingsDescription", resourceCulture);
            }
        }
        
        internal static string Forgotpin {
            get {
                return ResourceManager.GetString("Forgotpin", resourceCulture);
            }
        }
        
        internal static string HiddenModeDesc {
            get {
                return ResourceManager.GetString("HiddenModeDesc", resourceCulture);
            }
        }
        
        internal static string HiddenModeTitle {
            get {
                return ResourceManager.GetString("HiddenModeTitle", resourceCulture);
            }
        }
        
        internal static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        internal static string LoginDashboard {
            get {
                return ResourceManager.GetString("LoginDashboard", resourceCulture);
            }
        }
        
        internal static string PinCodePlaceholder {
            get {
                return ResourceManager.GetString("PinCodePlaceholder", resourceCulture);
            }
        }
        
        internal static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        internal static string PrintSettings {
            get {
                return ResourceManager.GetString("PrintSettings", resourceCulture);
            }
        }
        
        internal static string PrintSettingsDescription {
            get {
                return ResourceManager.GetString("PrintSettingsDescription", resourceCulture);
            }
        }
        
        internal static string rotate90 {
            get {
                return ResourceManager.GetString("rotate90", resourceCulture);
            }
        }
        
        internal static string ScreenDesign {
            get {
                return ResourceManager.GetString("ScreenDesign", resourceCulture);
            }
        }
        
        internal static string ScreenDesignDescription {
            get {
                return ResourceManager.GetString("ScreenDesignDescription", resourceCulture);
            }
        }
        
        internal static string Screens {
            get {
                return ResourceManager.GetString("Screens", resourceCulture);
            }
        }
        
        internal static string Session {
            get {
                return ResourceManager.GetString("Session", resourceCulture);
            }
        }
        
        internal static string Sharing {
            get {
                return ResourceManager.GetString("Sharing", resourceCulture);
            }
        }
        
        internal static string SharingSettings {
            get {
                return ResourceManager.GetString("SharingSettings", resourceCulture);
            }
        }
        
        internal static string SharingSettingsDescription {
            get {
                return ResourceManager.GetString("SharingSettingsDescription", resourceCulture);
            }
        }
        
        internal static string StartSharingStation {
            get {
                return ResourceManager.GetString("StartSharingStation", resourceCulture);
            }
        }
        
        internal static string Templates {
            get {
                return ResourceManager.GetString("Templates", resourceCulture);
            }
        }
        
        internal static string TemplatesDescription {
            get {
                return ResourceManager.GetString("TemplatesDescription", resourceCulture);
            }
        }
        
        internal static string UpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }
        
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        internal static string WhiteLabeling {
            get {
                return ResourceManager.GetString("WhiteLabeling", resourceCulture);
            }
        }
        
        internal static string WhiteLabelingDescription {
            get {
                return ResourceManager.GetString("WhiteLabelingDescription", resourceCulture);
            }
        }
    }
}
