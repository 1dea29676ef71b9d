/*
 * Serves one ASP.NET page whose "act" request parameter picks a handler that writes a plain-text
 * reply. Page_Load writes a "0" status line first; if any handler throws, the buffered output is
 * cleared and replaced by "-1" and the exception text. Handlers fetch JTP data through message
 * objects or direct database queries, list curve files from disk, or read screening-family XML.
 * The "listjtp" action can serve a JTP list cached in static fields, which every request shares
 * under updateLock. List replies use an INI-like layout of [JTP] and [JTPn] sections with
 * key=value lines.
 */
using System;
using System.Data;
using System.IO;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Client
{
    public class JTPProerty : System.Web.UI.Page
    {
        /// <summary>
        /// Minutes a cached JTP list stays current before GetJTPListEx fetches it again.
        /// </summary>
        public static string AspxName = "JtpProperty";
        /// <summary>
        /// 两次刷新时间间隔(分钟)
        /// </summary>
        private const int jptListUpdateTimeInterval = 2;

        /// <summary>
        /// Static, so the time of the last refresh and the cached array below are shared by all
        /// requests in the process, not kept per page.
        /// </summary>
        private static DateTime lastJptListUpdateTime = DateTime.Now;

        /// <summary>
        /// Starts empty so the first GetJTPListEx call always fetches; a fetch that returns an
        /// empty list forces another fetch on the next call.
        /// </summary>
        private static JTPClass[] jtps = new JTPClass[0];

        private bool bTrace;

        private bool bOptimizeEnable;

        /// <summary>
        /// Guards both the refresh check and the write-out of the cached list, so concurrent
        /// listjtp requests run one at a time.
        /// </summary>
        private static object updateLock = new object();

        private void Page_Load(object sender, System.EventArgs e)
        {
            // With no "act" parameter nothing is written, and the reply is empty.
            string act = Request.Params.Get("act");
            if (act == null)
            {
                return;
            }
            // Status line that clients read first; the catch below clears it when a handler fails.
            Response.Output.WriteLine("0");
            try
            {
                if (act == "get")
                {
                    LoadJTPProperties();
                }
                else
                {
                    if (act == "update")
                    {
                        UpdataJTPProperties();
                    }
                    else
                    {
                        if (act == "reloadCurveList")
                        {
                            ReloadCurveList();
                        }
                        else
                        {
                            if (act == "listjtp")
                            {
                                // Only this branch is timed, and it returns before the others so
                                // the trace covers just the list build.
                                DateTime start = DateTime.Now;
                                if (this.bOptimizeEnable)
                                {
                                    GetJTPListEx();
                                }
                                else
                                {
                                    GetJTPList();
                                }
                                if (this.bTrace)
                                {
                                    System.Diagnostics.Trace.WriteLine(string.Format("{0} jtpprooerty.aspx::GetJTPList (加载JTP列表) consume time : {1} ms", "[Elecroc_WebServer]", (DateTime.Now - start).TotalMilliseconds));
                                }
                                return;
                            }
                            else if (act == "savejtpblance")
                            {
                                // int.Parse throws on a missing or non-numeric value, and the
                                // catch turns that into the "-1" reply.
                                int useblance = int.Parse(Request.Params.Get("useblance"));
                                int blanceid = int.Parse(Request.Params.Get("blanceID"));
                                int jtpid = int.Parse(Request.Params.Get("jtpID"));
                                SaveJTPBlance(useblance, blanceid, jtpid);
                            }
                            else if (act == "loadjtpblance")
                            {
                                int jtpid = int.Parse(Request.Params.Get("jtpID"));
                                LoadJTPBlance(jtpid);
                            }
                            else if (act == "listbakjtp")
                            {
                                GetBakJTPList();
                            }
                            else if (act == "getCtpScreenFamily")
                            {
                                GetCtpScreenFamily();
                            }
                            else if (act == "getFam2ScreenFamily")
                            {
                                GetFam2ScreenFamily();
                            }
                            else
                            {
                                throw (new Exception("Illegal Argument Exception"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Drops everything buffered so far, including the "0" status line, so a failure
                // never shows a success status.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex.ToString());
            }
        }
        private void LoadJTPProperties()
        {
            // The reply is the Props string of the returned message, written after the status
            // line.
            int jtpid = int.Parse(Request.Params.Get("jtpID"));
            LoadJTPProps LoadJTPProsMsg = new LoadJTPProps();
            LoadJTPProsMsg.JTPID = jtpid;
            RetJTPProps LoadJTPPropsRetMsg = LoadJTPProsMsg.Request<RetJTPProps>();
            string text = LoadJTPPropsRetMsg.Props;
            Response.Output.Write(text);
        }
        private void UpdataJTPProperties()
        {
            int jtpid = int.Parse(Request.Params.Get("jtpID"));
            Response.Output.WriteLine("0");
            LoadJTPProps LoadJTPProsMsg = new LoadJTPProps();
            LoadJTPProsMsg.JTPID = jtpid;
            // Same request as LoadJTPProperties but flagged as an update; the reply carries the
            // returned props text.
            LoadJTPProsMsg.isUpdate = true;
            RetJTPProps LoadJTPPropsRetMsg = LoadJTPProsMsg.Request<RetJTPProps>();
            string text = LoadJTPPropsRetMsg.Props;
            Response.Output.Write(text);
        }
        private void ReloadCurveList()
        {
            int jtpid = int.Parse(Request.Params.Get("jtpID"));
            string colorMode = Request.Params.Get("colorMode");

            // Clears the "0" status line, so this reply starts directly with the [Calibration]
            // section.
            this.Response.ClearContent();
            // Calibration curves come from the folder for this JTP id; the press and tone sections
            // that follow use the fixed ids -3 and -2.
            string curveDir = Beldevo.Brabetra.Client.Common.CurveConst.GetCurvePath(jtpid, colorMode);
            writeIniInfo(curveDir, "Calibration", Response.Output);

            //压力曲线目录
            curveDir = Beldevo.Brabetra.Client.Common.CurveConst.GetCurvePath(-3, colorMode);
            writeIniInfo(curveDir, "Press", Response.Output);

            //网目调曲线
            curveDir = Beldevo.Brabetra.Client.Common.CurveConst.GetCurvePath(-2, colorMode);
            writeIniInfo(curveDir, "Tone", Response.Output);
        }
        /// <summary>
        /// Writes one INI section listing the .crv files in curveDir, numbered from 1. For example,
        /// two files give Curve1=a, Curve2=b, Count=2 and Path=curveDir.
        /// </summary>
        private void writeIniInfo(string curveDir, string section, TextWriter writer)
        {
            writer.WriteLine("[" + section + "]");
            int count = 1;
            if (!Directory.Exists(curveDir))
            {
                // A missing folder leaves only the section header and a NONE line, with no Count
                // or Path keys.
                Response.Output.WriteLine("NONE");
                return;
            }
            string[] s = Directory.GetFiles(curveDir, "*.crv");
            string curFileName;
            foreach (string path in s)
            {
                // Keeps the file name between the last backslash and the last dot, so
                // "C:\c\x\std.crv" becomes "std".
                curFileName = path.Substring(path.LastIndexOf("\\") + 1, path.LastIndexOf(".") - path.LastIndexOf("\\") - 1);
                writer.WriteLine("Curve" + count + "=" + curFileName);
                count++;
            }
            // count was advanced once past the last file, so subtracting 1 gives the number
            // written; with no files this is Count=0.
            writer.WriteLine("Count=" + (count - 1));
            writer.WriteLine("Path=" + curveDir);
        }
        /// <summary>
        /// Uncached path: it queries the JTP list on every call, and the local jtps hides the
        /// static cache.
        /// </summary>
        private void GetJTPList()
        {
            JTPList queryMsg = new JTPList();

            JTPClass[] jtps = queryMsg.List;

            TextWriter writer = Response.Output;

            writer.WriteLine("[JTP]");
            writer.WriteLine("Number=" + jtps.Length);
            for (int i = 0; i < jtps.Length; i++)
            {
                writer.WriteLine("[JTP" + i + "]");
                WriteJTPInfo(writer, jtps[i]);
            }
            writer.Flush();
            // Closing the response writer ends the output for this request.
            writer.Close();
        }
        private void GetJTPListEx()
        {
            DateTime currentTime = DateTime.Now;
            lock (updateLock)
            {
                // Refreshes when the cache is empty or at least two minutes old. For example, if
                // the last refresh was at 10:00, a call at 10:01 reuses the list and a call at
                // 10:02 fetches again.
                if (JTPProerty.jtps.Length == 0 || (currentTime - lastJptListUpdateTime).TotalMinutes >= JTPProerty.jptListUpdateTimeInterval)
                {
                    // The timestamp is taken before the fetch, so the next interval is measured
                    // from the start of this request.
                    JTPProerty.lastJptListUpdateTime = currentTime;
                    JTPList queryMsg = new JTPList();
                    JTPProerty.jtps = queryMsg.List;
                }
                // The write-out stays inside the lock, so no other request can swap the array
                // while it is being listed.
                TextWriter writer = Response.Output;

                writer.WriteLine("[JTP]");
                writer.WriteLine("Number=" + JTPProerty.jtps.Length);
                for (int i = 0; i < JTPProerty.jtps.Length; i++)
                {
                    writer.WriteLine("[JTP" + i + "]");
                    WriteJTPInfo(writer, JTPProerty.jtps[i]);
                }
                writer.Flush();
                writer.Close();
            }
        }
        private void SaveJTPBlance(int useblance, int blanceid, int jtpID)
        {
            // Values are concatenated into the SQL text; they are ints already parsed in
            // Page_Load.
            string sql = "update JTPs set usebalance=" + useblance + ",BalanceID =" + blanceid + " where jtpid=" + jtpID;
            AccessDB pieAccess = AccessDB.CreateInstance();
            int iCount = pieAccess.Execute(sql);
            // A second "0" line is written only when Execute does not return -1; otherwise the
            // reply is only the leading status line.
            if (iCount != -1)
            {
                Response.Output.WriteLine("0");
            }
        }
        private void LoadJTPBlance(int jtpID)
        {
            string sql;
            string useblance, blanceid;
            AccessDB pieAccess = AccessDB.CreateInstance();
            DataSet dataSet = new DataSet();
            // Each matching row produces one "usebalance#BalanceID" line; a JTP id that matches no
            // row adds nothing after the status line.
            sql = "select usebalance, BalanceID from JTPs where jtpid=" + jtpID;
            pieAccess.FillDataSet(dataSet, "jtps", sql);

            DataTable dtJtp = dataSet.Tables[0];
            foreach (DataRow dr in dtJtp.Rows)
            {
                useblance = dr["usebalance"].ToString();
                blanceid = dr["BalanceID"].ToString();
                Response.Output.WriteLine(useblance + "#" + blanceid);
            }
        }
        private void GetBakJTPList()
        {
            DataTable dt = new DataTable();
            string sqlstr = @"select JTPID, JTPName, JTPType, JTPStatus, XMLLoc, XMLName, MachineName, JTPVersion from JTPs order by JTPID";
            // Reads from the ElecrocBak catalog on the local server, separate from the AccessDB
            // source the other handlers use.
            System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(@"Integrated Security=true;initial catalog=ElecrocBak;data source=.");
            connection.Open();
            System.Data.SqlClient.SqlDataAdapter ada = new System.Data.SqlClient.SqlDataAdapter(sqlstr, connection);
            ada.Fill(dt);
            connection.Close();

            TextWriter writer = Response.Output;

            writer.WriteLine("[JTP]");
            // Uses the same [JTP]/Number/[JTPn] layout as GetJTPList, so a client can parse both
            // replies the same way.
            writer.WriteLine("Number=" + dt.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                writer.WriteLine("[JTP" + i + "]");
                writebakJTPInfo(writer, dt.Rows[i]);
            }
            writer.Flush();
            writer.Close();
        }
        /// <summary>
        /// Writes one JTP's keys in the order clients read them. JtpType2 is looked up from the XML
        /// path only when JtpType is 162 and is 0 for every other type.
        /// </summary>
        private void WriteJTPInfo(TextWriter writer, JTPClass inst)
        {
            int jtpType2 = 0;
            writer.WriteLine("JtpID=" + inst.JtpID);
            writer.WriteLine("Name=" + inst.Name);
            int type = inst.JtpType;
            writer.WriteLine("JtpType=" + type);
            if (type == 162)
            {
                jtpType2 = JT.GetJtpType2(inst.XmlPathName);
            }
            writer.WriteLine("JtpType2=" + jtpType2);
            writer.WriteLine("Status=" + inst.Status);
            writer.WriteLine("XmlPathName=" + inst.XmlPathName);
            writer.WriteLine("MachineName=" + inst.MachineName);
            writer.WriteLine("Version=" + inst.Version);
            writer.WriteLine("BlanceID=" + inst.BlanceID);
            writer.WriteLine("UseBlance=" + inst.useBlance);//是否使用平衡
        }
        /// <summary>
        /// Backup-list counterpart of WriteJTPInfo: JtpType2 is always 0 and there are no balance
        /// keys.
        /// </summary>
        private void writebakJTPInfo(TextWriter w, DataRow dr)
        {
            int jtpType2 = 0;
            w.WriteLine("JtpID=" + dr["JtpID"]);
            w.WriteLine("Name=" + dr["JtpName"]);
            w.WriteLine("JtpType=" + dr["JtpType"]);
            w.WriteLine("JtpType2=" + jtpType2);
            w.WriteLine("Status=" + dr["JtpStatus"]);
            // Path key is spelled XmlPahtName here, so readers of this reply must use that key.
            // Trailing spaces are trimmed from XMLLoc before XMLName is appended, e.g. "D:\x\  " +
            // "a.xml" gives "D:\x\a.xml".
            w.WriteLine("XmlPahtName=" + dr["XMLLoc"].ToString().TrimEnd() + dr["XMLName"].ToString());
            w.WriteLine("MachineName=" + dr["MachineName"]);
            w.WriteLine("Version=" + dr["JTPVersion"]);
        }
        private void GetCtpScreenFamily()
        {
            // Both screen-family actions share GetScreenFamily and differ only in the XML file
            // under the server root.
            string screeningDefXmlPath = ElecrocSvc.Instance.ServerRoot + "\\Sysdata\\screen\\dlctp\\ScreenFamily.xml";
            GetScreenFamily(screeningDefXmlPath);
        }
        private void GetFam2ScreenFamily()
        {
            string screeningDefXmlPath = ElecrocSvc.Instance.ServerRoot + "\\Sysdata\\screen\\dlctp\\FamScreenFamily.xml";
            GetScreenFamily(screeningDefXmlPath);
        }
        private void GetScreenFamily(string screenXmlPath)
        {
            // A missing file clears the "0" status line and leaves "-1" as the whole reply.
            if (!File.Exists(screenXmlPath))
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                return;
            }
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.Load(screenXmlPath);

                // "//ScreeningFamily" matches such elements at any depth, not only children of the
                // root.
                System.Xml.XmlNodeList nodeList = xmlDoc.DocumentElement.SelectNodes("//ScreeningFamily");

                foreach (System.Xml.XmlNode nodes in nodeList)
                {
                    System.Xml.XmlElement xeScreeningFamily = (System.Xml.XmlElement)nodes;
                    string name = xeScreeningFamily.GetAttribute("Name");
                    string displayName = xeScreeningFamily.GetAttribute("DisplayName");
                    string type = xeScreeningFamily.GetAttribute("Type");
                    // One "Name|DisplayName|Type" line per element; an absent attribute gives an
                    // empty field, e.g. "f1||dot".
                    Response.Output.WriteLine(name + "|" + displayName + "|" + type);
                }

            }
            catch (Exception ex)
            {
                Response.ClearContent();
                // Replaces any lines already written with "-1", a newline and the exception text.
                Response.Output.WriteLine(-1 + "\n" + ex);
            }
        }
        #region Web 窗体设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so Page_Load is attached before the page
            // raises Load.
            base.OnInit(e);
        }
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
