namespace Beldevo.Brabetra.JTP.Screen.JDF
{
    using System.IO;

    public static partial class TicketJDF
    {
        /// <summary>
        /// The path of an ICC profile as the RIP reads it: a bare profile name is looked up in the
        /// profile folder of the server (\\Server\Elecroc\Resources\profile, Server as in the
        /// registry), and the separators are written as "/".
        /// </summary>
        static string PathPS(string profile)
        {
            string path = profile;
            if (!Path.IsPathRooted(profile))
            {
                using (Microsoft.Win32.RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc", false))
                {
                    string server = (string)reg.GetValue("Server");
                    path = Path.Combine(string.Format(@"\\{0}\Elecroc\Resources\profile", server), profile);
                }
            }
            return path.Replace('\\', '/');
        }
    }
}
