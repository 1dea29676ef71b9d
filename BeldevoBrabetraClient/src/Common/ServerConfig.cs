/*
 * Reads configuration values from the local machine registry hive, under fixed product subkeys or
 * a caller-given path, and checks whether a key exists. The generic getters cast the stored object
 * straight to T, so T must match the value's stored type. The class also builds the frame bitmap
 * output folder path, using either a share on the configured server or a folder beside the local
 * server setup. It also reports whether any ServerUI process is running.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;


namespace Beldevo.Brabetra.Client.Common
{
    public static class ServerConfig
    {
        public static T Value<T>(string name)
        {
            return Value<T>(name, default(T));
        }
        public static T Value<T>(string name, T defVal)
        {
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(@"Software\Beldevo\Elecroc"))
            {
                return (T)hklm.GetValue(name, defVal);
            }
        }
        public static T ColorToolsValue<T>(string name, T defVal)
        {
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(@"Software\Beldevo\ColorTools"))
            {
                // A missing ColorTools key yields defVal without reading anything.
                if (hklm == null)
                {
                    return defVal;
                }
                return (T)hklm.GetValue(name, defVal);
            }
        }

        public static T Value<T>(string path, string name, T defVal)
        {
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(path))
            {
                return (T)hklm.GetValue(name, defVal);
            }
        }
        public static bool Exist(string path)
        {
            // The key is opened and disposed only to test for null.
            using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(path))
            {
                if (hklm == null)
                {
                    return false;
                }
                return true;
            }
        }

        public static string OutputFrameBmp
        {
            get
            {

                if (!ElecrocSvc.Instance.IsLocal)
                {
                    // In the remote case the path is a UNC share on the machine named by the
                    // Server value, e.g. Server "host1" gives \\host1\Output_FrameBmp.
                    return string.Format(@"\\{0}\{1}", Value<string>("Server"), "Output_FrameBmp");
                }
                else
                {
                    // ServerSetup is cut at its last backslash, so "C:\Srv\setup.exe" gives
                    // "C:\Srv\PrinterJTP\Output_FrameBmp".
                    return string.Format(@"{0}\PrinterJTP\Output_FrameBmp", ElecrocSvc.Instance.ServerSetup.Substring(0, ElecrocSvc.Instance.ServerSetup.LastIndexOf("\\")));
                }

            }
        }

        /// <summary>
        /// 检查ServerUI是否已启动
        /// </summary>
        public static bool IsServerUIRunning()
        {
            bool isRunning = false;
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("ServerUI");
            if (processes.Length == 0)
            {
                Trace.WriteLine(string.Format("{0} Process ServerUI not find", "[Elecroc_WebServer]"));
            }
            else
            {
                foreach (System.Diagnostics.Process p in processes)
                {
                    Trace.WriteLine(string.Format("{0} Process name: {1}", "[Elecroc_WebServer]", p.ProcessName));
                }
            }

            // Running means at least one process matched the name; the loop above only traces the
            // names.
            if (processes.Length == 0)
            {
                isRunning = false;
            }
            else
            {
                isRunning = true;
            }

            return isRunning;
        }
    }
}
