/*
 * Stores preference trees as XML files and serves them to clients through a single HTTP handler,
 * with the "act" parameter picking the operation. The target file depends on the username and
 * jobID parameters. It is loaded once into a static cache keyed by file path, and every later
 * request works on that same in-memory XmlDocument. Each operation takes a lock on the document;
 * those that change it then write the whole document back to its file. Inside a file,
 * preferences/root holds nested node elements named by their "name" attribute, and each node's map
 * holds entry elements with key and value attributes. A nodepath such as "/a/b" walks those nested
 * nodes. Successful commands start their reply with "0", except loadnode and loadtree, which
 * return XML; errors reply with "-1", the message and the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace elecroc
{
    /// <summary>
    /// Summary description for Preferences
    /// </summary>
    public class Preferences : IHttpHandler
    {
        /// <summary>
        /// 写入时只需要使用UTF-8编码就可以了。
        /// </summary>
        private static XmlWriterSettings XML_WRITER_SETTING;

        /// <summary>
        /// 读取时需使用指定的安全功能
        /// </summary>
        private static XmlReaderSettings XML_READER_SETTING;

        /// <summary>
        /// Installation directory plus "\SERVER"; the root for system and per-user preference files
        /// outside any job.
        /// </summary>
        private static String serverPath = null;
        /// <summary>
        /// Installation directory plus "\Jobs"; each job has a subfolder named by its ID in eight
        /// hex digits.
        /// </summary>
        private static String jobPath = null;
        /// <summary>
        /// One document per file path, shared by all requests. Nothing in this class removes
        /// entries, so edits made to a file by anything else are not seen once it is cached.
        /// </summary>
        private static readonly IDictionary<String, XmlDocument> prefCache = new Dictionary<String,XmlDocument>();

        /// <summary>
        /// Runs once, before the handler is first used. The registry key must exist, otherwise
        /// localKey is null and initialization of the type fails.
        /// </summary>
        static Preferences()
        {
            XML_WRITER_SETTING = new XmlWriterSettings();
            XML_WRITER_SETTING.Encoding = System.Text.Encoding.UTF8;
            XML_WRITER_SETTING.OmitXmlDeclaration = false;
            XML_WRITER_SETTING.Indent = true;
            
            XML_READER_SETTING = new XmlReaderSettings();
            XML_READER_SETTING.ValidationType = ValidationType.None;

            //禁止DTD声明
            XML_READER_SETTING.ProhibitDtd = true;

            //读取远程注册表KEY
            RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Beldevo\Elecroc");
            String InstallDir = (String)localKey.GetValue("Server_SetupDir"); // Server端的安装路径,例如：c:\program files\literoc5.0
            localKey.Close();

            serverPath = InstallDir + @"\SERVER";
            jobPath = InstallDir + @"\Jobs";
        }

        public bool IsReusable
        {
            // Holds no per-request fields, so the same instance can serve many requests; shared
            // state lives in the static cache.
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            try
            {
                String command = request.Params.Get("act");
                
                if (command == "checknode")
                {
                    CheckNode(context);
                }
                else if (command == "listchildren")
                {
                    ListChildren(context);
                }
                else if (command == "flushnode")
                {
                    FlushNode(context);
                }
                else if (command == "removenode")
                {
                    RemoveNode(context);
                }
                else if (command == "loadnode")
                {
                    LoadNode(context);
                }
                else if (command == "loadtree")
                {
                    LoadTree(context);
                }
                else
                {
                    // Unknown or missing commands fall into the catch below and produce the "-1"
                    // error reply.
                    throw new Exception("Illegal Argument Exception");
                }
            }
            catch (Exception excp)
            {
                // Clearing removes any partial output such as an earlier "0", so an error reply
                // always starts with "-1".
                response.ClearContent();
                response.Output.WriteLine(-1);
                response.Output.WriteLine(excp.Message);
                response.Output.Write(excp.StackTrace);
            }
        }

        /// <summary>
        /// 装载节点
        /// </summary>
        /// <param name="context"></param>
        private void LoadNode(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            String prefFilePath = GetPreferenceFilePath(request);
            String nodePath = request.Params.Get("nodepath");

            XmlDocument prefXmlDoc = GetPreferenceDocument(prefFilePath);
            lock(prefXmlDoc)
            {
                XmlElement nodeElem = FindNodeElement(prefXmlDoc, nodePath);

                // A missing node is not an error; the client simply receives an empty properties
                // element.
                XmlNodeList entryList = nodeElem == null ? null : nodeElem.SelectNodes("map/entry");
                XmlDocument clientPrefXmlDoc = new XmlDocument();
                // Converts each stored entry from attribute form, key="k" value="v", into the
                // client form <entry key="k">v</entry> under a properties root.
                XmlNode clientPropertiesElem = clientPrefXmlDoc.AppendChild(clientPrefXmlDoc.CreateElement("properties"));
                if (entryList != null)
                {
                    foreach (XmlElement entry in entryList)
                    {
                        XmlElement clientEntry = clientPrefXmlDoc.CreateElement("entry");
                        clientEntry.SetAttribute("key", entry.GetAttribute("key"));
                        clientEntry.InnerText = entry.GetAttribute("value");
                        clientPropertiesElem.AppendChild(clientEntry);
                    }
                }

                // Writes XML straight to the response stream with UTF-8 and a declaration, so no
                // "0" status line precedes it.
                XmlWriter xmlWriter = XmlWriter.Create(response.OutputStream, XML_WRITER_SETTING);
                clientPrefXmlDoc.Save(xmlWriter);
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// 装载树
        /// </summary>
        /// <param name="context"></param>
        private void LoadTree(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            String prefFilePath = GetPreferenceFilePath(request);

            XmlDocument prefXmlDoc = GetPreferenceDocument(prefFilePath);
            lock (prefXmlDoc)
            {
                XmlWriter xmlWriter = XmlWriter.Create(response.OutputStream, XML_WRITER_SETTING);
                // Sends the whole cached document as it is, including the preferences and root
                // elements.
                prefXmlDoc.Save(xmlWriter);
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// 移除指定节点
        /// </summary>
        /// <param name="context"></param>
        private void RemoveNode(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            String prefFilePath = GetPreferenceFilePath(request);
            String nodePath = request.Params.Get("nodepath");

            XmlDocument prefXmlDoc = GetPreferenceDocument(prefFilePath);
            lock (prefXmlDoc)
            {
                XmlElement nodeElem = FindNodeElement(prefXmlDoc, nodePath);
                if (nodeElem != null)
                {
                    // Removes the node together with its whole subtree and map, then saves the
                    // file. When the path is not found nothing is saved, but the reply is still
                    // "0".
                    nodeElem.ParentNode.RemoveChild(nodeElem);

                    XmlWriter xmlWriter = XmlWriter.Create(prefFilePath, XML_WRITER_SETTING);
                    prefXmlDoc.Save(xmlWriter);
                    xmlWriter.Close();
                }

                response.Output.WriteLine("0");
            }
        }

        /// <summary>
        /// 刷新节点
        /// </summary>
        /// <param name="context"></param>
        private void FlushNode(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            String prefFilePath = GetPreferenceFilePath(request);
            String nodePath = request.Params.Get("nodepath");

            XmlDocument changeXmlDoc = new XmlDocument();
            // The body is parsed with DTDs prohibited; its document element's children are the
            // change commands applied in document order.
            XmlReader xmlReader = XmlReader.Create(request.InputStream, XML_READER_SETTING);
            changeXmlDoc.Load(xmlReader);
            XmlNodeList childNodes = changeXmlDoc.DocumentElement.ChildNodes;

            XmlDocument prefXmlDoc = GetPreferenceDocument(prefFilePath);
            lock (prefXmlDoc)
            {
                XmlElement nodeElem = FindNodeElement(prefXmlDoc, nodePath);
                if (nodeElem == null)
                {
                    // Missing nodes along the path are created, so a flush to a new path builds
                    // the chain of nodes first.
                    nodeElem = CreateNodeElement(prefXmlDoc, nodePath);
                }

                XmlElement mapElem = (XmlElement)nodeElem.SelectSingleNode("map");
                if (mapElem == null)
                {
                    // Prepended so that map stays ahead of the node's child node elements.
                    mapElem = (XmlElement)nodeElem.PrependChild(prefXmlDoc.CreateElement("map"));
                }
                foreach (XmlElement changeElem in childNodes)
                {
                    switch (changeElem.Name)
                    {
                        case "Put":
                            String putKey = changeElem.GetAttribute("Key");
                            String putValue = changeElem.GetAttribute("Value");

                            // Put is an upsert: an entry with the same key gets its value
                            // overwritten, so keys stay unique within a map.
                            XmlElement leafElem = (XmlElement)mapElem.SelectSingleNode("entry[@key=" + XPathLiteral(putKey) + "]");
                            if (leafElem == null)
                            {
                                leafElem = prefXmlDoc.CreateElement("entry");
                                mapElem.AppendChild(leafElem);
                            }

                            leafElem.SetAttribute("key", putKey);
                            leafElem.SetAttribute("value", putValue);

                            break;
                        case "Remove":
                            String removeKey = changeElem.GetAttribute("Key");
                            // Removing a key that is absent is silently ignored.
                            XmlElement entryElem = (XmlElement)mapElem.SelectSingleNode("entry[@key=" + XPathLiteral(removeKey) + "]");

                            if (entryElem != null)
                            {
                                mapElem.RemoveChild(entryElem);
                            }
                            break;
                        case "CreateNode":
                            // Accepted but does nothing beyond what already happened above, since
                            // the node was created before the loop if it was missing; unknown
                            // command names are skipped too.
                            break;
                    }
                }

                // The whole document is rewritten to the file after all changes are applied, while
                // the lock is still held, so concurrent flushes to the same file cannot
                // interleave.
                XmlWriter xmlWriter = XmlWriter.Create(prefFilePath, XML_WRITER_SETTING);
                prefXmlDoc.Save(xmlWriter);
                xmlWriter.Close();

                response.Output.WriteLine("0");
            }
        }

        /// <summary>
        /// 创建节点
        /// </summary>
        /// <param name="prefXmlDoc"></param>
        /// <param name="nodePath"></param>
        /// <returns></returns>
        private XmlElement CreateNodeElement(XmlDocument prefXmlDoc, String nodePath)
        {
            if (nodePath == "/")
            {
                XmlElement rootElem = (XmlElement)prefXmlDoc.DocumentElement.SelectSingleNode("root");
                if (rootElem == null)
                {
                    prefXmlDoc.AppendChild(prefXmlDoc.CreateElement("root"));
                }
            }

            // For "/a/b" Split gives {"", "a", "b"}; starting at index 1 skips the empty piece
            // before the leading slash.
            String[] subPath = nodePath.Split('/');
            XmlElement beforeElem = (XmlElement)prefXmlDoc.DocumentElement.SelectSingleNode("root");

            for (int i = 1; i < subPath.Length; i++)
            {
                String p = subPath[i];

                // Each step reuses an existing child with that name or appends a new one with an
                // empty map. For "/a/b" this yields root/node[a]/node[b] and returns node b.
                XmlElement nodeElem = (XmlElement)beforeElem.SelectSingleNode("node[@name=" + XPathLiteral(p) + "]");
                if (nodeElem == null)
                {
                    nodeElem = prefXmlDoc.CreateElement("node");
                    nodeElem.SetAttribute("name", p);
                    nodeElem.AppendChild(prefXmlDoc.CreateElement("map"));
                    beforeElem.AppendChild(nodeElem);
                }

                beforeElem = nodeElem;
            }

            return beforeElem;
        }

        /// <summary>
        /// 列表子目录
        /// </summary>
        /// <param name="context"></param>
        private void ListChildren(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            String prefFilePath = GetPreferenceFilePath(request);
            String nodePath = request.Params.Get("nodepath");

            XmlDocument prefXmlDoc = GetPreferenceDocument(prefFilePath);
            lock (prefXmlDoc)
            {
                XmlElement nodeElem = FindNodeElement(prefXmlDoc, nodePath);

                // The reply is "0" followed by one child node name per line; an unknown path gives
                // just "0".
                response.Output.WriteLine("0");
                if (nodeElem != null)
                {
                    XmlNodeList nodeList = nodeElem.SelectNodes("node");
                    foreach (XmlElement elem in nodeList)
                    {
                        response.Output.WriteLine(elem.GetAttribute("name"));
                    }
                }
            }
        }

        /// <summary>
        /// 检查路径节点是否存在
        /// </summary>
        /// <param name="context"></param>
        private void CheckNode(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            String prefFilePath = GetPreferenceFilePath(request);
            String nodePath = request.Params.Get("nodepath");

            XmlDocument prefXmlDoc = GetPreferenceDocument(prefFilePath);
            lock (prefXmlDoc)
            {
                XmlElement nodeElem = FindNodeElement(prefXmlDoc, nodePath);

                response.Output.WriteLine("0");
                // Existence is reported as the literal text "true" or "false" on the second line.
                response.Output.WriteLine(nodeElem == null ? "false" : "true");
            }
        }

        private String GetPreferenceFilePath(HttpRequest request)
        {
            String username = request.Params.Get("username");
            String szJobID= request.Params.Get("jobID");
            // Int32.Parse throws on a missing or non-numeric jobID, which ends the request with
            // the "-1" error reply.
            int nJobID = Int32.Parse(szJobID);

            // Rejecting characters that are invalid in file names keeps the username inside the
            // file name built below.
            if (username != null && username.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new Exception("Illegal Argument Exception");
            }

            // An empty username together with jobID -1 selects the shared server file, and a
            // non-empty username selects a per-user file. Any other jobID selects a file in that
            // job's folder.
            if (username == "" && nJobID == -1)
            {
                return serverPath + @"\Sysdata\config\Preferences.xml";
            }
            else if (username != "" && nJobID == -1)
            {
                return serverPath + @"\Sysdata\config\" + username + "_Preferences.xml";
            }
            else if (username == "" && nJobID != -1)
            {
                // Formatted as eight uppercase hex digits, so job 26 becomes folder "0000001A".
                String jobIdHex = String.Format("{0:X8}", nJobID);
                return jobPath + @"\" + jobIdHex + @"\Preferences.xml";
            }
            else
            {
                String jobIdHex = String.Format("{0:X8}", nJobID);
                return jobPath + @"\" + jobIdHex + @"\" + username + "_Preferences.xml";
            }
        }

        private XmlElement FindNodeElement(XmlDocument doc, String nodePath)
        {
            XmlElement rootElem = (XmlElement)doc.DocumentElement.SelectSingleNode("root");
            if (nodePath == "/")
            {
                return rootElem;
            }
            else
            {
                // Builds one relative XPath for the whole path: "/a/b" becomes
                // node[@name="a"]/node[@name="b"], evaluated from root.
                String[] subpath = nodePath.Split('/');

                StringBuilder xPath = new StringBuilder();
                for (int i = 1; i < subpath.Length; i++)
                {
                    String p = subpath[i];
                    xPath.Append("node[@name=").Append(XPathLiteral(p)).Append("]");
                    if (i != subpath.Length - 1)
                    {
                        xPath.Append('/');
                    }
                }

                XmlElement findNodeElem = (XmlElement)rootElem.SelectSingleNode(xPath.ToString());
                return findNodeElem;
            }
        }

        /// <summary>
        /// 生成XPath字符串字面量
        /// </summary>
        private static String XPathLiteral(String value)
        {
            // Chooses a quoting that XPath can parse. Text without double quotes is wrapped in
            // them, text that has double quotes but no single quotes is wrapped in single quotes,
            // and text with both is split by concat.
            if (value == null || value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            // Each double quote becomes a separate single-quoted piece: a"b'c becomes concat("a",
            // '"', "b'c").
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        private XmlDocument GetPreferenceDocument(String prefFilePath)
        {
            XmlDocument prefXmlDoc;

            // The cache lock covers both lookup and load, so two requests for the same path end up
            // with one shared document.
            lock (prefCache)
            {
                prefXmlDoc = prefCache.ContainsKey(prefFilePath) ? prefCache[prefFilePath] : null;
                if (prefXmlDoc == null)
                {
                    prefXmlDoc = new XmlDocument();
                    // No resolver is set, so loading the file does not fetch external resources.
                    prefXmlDoc.XmlResolver = null;

                    if (File.Exists(prefFilePath))
                    {
                        prefXmlDoc.Load(prefFilePath);
                    }
                    else
                    {
                        // A file that does not exist yet gets a skeleton with a system-type root
                        // in memory only; it is written to disk by the first flush or remove that
                        // saves.
                        XmlElement prefElem = (XmlElement)prefXmlDoc.AppendChild(prefXmlDoc.CreateElement("preferences"));
                        prefElem.SetAttribute("EXTERNAL_XML_VERSION", "1.0");

                        XmlElement rootElem = (XmlElement)prefElem.AppendChild(prefXmlDoc.CreateElement("root"));
                        rootElem.SetAttribute("type", "system");
                    }

                    prefCache[prefFilePath] = prefXmlDoc;
                }
            }

            return prefXmlDoc;
        }
    }
}
