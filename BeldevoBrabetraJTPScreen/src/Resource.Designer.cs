namespace Beldevo.Brabetra.JTP {
    using System;

    /// <summary>
    ///   The strings of the JTPs' messages (Resource.resx); RIP messages are also looked up by
    ///   their code.
    /// </summary>
    internal class Resource {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Beldevo.Brabetra.JTP.Resource", typeof(Resource).Assembly);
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
        ///   Looks up a localized string similar to TIFF Generator
        /// </summary>
        internal static string TIFF_Generator {
            get {
                return ResourceManager.GetString("TIFF_Generator", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fail in running.
        /// </summary>
        internal static string Param_Error {
            get {
                return ResourceManager.GetString("Param_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The internal RIP runs on the machine "{0}".
        /// </summary>
        internal static string Running_On {
            get {
                return ResourceManager.GetString("Running_On", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The PDF file "{0}" is not supported.
        /// </summary>
        internal static string PDF_NotSupported {
            get {
                return ResourceManager.GetString("PDF_NotSupported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The sheet face "{0}" is larger than the media.
        /// </summary>
        internal static string OVER_MEDIA {
            get {
                return ResourceManager.GetString("OVER_MEDIA", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to has no embedded PDF version.
        /// </summary>
        internal static string NoEmbededVersion {
            get {
                return ResourceManager.GetString("NoEmbededVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to has a PDF version that differs from the RIP kernel's.
        /// </summary>
        internal static string VersionIsDifferent {
            get {
                return ResourceManager.GetString("VersionIsDifferent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The sheet face "{0}" has no separation to output.
        /// </summary>
        internal static string NoOutSeps {
            get {
                return ResourceManager.GetString("NoOutSeps", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The colour mode of the sheet face "{0}" is not CMYK.
        /// </summary>
        internal static string ColorModeNotCMYK {
            get {
                return ResourceManager.GetString("ColorModeNotCMYK", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rasterising {0}.
        /// </summary>
        internal static string PANE_READY {
            get {
                return ResourceManager.GetString("PANE_READY", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Written {0}.
        /// </summary>
        internal static string PANE_OUTPUTEND {
            get {
                return ResourceManager.GetString("PANE_OUTPUTEND", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0}: the colour names {1} differ only in case.
        /// </summary>
        internal static string ColorName_DUP {
            get {
                return ResourceManager.GetString("ColorName_DUP", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The page contains RGB colours.
        /// </summary>
        internal static string CONTAIN_RGB {
            get {
                return ResourceManager.GetString("CONTAIN_RGB", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The page contains spot colours.
        /// </summary>
        internal static string CONTAIN_SPOTS {
            get {
                return ResourceManager.GetString("CONTAIN_SPOTS", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The page contains transparency.
        /// </summary>
        internal static string CONTAIN_TRANSPARENT {
            get {
                return ResourceManager.GetString("CONTAIN_TRANSPARENT", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The sheet face "{0}" uses the X screen.
        /// </summary>
        internal static string USE_XSCREEN {
            get {
                return ResourceManager.GetString("USE_XSCREEN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The sheet face "{0}" does not use the X screen.
        /// </summary>
        internal static string NOTUSE_XSCREEN {
            get {
                return ResourceManager.GetString("NOTUSE_XSCREEN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Internal error of the RIP.
        /// </summary>
        internal static string Internal_Error {
            get {
                return ResourceManager.GetString("Internal_Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} rasterised.
        /// </summary>
        internal static string RIP_SUCCEED {
            get {
                return ResourceManager.GetString("RIP_SUCCEED", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} failed to rasterise.
        /// </summary>
        internal static string RIP_FAIL {
            get {
                return ResourceManager.GetString("RIP_FAIL", resourceCulture);
            }
        }
    }
}
