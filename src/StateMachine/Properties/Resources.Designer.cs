namespace IXSALIA.Industrial.Timemaster.StateMachine.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IXSALIA.Industrial.Timemaster.StateMachine.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string StringDBExport0 {
            get {
                return ResourceManager.GetString("StringDBExport0", resourceCulture);
            }
        }
        
        internal static string StringDBExportAlright {
            get {
                return ResourceManager.GetString("StringDBExportAlright", resourceCulture);
            }
        }
        
        internal static string StringDBExportFailed {
            get {
                return ResourceManager.GetString("StringDBExportFailed", resourceCulture);
            }
        }
        
        internal static string StringDBUpdateAlright {
            get {
                return ResourceManager.GetString("StringDBUpdateAlright", resourceCulture);
            }
        }
        
        internal static string StringDBUpdateFailed {
            get {
                return ResourceManager.GetString("StringDBUpdateFailed", resourceCulture);
            }
        }
        
        internal static string StringDownloadAlright {
            get {
                return ResourceManager.GetString("StringDownloadAlright", resourceCulture);
            }
        }
        
        internal static string StringDownloadFailed {
            get {
                return ResourceManager.GetString("StringDownloadFailed", resourceCulture);
            }
        }
        
        internal static string StringFormatErrorIP {
            get {
                return ResourceManager.GetString("StringFormatErrorIP", resourceCulture);
            }
        }
        
        internal static string StringFunctionTerminalOnly {
            get {
                return ResourceManager.GetString("StringFunctionTerminalOnly", resourceCulture);
            }
        }
        
        internal static string StringNetworkErrorSetIP {
            get {
                return ResourceManager.GetString("StringNetworkErrorSetIP", resourceCulture);
            }
        }
        
        internal static string StringNoNetworkAdapters {
            get {
                return ResourceManager.GetString("StringNoNetworkAdapters", resourceCulture);
            }
        }
        
        internal static string StringOnlineNoClockSetting {
            get {
                return ResourceManager.GetString("StringOnlineNoClockSetting", resourceCulture);
            }
        }
        
        internal static string StringSetIPAddress {
            get {
                return ResourceManager.GetString("StringSetIPAddress", resourceCulture);
            }
        }
        
        internal static string StringStartDBUpdate {
            get {
                return ResourceManager.GetString("StringStartDBUpdate", resourceCulture);
            }
        }
        
        internal static string StringStartDownload {
            get {
                return ResourceManager.GetString("StringStartDownload", resourceCulture);
            }
        }
        
        internal static string StringStartExport {
            get {
                return ResourceManager.GetString("StringStartExport", resourceCulture);
            }
        }
        
        internal static string StringStartUpdate {
            get {
                return ResourceManager.GetString("StringStartUpdate", resourceCulture);
            }
        }
        
        internal static string StringUpdateAlright {
            get {
                return ResourceManager.GetString("StringUpdateAlright", resourceCulture);
            }
        }
        
        internal static string StringUpdateFailed {
            get {
                return ResourceManager.GetString("StringUpdateFailed", resourceCulture);
            }
        }
        
        internal static string StringUSBFinished {
            get {
                return ResourceManager.GetString("StringUSBFinished", resourceCulture);
            }
        }
        
        internal static string StringUSBFinishedRestart {
            get {
                return ResourceManager.GetString("StringUSBFinishedRestart", resourceCulture);
            }
        }
        
        internal static string StringUSBInvalid {
            get {
                return ResourceManager.GetString("StringUSBInvalid", resourceCulture);
            }
        }
    }
}
