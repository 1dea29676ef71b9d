using System;
using System.IO;

namespace DocGenWrapper
{
    /// <summary>The server machine's operating system.</summary>
    public static class OSInfo
    {
        /// <summary>The system's name: PRETTY_NAME of /etc/os-release where there is one.</summary>
        public static string GetOSName()
        {
            const string release = "/etc/os-release";
            if (File.Exists(release))
            {
                foreach (string line in File.ReadAllLines(release))
                {
                    if (line.StartsWith("PRETTY_NAME=", StringComparison.Ordinal))
                        return line.Substring("PRETTY_NAME=".Length).Trim('"');
                }
            }
            return Environment.OSVersion.VersionString;
        }
    }

    public static class ClientPubConstMembers
    {
        /// <summary>The tag of the web service's trace lines.</summary>
        public const string TRACE_PREFIX = "[Elecroc_WebServer]";
    }
}
