namespace RalroZa {
    using System.Reflection;
    
    
    /// <summary>
    /// Strongly typed accessors for the RalroZa.LiveConfig resource; every property reads one
    /// named string from it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LiveConfig {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LiveConfig() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first use and then cached; the check is not locked, so two threads
                // may each build a manager, with the same result.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The name must match the embedded resource's full name, or every GetString
                    // call below fails.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RalroZa.LiveConfig", typeof(LiveConfig).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // Null by default, which makes lookups use the current UI culture.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AllowedCountries {
            get {
                // GetString returns null when the key is missing from the resource, so callers get
                // null, not an exception.
                return ResourceManager.GetString("AllowedCountries", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same lookup as the other properties; only the resource key differs.
        /// </summary>
        internal static string BlowFishRequestKey {
            get {
                return ResourceManager.GetString("BlowFishRequestKey", resourceCulture);
            }
        }
        
        internal static string DeviceDescription {
            get {
                return ResourceManager.GetString("DeviceDescription", resourceCulture);
            }
        }
        
        internal static string GenericUrl {
            get {
                return ResourceManager.GetString("GenericUrl", resourceCulture);
            }
        }
        
        internal static string PartnerDeviceModel {
            get {
                return ResourceManager.GetString("PartnerDeviceModel", resourceCulture);
            }
        }
        
        internal static string PartnerPassword {
            get {
                return ResourceManager.GetString("PartnerPassword", resourceCulture);
            }
        }
        
        internal static string PartnerUserName {
            get {
                return ResourceManager.GetString("PartnerUserName", resourceCulture);
            }
        }
        
        internal static string PartnerVersion {
            get {
                return ResourceManager.GetString("PartnerVersion", resourceCulture);
            }
        }
        
        /// <summary>
        /// Service addresses are resource strings, so changing them means changing the resource,
        /// not the code.
        /// </summary>
        internal static string ServerBaseUrl {
            get {
                return ResourceManager.GetString("ServerBaseUrl", resourceCulture);
            }
        }
        
        internal static string ShareTrackUrl {
            get {
                return ResourceManager.GetString("ShareTrackUrl", resourceCulture);
            }
        }
        
        internal static string SyncTimeKey {
            get {
                return ResourceManager.GetString("SyncTimeKey", resourceCulture);
            }
        }
    }
}
