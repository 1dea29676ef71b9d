/*
 * Reads job index (.inx) XML files that describe a document split across several files, and turns
 * a page range of the whole document into an XML action that extracts those pages into one PDF.
 * InxImp.Load fills an object from one file, keeping constructor defaults for optional attributes,
 * and ToIniString renders the same data as key=value lines. EPXOper finds and loads index files.
 * GetExtractActionXml takes a loaded InxImp, maps the global page range onto each split file's
 * local pages, and writes the destination, the source paths with their ranges, and a password
 * hashed from the index time stamp and a numeric ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;


namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Holds one index file's attributes and split-file list; fields keep their constructor
    /// defaults until Load overwrites them.
    /// </summary>
    public class InxImp
    {
        private string m_strInxXml;
        private int m_nFileNum;
        private int m_nTotalPage;
        private string m_strPageSize;
        private int m_nBaseTemplatePage;
        private int m_nFormReuseType;        
        private string m_strTimeStamp;
        private int m_nEncrypt;
        private int m_nPreviewExist;
        /// <summary>
        /// Split files in the order their Num1..NumN entries are found; entries that are missing or
        /// have a malformed page range are left out, so Count can be less than FileNum.
        /// </summary>
        List<InxSplitFile> m_strSplitFileList;

        #region 属性
        public string InxXml { get { return m_strInxXml; } }
        public int FileNum { get { return m_nFileNum; } }
        public int TotalPage { get { return m_nTotalPage; } }
        public string PageSize { get { return m_strPageSize; } }
        public int BaseTemplatePage { get { return m_nBaseTemplatePage; } }
        public int FormReuseType { get { return m_nFormReuseType; } }
        public int EncryptType { get { return m_nEncrypt; } }
        public int PreviewExist { get { return m_nPreviewExist; } }

        public string TimeStamp { get { return m_strTimeStamp; } }
        public List<InxSplitFile> SplitFileList { get { return m_strSplitFileList; } }

        /// <summary>
        /// Directory part of the index path, cut at the last backslash only. A path without a
        /// backslash makes Substring receive -1 and throw, and forward slashes are not treated as
        /// separators.
        /// </summary>
        public string JobPath
        {
            get
            {
                int pos = m_strInxXml.LastIndexOf("\\");
                string path = m_strInxXml.Substring(0, pos);
                return path;
            }
        }
        #endregion

        /// <summary>
        /// Defaults cover index files that omit the optional attributes: PageSize unknown,
        /// BaseTemplatePage and FormReuseType 1, Encrypt and PreviewExist 0.
        /// </summary>
        public InxImp()
        {
            m_strInxXml = "";
            m_nFileNum = 0;
            m_nTotalPage = 0;
            m_strPageSize = "unknown";
            m_nBaseTemplatePage = 1;
            m_nFormReuseType = 1;
            m_nEncrypt = 0;            
            m_nPreviewExist = 0;
            m_strTimeStamp = "";
            m_strSplitFileList = new List<InxSplitFile>();
        }

        /// <summary>
        /// Returns false on any exception, such as a missing required node or attribute or a
        /// non-numeric value. Fields read before the failure keep their new values and the split
        /// list keeps entries already added, so a failed object holds partial data.
        /// </summary>
        public bool Load(string strInxFile)
        {
            bool bRet = true;
            m_strInxXml = strInxFile;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(m_strInxXml);

                XmlElement root = doc.DocumentElement;
                XmlNode propertyNode = root.SelectSingleNode("FileAttribute");

                // Num and TotalPages are required: a missing attribute gives a null reference and
                // a non-number makes int.Parse throw, both ending in a false return.
                m_nFileNum = int.Parse(propertyNode.Attributes["Num"].Value);
                m_nTotalPage = int.Parse(propertyNode.Attributes["TotalPages"].Value);

                if (propertyNode.Attributes["PageSize"] != null)
                {
                    m_strPageSize = propertyNode.Attributes["PageSize"].Value;
                }

                XmlAttribute attr = propertyNode.Attributes["BaseTemplatePage"];
                if (attr != null)
                {
                    m_nBaseTemplatePage = int.Parse(attr.Value);
                }

                attr = propertyNode.Attributes["FormReuseType"];
                if (attr != null)
                {
                    m_nFormReuseType = int.Parse(attr.Value);
                }

                attr = propertyNode.Attributes["Encrypt"];
                if (attr != null)
                {
                    m_nEncrypt = int.Parse(attr.Value);
                }

                attr = propertyNode.Attributes["PreviewExist"];
                if (attr != null)
                {
                    m_nPreviewExist = int.Parse(attr.Value);
                }

                // TimeStamp is required; it feeds both the INI CreateTime line and the extraction
                // password.
                m_strTimeStamp = propertyNode.Attributes["TimeStamp"].Value;

                // Child elements are named Num1, Num2 and so on up to FileNum; a missing one is
                // skipped, not treated as an error.
                for (int i = 0; i < m_nFileNum; i++)
                {
                    string nodeName = string.Format("Num{0}", i + 1);
                    XmlNode FileNode = propertyNode.SelectSingleNode(nodeName);
                    XmlNode node = null;

                    char[] delimiterChars = { ' ' }; // 字符串分隔符用空格
                    if (FileNode != null)
                    {
                        InxSplitFile splitFile = new InxSplitFile();
                        
                        // Unlike a missing NumN element, a missing Name or PageNum element throws
                        // and fails the whole load.
                        node = FileNode.SelectSingleNode("Name");
                        splitFile.m_strFileName = node.InnerText;

                        node = FileNode.SelectSingleNode("PageNum");
                        splitFile.m_nPageNum = int.Parse(node.InnerText);

                        node = FileNode.SelectSingleNode("PageRange");
                        // PageRange holds two space-separated page numbers of the whole document,
                        // e.g. "11 20" gives pages 11 to 20. Repeated spaces are ignored, and any
                        // other token count drops this entry silently.
                        string[] myArr = node.InnerText.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        if (myArr.Length == 2)
                        {
                            splitFile.m_nFromPage = int.Parse(myArr[0]);
                            splitFile.m_nToPage = int.Parse(myArr[1]);
                            m_strSplitFileList.Add(splitFile);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Splits the index path at the last backslash or slash, e.g. D:\jobs\J42\out.inx gives
        /// Name=out.inx and Relativepath=J42, the immediate parent folder only; a path with no
        /// separator makes Substring(0, -1) throw.
        /// </summary>
        public String ToIniString()
        {
            StringBuilder iniSB = new StringBuilder();

            int pos = m_strInxXml.LastIndexOfAny(new[] { '\\', '/' });
            string strInxName = m_strInxXml.Substring(pos + 1);
            string strInxPath = m_strInxXml.Substring(0, pos);
            pos = strInxPath.LastIndexOfAny(new[] { '\\', '/' });
            strInxPath = strInxPath.Substring(pos + 1);

            iniSB.Append(string.Format("Name={0}\n", strInxName));
            iniSB.Append(string.Format("Relativepath={0}\n", strInxPath));

            iniSB.Append(string.Format("FileNum={0}\n", m_nFileNum));
            iniSB.Append(string.Format("TotalPage={0}\n", m_nTotalPage));
            iniSB.Append(string.Format("PageSize={0}\n", m_strPageSize));
            iniSB.Append(string.Format("BaseTemplatePage={0}\n", m_nBaseTemplatePage));
            iniSB.Append(string.Format("FormReuseType={0}\n", m_nFormReuseType));
            iniSB.Append(string.Format("EncryptType={0}\n", m_nEncrypt));
            iniSB.Append(string.Format("PreviewExist={0}\n", m_nPreviewExist));
            iniSB.Append(string.Format("CreateTime={0}\n", m_strTimeStamp));

            // Split entries are numbered from 0 here (File0_...) although the XML names them from
            // Num1, and the numbering has no gaps even when entries were skipped.
            int i = 0;
            foreach (InxSplitFile splitFile in m_strSplitFileList)
            {
                iniSB.Append(string.Format("File{0}_Name={1}\n", i, splitFile.m_strFileName));
                iniSB.Append(string.Format("File{0}_PageNum={1}\n", i, splitFile.m_nPageNum));
                iniSB.Append(string.Format("File{0}_FromPage={1}\n", i, splitFile.m_nFromPage));
                iniSB.Append(string.Format("File{0}_ToPage={1}\n", i, splitFile.m_nToPage));
                i++;
            }

            return iniSB.ToString();
        }
    }

    /// <summary>
    /// Static helpers that locate and load index files and build extraction requests from them.
    /// </summary>
    public class EPXOper
    {
        /// <summary>
        /// Searches only the immediate subdirectories of the given path, not the path itself or
        /// deeper levels, and returns each index file there that loads; files that fail to load are
        /// dropped without notice.
        /// </summary>
        public static List<InxImp> GetInxFileList(string strInxPath)
        {
            string epxPath = strInxPath;
            List<InxImp> inxlist = new List<InxImp>();

            string[] list = Directory.GetDirectories(epxPath);
            if (list.Length > 0)
            {
                foreach (string direc in list)
                {
                    string[] files = Directory.GetFiles(direc, "*.inx");
                    if (files.Length > 0)
                    {
                        foreach (string f in files)
                        {
                            int pos = f.LastIndexOf(".");
                            string postFix = f.Substring(pos + 1);
                            // Rechecks the extension case-insensitively, because a three-letter
                            // pattern such as *.inx also matches longer extensions such as .inxb.
                            if (String.Compare(postFix, "INX", true) == 0)
                            {
                                InxImp inxImp = new InxImp();
                                if (inxImp.Load(f))
                                {
                                    inxlist.Add(inxImp);
                                }
                            }
                        }
                    }
                }
            }

            return inxlist;
        }

        /// <summary>
        /// Returns null, not a partly loaded object, when Load fails.
        /// </summary>
        public static InxImp GetInxFile(string strInxPath)
        {
            InxImp inxImp = new InxImp();
            if (inxImp.Load(strInxPath))
            {
                return inxImp;
            }

            return null;
        }

        /// <summary>
        /// Returns the serialized action XML, or an empty string when the range touches no split
        /// file. strDstFilePath is joined to the file name with a backslash, and strExtractName
        /// receives the output PDF name.
        /// </summary>
        public static string GetExtractActionXml(InxImp inxImp, string strDstFilePath, int nStartPage, int nEndPage, int strDongleID, ref string strExtractName)
        {
            string strActionXml = "";    
            string strSqlPath = inxImp.JobPath;
            string strFileName = inxImp.InxXml;

            // The extract name is the index base name plus the range and the local time, e.g.
            // out.inx with pages 5-12 gives out_(5-12)_ followed by yyyy-MM-dd HH-mm-ss and .pdf;
            // the index path must contain a dot.
            strFileName = strFileName.Substring(0, strFileName.LastIndexOf('.'));
            int nIndex = strFileName.LastIndexOf('\\');
            strFileName = strFileName.Substring(nIndex + 1);
            strExtractName = strFileName;

            strExtractName += string.Format("_({0}-{1})_", nStartPage, nEndPage);

            strExtractName += DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
            strExtractName += ".pdf";
            string strDstFile = strDstFilePath + @"\" + strExtractName;

            List<InxSplitFile> SplitFileList = new List<InxSplitFile>();
            bool bSetStart = false;

            // Maps the global range to per-file local page ranges and relies on the split files
            // being in ascending page order. With A 1-10, B 11-20, C 21-30 and pages 5-25, A gives
            // 5-10, B gives 1-10 and C gives 1-5, and the loop stops at C because page 25 lies
            // within it.
            foreach (InxSplitFile splitFile in inxImp.SplitFileList)
            {
                if (!bSetStart)
                {
                    // Files that end before the start page are skipped; if every file does, the
                    // list stays empty and the method returns an empty string.
                    if (nStartPage > splitFile.m_nToPage)
                    {
                        continue;
                    }
                    else
                    {
                        bSetStart = true;
                        InxSplitFile newSplitFile = new InxSplitFile();
                        newSplitFile.m_strFileName = splitFile.m_strFileName;
                        // Converts to a page within this file, e.g. start page 15 in a file
                        // covering 11-20 becomes local page 5.
                        newSplitFile.m_nFromPage = nStartPage - splitFile.m_nFromPage + 1;

                        if (nEndPage > splitFile.m_nToPage)
                        {
                            newSplitFile.m_nToPage = splitFile.m_nToPage - splitFile.m_nFromPage + 1;
                            SplitFileList.Add(newSplitFile);
                            continue;
                        }
                        else
                        {
                            // The range ends within this file, so later files are not visited,
                            // e.g. pages 5-8 with A 1-10 give only A 5-8.
                            newSplitFile.m_nToPage = nEndPage - splitFile.m_nFromPage + 1;
                            SplitFileList.Add(newSplitFile);
                            break;
                        }
                    }
                }
                else
                {
                    // Each file after the first is used from its page 1 up to its own end or the
                    // end page, whichever comes first.
                    InxSplitFile newSplitFile = new InxSplitFile();
                    newSplitFile.m_strFileName = splitFile.m_strFileName;
                    newSplitFile.m_nFromPage = 1;

                    if (nEndPage > splitFile.m_nToPage)
                    {
                        newSplitFile.m_nToPage = splitFile.m_nToPage - splitFile.m_nFromPage + 1;
                        SplitFileList.Add(newSplitFile);
                    }
                    else
                    {
                        newSplitFile.m_nToPage = nEndPage - splitFile.m_nFromPage + 1;
                        SplitFileList.Add(newSplitFile);
                        break;
                    }
                }
            }

            if (SplitFileList.Count == 0)
            {
                return "";
            }

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml("<Extract_PDF></Extract_PDF>");
            xDoc.PreserveWhitespace = true;
            XmlElement xElem = xDoc.DocumentElement;

            // Every destination attribute except path has the same fixed value on each call.
            XmlElement dstFileElem = xDoc.CreateElement("DstFile");
            dstFileElem.SetAttribute("path", strDstFile);
            dstFileElem.SetAttribute("password", "");
            dstFileElem.SetAttribute("preview", "1");
            dstFileElem.SetAttribute("stringmark", "Preview");
            dstFileElem.SetAttribute("rotate", "30");
            dstFileElem.SetAttribute("fontname", "Arial");  
   
            // The freshly loaded root has no children, so its FirstChild is null and InsertAfter
            // places DstFile at the start.
            xElem.InsertAfter(dstFileElem, xElem.FirstChild);

            XmlElement srcFileElem = xDoc.CreateElement("SrcFile");
            srcFileElem.SetAttribute("rangetype", "0");

            // The source password is the decimal GetHashCode of the time stamp, a space and the
            // ID, e.g. stamp T with ID 7 hashes the text "T 7".
            string strPassword = inxImp.TimeStamp;
            strPassword += " " + strDongleID;
            strPassword = GetHashCode(strPassword).ToString();
            srcFileElem.SetAttribute("password", strPassword);


            XmlElement fileNameElem = xDoc.CreateElement("FileName");

            int nCount = 0;
            foreach (InxSplitFile splitFile in SplitFileList)
            {
                // The first FileName goes at the start of SrcFile and each later one right after
                // the previous one, so the elements keep the order of SplitFileList.
                if (nCount == 0)
                {
                    // With PreviewExist 1 the source files are read from the job's Preview
                    // subfolder instead of the job folder itself.
                    if (inxImp.PreviewExist == 1)
                    {
                        fileNameElem.SetAttribute("path", strSqlPath + @"\Preview\" +  splitFile.m_strFileName);
                    }
                    else
                    {
                        fileNameElem.SetAttribute("path", strSqlPath + @"\" + splitFile.m_strFileName);
                    }
                    fileNameElem.SetAttribute("pagerange", string.Format("{0}-{1}", splitFile.m_nFromPage, splitFile.m_nToPage));

                    srcFileElem.InsertAfter(fileNameElem, srcFileElem.FirstChild);
                }
                else
                {
                    XmlElement tempElem = fileNameElem;
                    fileNameElem = xDoc.CreateElement("FileName");
                    if (inxImp.PreviewExist == 1)
                    {
                        fileNameElem.SetAttribute("path", strSqlPath + @"\Preview\" + splitFile.m_strFileName);
                    }
                    else
                    {
                        fileNameElem.SetAttribute("path", strSqlPath + @"\" + splitFile.m_strFileName);
                    }
                    fileNameElem.SetAttribute("pagerange", string.Format("{0}-{1}", splitFile.m_nFromPage, splitFile.m_nToPage));

                    srcFileElem.InsertAfter(fileNameElem, tempElem);
                }
                nCount++;
            }

            // Places SrcFile after DstFile, so the root holds DstFile and then SrcFile, with the
            // FileName elements inside SrcFile.
            xElem.InsertAfter(srcFileElem, dstFileElem);

            strActionXml = xDoc.InnerXml;   //文件名、密码和起始页码全部已设置
            return strActionXml;
        }

        /// <summary>
        /// Polynomial string hash: for each character h = 31 * h + its code, in unsigned 32-bit
        /// arithmetic that wraps modulo 2^32 in the default unchecked context, e.g. "ab" gives 97,
        /// then 31 * 97 + 98 = 3105.
        /// </summary>
        private static uint GetHashCode(string strValue)
        {
            uint h = 0;
            
            int off = 0;
            int len = strValue.Length;
 
            for (int i = 0; i < len; i++)
            {
                h = 31 * h + strValue[off++];
            }
            return h;
        }
    }
}
