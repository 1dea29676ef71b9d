/*
 * Serves two HTTP actions that start and then poll a background zip job. For act=genreport it
 * derives the zip path under the registry job path, deletes the shared clientZipStatus.xml, and
 * runs GetZipService asynchronously through the AsynZipService delegate, with ZipComplete ending
 * that call. For act=status it looks up the caller's procid entry in clientZipStatus.xml and
 * answers 1 (pending or unknown), 0 plus the zip path (success), or 2 plus the path (failure).
 * GetZipService writes a failure entry itself when the service call throws, and any exception in
 * Page_Load turns the whole reply into -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Beldevo.Brabetra.Client.Contract;
using Microsoft.Win32;
using System.Runtime.Remoting.Messaging;
using System.Web.UI;

namespace Beldevo.Brabetra.Client
{
public class feedback : System.Web.UI.Page
{
    /// <summary>
    /// These are set only by genreport from the request, and jobid is always 10 there.
    /// </summary>
    private int procid;
    private int progressid;
    private int resin;
    private int jobid;

    // Zip文件路径及文件名
    string pathName = string.Empty;
    /// <summary>
    /// Its signature matches GetZipService, so that method can be started with BeginInvoke and
    /// finished with EndInvoke in ZipComplete.
    /// </summary>
    public delegate bool AsynZipService(object obj);

    /// <summary>
    /// Reads JobPath under HKLM\SOFTWARE\Beldevo\Elecroc; a missing key or value throws, which
    /// Page_Load turns into the "-1" reply.
    /// </summary>
    private string GetJobPath()
    {
        RegistryKey reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Beldevo\\Elecroc");
        String jobPathPre = reg.GetValue("JobPath").ToString();
        return jobPathPre;
    }
    private void Page_Load(object sender, EventArgs e)
    {
        String act = Request.Params.Get("act");
        // With no act parameter the page returns without writing a status line.
        if (act == null)
        {
            return;
        }

        // Every reply starts with a status line; on an exception the content is cleared and
        // replaced by "-1".
        Response.Write("0" + "\n");

        try
        {
            if (act == "genreport")
            {
                // A missing or non-numeric parameter makes Int32.Parse throw, so the reply becomes
                // -1.
                procid = Int32.Parse(Request.Params.Get("procid"));
                progressid = Int32.Parse(Request.Params.Get("progressid"));
                resin = Int32.Parse(Request.Params.Get("resin"));
                jobid = 10;

                pathName = GetJobPath();
                if (!Directory.Exists(pathName + "\\Issues\\"))
                {
                    Directory.CreateDirectory(pathName + "\\Issues\\");
                }
                // Example: job path C:\Jobs and procid 42 give C:\Jobs\Issues\42.zip, the same
                // name the status action rebuilds from procid.
                pathName = pathName + "\\Issues\\" + procid.ToString() + ".zip";

                // Deleting the file removes the entry of every procid, so status polls answer 1
                // until a file holding their entry is written again.
                String pathNameTxt = GetJobPath() + "\\clientZipStatus.xml";
                if (File.Exists(pathNameTxt))
                {
                    File.Delete(pathNameTxt);
                }

                ClientInfo cli = new ClientInfo(progressid, procid, jobid, resin, pathName);

                // BeginInvoke runs GetZipService on a thread-pool thread and returns at once, so
                // the genreport reply is 0 then 0, sent before the zip exists.
                AsynZipService azs = new AsynZipService(GetZipService);
                azs.BeginInvoke(cli, new AsyncCallback(ZipComplete), null);
                Response.Write("0" + "\n");
            }
            else if (act == "status")
            {
                String clientPath = GetJobPath();
                int clientid = Int32.Parse(Request.Params.Get("procid"));
                String zipFileName = clientPath + "\\Issues\\" + clientid.ToString() + ".zip";

                // 存放客户端批量生成的状态
                clientPath = clientPath + "\\clientZipStatus.xml";
                if (File.Exists(clientPath))
                {
                    List<string> pathList = new List<string>();
                    // Null means there is no entry for this procid, or the entry found does not
                    // have exactly three attributes.
                    pathList = GetClientZipStatusFromXML(clientid, clientPath);
                    if (pathList == null)
                    {
                        Response.Write("1" + "\n");
                    }
                    else
                    {
                        // Positions, not names, are read: index 2 is the third attribute
                        // (complete) and index 1 the second (result). Convert.ToBoolean accepts
                        // True/False in any case and throws on other text. Example: id=42
                        // result=False complete=True gives 2 and the zip path.
                        bool bZipComplete = Convert.ToBoolean(pathList[2]);

                        if (bZipComplete)
                        {
                            bool bResult = Convert.ToBoolean(pathList[1]);
                            if (bResult == true)
                            {
                                // 生成成功.
                                Response.Write("0" + "\n");
                                Response.Write(zipFileName + "\n");
                            }
                            else
                            {
                                // 生成失败.
                                Response.Write("2" + "\n");
                                Response.Write(zipFileName + "\n");
                            }
                        }
                        else
                        {
                            Response.Write("1" + "\n");
                        }
                    }
                }
                else
                {
                    // 批量生成进行中，或者找不到文件
                    Response.Write("1" + "\n");
                }
            }
            else
            {
                throw new Exception("Invalid Action Argument");
            }
        }
        catch (Exception ex)
        {
            // ClearContent drops the 0 already buffered, so the error reply is just -1.
            Response.ClearContent();
            Response.Output.WriteLine("-1");
            System.Diagnostics.Trace.TraceError(ex.ToString());
        }
        finally
        {
            Response.Flush();
        }
    }

    /// <summary>
    /// EndInvoke pairs with the BeginInvoke in Page_Load and would rethrow an exception from
    /// GetZipService; its bool result is dropped.
    /// </summary>
    public void ZipComplete(IAsyncResult ir)
    {
        AsyncResult ar = (AsyncResult)ir;
        AsynZipService ts = (AsynZipService)ar.AsyncDelegate;
        ts.EndInvoke(ir);
    }

    /// <summary>
    /// Scans the root's children in document order and returns the first whose first attribute
    /// equals clientid as text, as [first, second, third] attribute values. It returns null if the
    /// file is missing, no child matches, or the match has other than three attributes. A child
    /// with no attributes throws.
    /// </summary>
    public List<String> GetClientZipStatusFromXML(int clientid, String strPath)
    {
        if (File.Exists(strPath))
        {
            List<string> pathList = new List<string>();
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities are not fetched while loading.
            doc.XmlResolver = null;
            doc.Load(strPath);
            XmlNode root = doc.DocumentElement;
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                XmlNode cli = root.ChildNodes[i];
                string id = cli.Attributes[0].Value;
                if (clientid.ToString() == id)
                {
                    if (cli.Attributes.Count != 3)
                    {
                        return null;
                    }
                    pathList.Add(cli.Attributes[0].Value);
                    pathList.Add(cli.Attributes[1].Value);
                    pathList.Add(cli.Attributes[2].Value);
                    return pathList;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Sets or replaces a ZipOK attribute on every child whose first attribute equals id, then
    /// saves, so changed entries hold four attributes. Any exception, such as a missing file or bad
    /// XML, is swallowed and leaves the file unchanged.
    /// </summary>
    public void SaveToXML(int id, bool val)
    {
        String pathName = GetJobPath();

        pathName += "\\clientZipStatus.xml";

        try
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(pathName);
            XmlNode root = doc.DocumentElement;
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                XmlNode cli = root.ChildNodes[i];
                string nodeid = cli.Attributes[0].Value;
                if (id.ToString() == nodeid)
                {
                    XmlNode att = doc.CreateNode(XmlNodeType.Attribute, "ZipOK", null);
                    att.Value = val.ToString();
                    cli.Attributes.SetNamedItem(att);
                }
            }
            doc.Save(pathName);
        }
        catch (Exception ex)
        {
            string strMsg = ex.Message;
        }
    }
    /// <summary>
    /// 批量生成客户端数据（Zip格式）
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    private bool GetZipService(object obj)
    {
        // An argument that is not a ClientInfo returns false and writes no status.
        if (obj is ClientInfo)
        {
            ClientInfo cli = (ClientInfo)obj;

            try
            {
                // using disposes the service client after the request, also when the request
                // throws.
                using (ElecrocClientClient client = new ElecrocClientClient())
                {
                    // nodeid is always 0 when the five-argument constructor built cli.
                    RetZipRequest ret = client.Request<RetZipRequest>(new ZipRequest()
                                        {
                                            NodeID = cli.nodeid,
                                            ProcID = cli.processid,
                                            JobID = cli.jobid,
                                            ResIn = cli.resin,
                                            PathName = cli.strPath
                                        });
                    // This value only reaches ZipComplete, where it is dropped; this method writes
                    // no status entry when the call returns normally.
                    return ret.ZipOk;
                }
            }
            catch (Exception ex)
            {
                String strMsg = ex.Message;
                // The server recorded no outcome: record the failure, so that the status polls
                // answer it instead of "in progress".
                try
                {
                    // If the file is missing, a root named Clients is created. The entry id is
                    // processid, which is the procid the status action looks up.
                    String statusFile = GetJobPath() + "\\clientZipStatus.xml";
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    if (File.Exists(statusFile))
                        doc.Load(statusFile);
                    else
                        doc.AppendChild(doc.CreateElement("Clients"));
                    XmlElement entry = doc.CreateElement("Client");
                    entry.SetAttribute("id", cli.processid.ToString());
                    entry.SetAttribute("result", false.ToString());
                    entry.SetAttribute("complete", true.ToString());
                    // PrependChild puts the newest entry first, so the first-match lookup finds it
                    // ahead of older entries with the same id.
                    doc.DocumentElement.PrependChild(entry);
                    doc.Save(statusFile);
                }
                catch (Exception)
                {
                }
            }
        }
        return false;
    }
}
}
