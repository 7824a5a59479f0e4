namespace Lantedor.ITS.DMS.Server.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lantedor.ITS.DMS.Server.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maintenance mode
        /// </summary>
        internal static string STE_ACTION_MAINTENANCE_MODE {
            get {
                return ResourceManager.GetString("STE_ACTION_MAINTENANCE_MODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Offline
        /// </summary>
        internal static string STE_LABEL_MODE_OFFLINE {
            get {
                return ResourceManager.GetString("STE_LABEL_MODE_OFFLINE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The data source failed to start.
        /// </summary>
        internal static string STE_MESSAGE_DATA_SOURCE_INIT_FAILED {
            get {
                return ResourceManager.GetString("STE_MESSAGE_DATA_SOURCE_INIT_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No push data sources are running.
        /// </summary>
        internal static string STE_MESSAGE_NO_PUSH_DATA_SOURCES {
            get {
                return ResourceManager.GetString("STE_MESSAGE_NO_PUSH_DATA_SOURCES", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One or more push data sources failed to start.
        /// </summary>
        internal static string STE_MESSAGE_PUSH_DATA_SOURCE_INIT_FAILED2 {
            get {
                return ResourceManager.GetString("STE_MESSAGE_PUSH_DATA_SOURCE_INIT_FAILED2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Push data sources started.
        /// </summary>
        internal static string STE_MESSAGE_PUSH_DATA_SOURCE_INIT_OK {
            get {
                return ResourceManager.GetString("STE_MESSAGE_PUSH_DATA_SOURCE_INIT_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Push data sources
        /// </summary>
        internal static string STE_PLUGIN_STATE_CONTEXT_PUSH_DATA_SOURCES {
            get {
                return ResourceManager.GetString("STE_PLUGIN_STATE_CONTEXT_PUSH_DATA_SOURCES", resourceCulture);
            }
        }
    }
}
