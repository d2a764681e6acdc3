namespace ValraTo.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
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
                    resourceMan = new global::System.Resources.ResourceManager("ValraTo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   The note's text, with %title%, %url% and %selection% to fill in.
        /// </summary>
        internal static string IDS_CONTENTS {
            get {
                return ResourceManager.GetString("IDS_CONTENTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The note's XML template.
        /// </summary>
        internal static string IDS_NOTE {
            get {
                return ResourceManager.GetString("IDS_NOTE", resourceCulture);
            }
        }
    }
}
