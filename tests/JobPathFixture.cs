/*
 * Gives each derived test class its own empty job folder for one test instance. The constructor
 * creates the folder and swaps it into the machine-wide registry value. Dispose restores or
 * removes that value before deleting the folder and its contents.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Brabetra.Tests
{
    /// <summary>
    /// Points the registry's HKLM\SOFTWARE\Beldevo\Elecroc JobPath at a new temporary folder for one
    /// test, and puts the old value back afterwards.
    /// </summary>
    public abstract class JobPathFixture : IDisposable
    {
        protected readonly string jobPath;
        /// <summary>
        /// Null when JobPath was absent beforehand; Dispose then deletes the value instead of
        /// writing one back.
        /// </summary>
        readonly object oldJobPath;

        protected JobPathFixture(string prefix)
        {
            jobPath = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(jobPath);
            // CreateSubKey opens the key, or creates it when absent, so the process needs write
            // rights under HKLM.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Beldevo\Elecroc"))
            {
                oldJobPath = key.GetValue("JobPath");
                key.SetValue("JobPath", jobPath);
            }
        }

        public virtual void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Beldevo\Elecroc"))
            {
                if (oldJobPath != null) key.SetValue("JobPath", oldJobPath);
                else key.DeleteValue("JobPath", false);
            }
            // Recursive delete, so files a test leaves inside go with the folder.
            Directory.Delete(jobPath, true);
        }
    }
}
