/*
 * Formats date-times as "yyyy-MM-dd HH:mm:ss" using invariant culture, either from a DateTime or
 * from a string first parsed with DateTime.Parse under the current culture.
 */
using System;
using System.Xml.XPath;
using System.Globalization;

namespace Beldevo.Brabetra.Client.Common
{
    public static class DateTimeUtils
    {
        public static string FormatTime(string timeStr)
        {
            return DateTime.Parse(timeStr).ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
        }

        public static string FormatTime(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
        }
    }
}
