using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Globalization;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Accesses an INI file object.
    /// </summary>
    [Serializable()]
    public class INIFileAccessor
    {
        private ArrayList arrayList;
        private Section currentSection;
        /// <summary>
        /// Initializes a new instance of the <see cref="INIFileAccessor"/> class.
        /// </summary>
        public INIFileAccessor()
        {
            Initial();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="INIFileAccessor"/> class, using a source a string.
        /// </summary>
        /// <param name="content">The string stream which read section information from. </param>
        public INIFileAccessor(String content)
        {
            StringReader stringReader = new StringReader(content);
            try
            {
                Initial();
                LoadStream(stringReader);
            }
            finally
            {
                stringReader.Close();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="INIFileAccessor"/> class, using a source of text reader.
        /// </summary>
        /// <param name="reader">The reader to read information from.</param>
        public INIFileAccessor(TextReader reader)
        {
            Initial();
            LoadStream(reader);
        }

        /// <summary>
        /// Re-loads an INI reader stream.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReloadStream(TextReader reader)
        {
            arrayList.Clear();
            currentSection = null;
            LoadStream(reader);
        }

        /// <summary>
        /// Adds a key value and to a section of INI file.
        /// <para>if the section is not exist, add the section.</para> 
        /// </summary>
        /// <param name="section">the section of INI file</param>
        /// <param name="key">the key in the INI file</param>
        /// <param name="val">the value corresponding to the key</param>
        public void Add(string section, string key, string val)
        {
            currentSection = CreateSection(section);
            currentSection.Add(key, val);
        }
        /// <summary>
        /// Adds a key value and to a section of INI file.
        /// <para>if the section is not exist, add the section.</para> 
        /// </summary>
        /// <param name="section">The section of INI file.</param>
        /// <param name="key">The key in the INI file.</param>
        /// <param name="val">The value corresponding to the key.</param>
        public void Add(string section, string key, object val)
        {
            if (val is float)
            {
                Add(section, key, ((float)val).ToString(CultureInfo.InvariantCulture));
            }
            else if (val is double)
            {
                Add(section, key, ((double)val).ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                Add(section, key, val.ToString());
            }
        }
        /// <summary>
        /// Gets the value of a appointed key and section.
        /// </summary>
        /// <param name="section">The section of INI file.</param>
        /// <param name="key">The key in the INI file.</param>
        /// <returns></returns>
        public string this[string section, string key]
        {
            get
            {
                Section sec = GetSection(section);
                if (sec != null)
                    return (string)sec[key];
                else
                    return String.Empty;
            }
            set
            {
                currentSection = CreateSection(section);
                currentSection[key] = value;
            }
        }

        /// <summary>
        /// Adds a section object in turn.
        /// </summary>
        /// <param name="section">The section object.</param>
        public void Add(Section section)
        {
            currentSection = section;
            arrayList.Add(section);
        }

        /// <summary>
        /// Removes the appointed key value in the section.
        /// </summary>
        /// <param name="section">the section of INI file</param>
        /// <param name="key">the key in the INI file </param>
        /// <returns></returns>
        public string Remove(string section, string key)
        {

            string retVal = null;
            currentSection = GetSection(section);
            if (currentSection != null)
            {
                retVal = (string)currentSection[key];
                currentSection.Remove(key);
                if (currentSection.Count == 0)
                {
                    arrayList.Remove(currentSection);
                    currentSection = null;
                }

            }
            return retVal;
        }

        /// <summary>
        /// Removes the appointed section in the INI file .
        /// </summary>
        /// <param name="sectionName">the section of INI file</param>
        /// <returns></returns>
        public Section Remove(string sectionName)
        {
            Section removedSection = GetSection(sectionName);
            if (removedSection != null)
            {
                arrayList.Remove(removedSection);
            }

            if (removedSection == currentSection)
            {
                currentSection = null;
            }

            return removedSection;
        }

        /// <summary>
        /// Gets the value of a appointed key and section in INI file.
        /// </summary>
        /// <param name="section">the section of INI file</param>
        /// <param name="key">the key in the INI file</param>
        /// <param name="defaultValue">the default value of the key and section</param>
        /// <returns></returns>
        public string GetValue(string section, string key, string defaultValue)
        {
            string retVal = GetValue(section, key);
            if (retVal == null)
                retVal = defaultValue;
            return retVal;
        }
        /// <summary>
        /// Creates a section.
        /// </summary>
        /// <param name="sectionName">the section name of INI file</param>
        /// <returns></returns>
        public Section CreateSection(string sectionName)
        {
            Section section = GetSection(sectionName);
            if (section == null)
            {
                section = new Section(sectionName);
                this.Add(section);
            }
            return section;
        }

        /// <summary>
        /// Gets the value of a appointed key and section in INI file.
        /// </summary>
        /// <param name="section">the section of INI file</param>
        /// <param name="key">the key in the INI file</param>
        /// <returns></returns>
        public string GetValue(string section, string key)
        {
            string retVal = null;
            currentSection = GetSection(section);
            if (currentSection != null)
            {
                retVal = (string)currentSection[key];
            }
            return retVal;
        }
        /// <summary>
        /// Gets a appointed section in the INI file .
        /// </summary>
        /// <param name="sectionName">the section of INI file</param>
        /// <returns></returns>
        public Section GetSection(string sectionName)
        {
            Section section = null;
            if ((currentSection != null) && currentSection.Name.Equals(section))
            {
                section = currentSection;
            }
            else
            {
                for (int i = 0; i < arrayList.Count; i++)
                {
                    Section s = (Section)arrayList[i];
                    if (s.Name.Equals(sectionName))
                    {
                        section = s;
                        break;
                    }
                }
            }
            return section;
        }

        /// <summary>
        /// Gets all the section information of the INI file.
        /// if the INI file is empty, return a empty string array.
        /// </summary>

        /// <returns></returns>
        public string[] GetAllSection()
        {
            int count = arrayList.Count;
            string[] allSections = new string[count];
            for (int i = 0; i < count; i++)
            {
                allSections[i] = (arrayList[i] as Section).Name;
            }
            return allSections;
        }

        /// <summary>
        /// To detect whether the appointed key value in the section exist or not.
        /// </summary>
        /// <param name="sectionName">the section name of INI file</param>
        /// <param name="key">the key of INI file</param>
        /// <returns></returns>
        public bool SectionKeyExist(string sectionName, string key)
        {
            Section sec = GetSection(sectionName);
            return sec != null && sec.ContainsKey(key);
        }
        /// <summary>
        /// Stores the INI file object to a text writer.
        /// </summary>
        /// <param name="writer">the writer used to store the INI information</param>
        public void SaveToStream(TextWriter writer)
        {
            for (int i = 0; i < arrayList.Count; i++)
            {
                Section section = (Section)arrayList[i];
                section.SaveToStream(writer);
            }
        }
        /// <summary>
        /// Returns all the INI file information as a string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            StringWriter writer = new StringWriter(buf);
            SaveToStream(writer);
            writer.Close();
            return buf.ToString();
        }

        /// <summary>
        /// Sets the current section.
        /// </summary>
        /// <param name="sec">The section name.</param>
        public void SetCurSection(string sec)
        {
            currentSection = GetSection(sec);
        }

        /// <summary>
        /// Gets the value of the key n current section.
        /// </summary>
        /// <param name="key">The key string.</param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            string retVal = null;
            if (currentSection != null)
            {
                retVal = (string)currentSection[key];
            }
            return retVal;
        }
        private void Initial()
        {
            arrayList = new ArrayList();
        }
        private void LoadStream(TextReader reader)
        {
            while (true)
            {
                string lineRead = reader.ReadLine();

                if (lineRead == null)
                {
                    reader.Close();
                    break;
                }
                lineRead = lineRead.Trim();
                if (IsSection(lineRead))
                {
                    string sectionName = lineRead.Substring(1, lineRead.Length - 2);
                    currentSection = new Section(sectionName);

                    arrayList.Add(currentSection);
                    
                    
                }
                else if (!IsComment(lineRead))
                {
                    if (lineRead.Contains(":") && (lineRead.IndexOf("=") == -1 || lineRead.IndexOf(":") < lineRead.IndexOf("=")))
                    {
                        ParseString2(lineRead);
                    }
                    else
                    {
                        ParseString(lineRead);
                    }
                    continue;
                }
            }

        }
        public static readonly string[] COMMEMT_HEAD = { "#", ";" };
        private bool IsSection(string line)
        {
            bool bRet = false;
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                bRet = true;
            }
            return bRet;
        }

        private bool IsComment(string line)
        {
            bool bRet = false;
            for (int i = 0; i < COMMEMT_HEAD.Length; i++)
            {
                if (line.StartsWith(COMMEMT_HEAD[i]))
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }
        private void ParseString(string line)
        {
            if (line.Length > 0)
            {
                string key = "";
                string val = "";
                int pos = line.IndexOf("=");
                if (pos == -1)
                {
                    key = line;
                    val = "";
                }
                else
                {
                    key = line.Substring(0, pos);
                    val = line.Substring(pos + 1);
                }
                if (currentSection != null)
                    currentSection.Add(key.Trim(), val.Trim());

            }
        }
        private void ParseString2(string line)
        {
            if (line.Length > 0)
            {
                string key = "";
                string val = "";
                int pos = line.IndexOf(":");
                if (pos == -1)
                {
                    key = line;
                    val = "";
                }
                else
                {
                    key = line.Substring(0, pos);
                    val = line.Substring(pos + 1);
                }
                if (currentSection != null)
                    currentSection.Add(key.Trim(), val.Trim());

            }
        }

        /// <summary>
        /// Represents a section for an INI file.
        /// </summary>
        [Serializable()]
        public class Section : Hashtable
        {
            private string name;

            /// <summary>
            /// Initializes a new instance of the <see cref="Section"/> class.
            /// </summary>
            /// <param name="name">The name of the section.</param>
            public Section(string name)
            {
                this.name = name;

            }
            /// <summary>
            /// Gets the name of a section.
            /// </summary>
            /// <returns>name of a section.</returns>
            public string GetName()
            {
                return name;
            }

            /// <summary>
            /// Sets the name of a section.
            /// </summary>
            /// <param name="name">The name of a section.</param>
            public void SetName(string name)
            {
                this.name = name;
            }
            /// <summary>
            /// Returns the name of a section.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return name;
            }

            /// <summary>
            /// Saves a section to a writer stream.
            /// </summary>
            /// <param name="writer">The writer.</param>
            public void SaveToStream(TextWriter writer)
            {
                writer.WriteLine("[" + name + "]");
                IDictionaryEnumerator enums = GetEnumerator();
                while (enums.MoveNext())
                {
                    writer.WriteLine(enums.Key + "=" + enums.Value);
                }
            }
            /// <summary>
            /// Gets or sets a section name.
            /// </summary>
            /// <value>The name of a section.</value>
            public string Name
            {
                get { return (GetName()); }
                set { SetName(value); }
            }
        }

    }
}
