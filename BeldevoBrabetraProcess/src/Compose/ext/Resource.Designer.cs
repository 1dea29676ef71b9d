namespace Elecroc.Process.Compose.ext {
    /// <summary>
    ///   The strings of the Compose node (Resource.resx), looked up through its ResourceManager.
    /// </summary>
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Elecroc.Process.Compose.ext.Resource", typeof(Resource).Assembly);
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
        ///   The name of the back side of a sheet in a surface's display name.
        /// </summary>
        internal static string SIDE_BACK {
            get {
                return ResourceManager.GetString("SIDE_BACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   The name of the front side of a sheet in a surface's display name.
        /// </summary>
        internal static string SIDE_FRONT {
            get {
                return ResourceManager.GetString("SIDE_FRONT", resourceCulture);
            }
        }
    }
}
