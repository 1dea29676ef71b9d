using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Beldevo.Brabetra.JTP
{
    /// <summary>
    /// Reads the attributes of JDF elements: numbers in invariant culture, lists separated by
    /// white space unless other separators are given.
    /// </summary>
    public static class JDFExtension
    {
        public static float JDFFloat(this XmlElement e, string name)
        {
            return JDFFloat(e, name, 0f);
        }

        /// <summary>
        /// A missing or unreadable attribute gives def.
        /// </summary>
        public static float JDFFloat(this XmlElement e, string name, float def)
        {
            float val;
            if (!float.TryParse(e.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                return def;
            return val;
        }

        public static int JDFInt(this XmlElement e, string name)
        {
            return JDFInt(e, name, 0);
        }

        /// <summary>
        /// A missing or unreadable attribute gives def.
        /// </summary>
        public static int JDFInt(this XmlElement e, string name, int def)
        {
            int val;
            if (!int.TryParse(e.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
                return def;
            return val;
        }

        public static bool JDFBool(this XmlElement e, string name)
        {
            return JDFBool(e, name, false);
        }

        /// <summary>
        /// "true"/"false" in any case, or a number (non-zero is true); anything else gives def.
        /// </summary>
        public static bool JDFBool(this XmlElement e, string name, bool def)
        {
            string text = e.GetAttribute(name).Trim();
            bool val;
            if (bool.TryParse(text, out val))
                return val;
            int num;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out num))
                return num != 0;
            return def;
        }

        /// <summary>
        /// "0 0 595.5 842" gives {0, 0, 595.5, 842}; empty parts are skipped and an unreadable part
        /// reads as 0. A missing attribute gives an empty array.
        /// </summary>
        public static float[] JDFFloatArray(this XmlElement e, string name, params char[] separators)
        {
            if (separators == null || separators.Length == 0)
                separators = null; // white space
            return e.GetAttribute(name)
                .Split(separators, StringSplitOptions.RemoveEmptyEntries)
                .Select(s =>
                {
                    float val;
                    float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out val);
                    return val;
                })
                .ToArray();
        }
    }
}
