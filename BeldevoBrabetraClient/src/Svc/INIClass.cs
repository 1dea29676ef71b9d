using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Beldevo.Brabetra.ParamAnalysis
{
    /// <summary>
    /// An INI file on disk, changed one key at a time as the Windows profile functions change it:
    /// the other lines stay as they are.
    /// </summary>
    public class INIClass
    {
        private readonly string _path;

        public INIClass(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Sets key=value in [section], adding the key at the end of the section, or the section
        /// at the end of the file, where they are missing.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            var lines = new List<string>(File.Exists(_path) ? File.ReadAllLines(_path, Encoding.Default) : new string[0]);
            int start = -1, end = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (!t.StartsWith("[") || !t.EndsWith("]"))
                    continue;
                if (start >= 0)
                {
                    end = i;
                    break;
                }
                if (string.Equals(t.Substring(1, t.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    start = i;
            }
            string line = key + "=" + value;
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            else
            {
                int last = start;
                for (int i = start + 1; i < end; i++)
                {
                    int eq = lines[i].IndexOf('=');
                    if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = line;
                        last = -1;
                        break;
                    }
                    if (lines[i].Trim().Length > 0)
                        last = i;
                }
                if (last >= 0)
                    lines.Insert(last + 1, line);
            }
            // As the profile functions write: the system's code page with no byte order mark, CR LF.
            File.WriteAllBytes(_path, Encoding.Default.GetBytes(string.Join("\r\n", lines.ToArray()) + "\r\n"));
        }
    }
}
