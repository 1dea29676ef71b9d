/*
 * Records, removes and lists connected clients in the Client table, choosing the action from the
 * act parameter. save inserts the posted ip, machine name and guid with a server-side login time.
 * kick deletes by id and kickbyguid by guid, and both then clear that guid's session. list writes
 * every row as JSON. Page_Load writes status 0 first, replaces it with -1 and the exception text
 * on failure, and then ends the response. When ServerAppConfig enables tracing for this page, each
 * action's elapsed milliseconds go to the trace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using Dapper;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// 保存当前连接的客户端的guid和所在客户端IP地址
    /// </summary>
    public class ClientManager : System.Web.UI.Page
    {
        /// <summary>
        /// This key is passed to ServerAppConfig, which matches it without regard to case against
        /// its trace and optimize entries.
        /// </summary>
        public static string AspxName = "ClientManagerAspx";
        const string strTraceTag = Beldevo.Brabetra.Client.Common.ServerAppConfig.Trace_Tag;

        private bool bTrace;
        private bool bOptimizeEnable;

        #region 类
        /// <summary>
        /// This is the row shape for ListClient; JavaScriptSerializer writes these property names
        /// as the JSON keys.
        /// </summary>
        public class Client
        {
            public int id { get; set; }
            public string ip { get; set; }
            public string machineName { get; set; }
            public string guid { get; set; }
            public string loginTime { get; set; }
        }
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            bTrace = Beldevo.Brabetra.Client.Common.ServerAppConfig.IsTraceEnable(AspxName);

            string act = Request.Params.Get("act");

            // With no act the handler returns here and writes nothing itself.
            if (act == null)
            {
                return;
            }

            // It stays false unless optimization is on globally and this page's table has an entry
            // for the lowercased act.
            bOptimizeEnable = false;
            if (Beldevo.Brabetra.Client.Common.ServerAppConfig.IsOptimizeEnable())
            {
                Dictionary<string, bool> propertyTable = Beldevo.Brabetra.Client.Common.ServerAppConfig.GetOptimizePropertyTable(AspxName);
                if (propertyTable != null)
                {
                    // The act is lowercased because FillProperty stores its keys in lowercase.
                    string strAct = act.ToLower();
                    bool bSet = false;
                    if (propertyTable.TryGetValue(strAct, out bSet))
                    {
                        bOptimizeEnable = bSet;
                    }
                }
            }

            // Status 0 is written before the action runs. The catch clears it on failure, and
            // ListClient clears it to write its own.
            Response.Output.WriteLine(0);

            try
            {
                if (act.Equals("save"))
                {
                    DateTime dtStart = DateTime.Now;

                    this.AddClient();

                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} clientmanager.aspx::AddClient (记录登入客户端) consume time : {1} ms",
                           strTraceTag, (DateTime.Now - dtStart).TotalMilliseconds));
                    }
                }
                else if (act.Equals("kick"))
                {
                    DateTime dtStart = DateTime.Now;

                    this.KickClient();

                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} clientmanager.aspx::KickClient (根据ID剔除客户端的记录) consume time : {1} ms",
                           strTraceTag, (DateTime.Now - dtStart).TotalMilliseconds));
                    }
                }
                else if (act.Equals("kickbyguid"))
                {
                    DateTime dtStart = DateTime.Now;

                    this.KickClientByGuid();

                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} clientmanager.aspx::KickClientByGuid (根据guid剔除客户端的记录) consume time : {1} ms",
                           strTraceTag, (DateTime.Now - dtStart).TotalMilliseconds));
                    }
                }
                else if (act.Equals("list"))
                {
                    DateTime dtStart = DateTime.Now;

                    this.ListClient();

                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} clientmanager.aspx::ListClient (列出记录的客户端) consume time : {1} ms",
                           strTraceTag, (DateTime.Now - dtStart).TotalMilliseconds));
                    }
                }
                else
                {
                    // An unrecognized act becomes a -1 reply through the catch below.
                    throw new Exception("Invalid Action Argument");
                }
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Write("-1\n");
                Response.Write(ex);
                Response.Flush();
            }

            // This stays outside the try so the ThreadAbortException that Response.End raises is
            // not caught and reported as -1.
            Response.End();
        }

        /// <summary>
        /// Inserts one Client row and returns the inserted row count, which only the trace uses.
        /// Login time is the server clock in invariant format (MM/dd/yyyy HH:mm:ss). A missing
        /// machinename or guid parameter makes Trim throw, giving -1.
        /// </summary>
        private int AddClient()
        {
            string ip = Request.Params.Get("ip");

            string machineName = Request.Params.Get("machinename");

            string guid = Request.Params.Get("guid");

            string loginTime = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);

            IDbConnection conn = Beldevo.Brabetra.Client.Common.DBConfig.OpenConnection();

            try
            {
                var param = new
                {
                    ip = ip,
                    machinename = machineName.Trim(),
                    guid = guid.Trim(),
                    logintime = loginTime
                };

                // The commit comes before tracing. If Execute throws, the transaction is never
                // committed and the finally disposes the connection.
                IDbTransaction trans = conn.BeginTransaction();

                int count = conn.Execute(@"INSERT INTO client(ip, machinename, guid, logintime) VALUES (@ip, @machinename, @guid, @logintime)", param, trans);

                trans.Commit();

                if (bTrace)
                {
                    string strClientInfo = string.Format("ip: {0}, machinename: {1}, guid: {2}", ip, machineName, guid);
                    if (count <= 0)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} clientmanager.aspx::addClient {1} failed!!!", strTraceTag, strClientInfo));
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} clientmanager.aspx::addClient {1} ok!!!", strTraceTag, strClientInfo));
                    }
                }

                return count;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
            }

        }

        /// <summary>
        /// Deletes by row id but clears the session by the separate guid parameter, so callers send
        /// both. The session is cleared only after the delete commits.
        /// </summary>
        private int KickClient()
        {
            string id = Request.Params.Get("id");

            string guid = Request.Params.Get("guid");

            using (IDbConnection conn = Beldevo.Brabetra.Client.Common.DBConfig.OpenConnection())
            {
                IDbTransaction trans = conn.BeginTransaction();

                int count = conn.Execute(@"DELETE FROM Client  WHERE id = @id", new { id }, trans);

                trans.Commit();

                ClientSession.ClearClientSession(guid);

                return count;
            }
        }

        /// <summary>
        /// Works like KickClient but is keyed only by guid, which both deletes every matching row
        /// and clears that session.
        /// </summary>
        private int KickClientByGuid()
        {
            string guid = Request.Params.Get("guid");
            using (IDbConnection conn = Beldevo.Brabetra.Client.Common.DBConfig.OpenConnection())
            {
                try
                {
                    IDbTransaction trans = conn.BeginTransaction();

                    int count = conn.Execute(@"DELETE FROM Client  WHERE guid = @guid", new { guid }, trans);

                    trans.Commit();

                    ClientSession.ClearClientSession(guid);

                    return count;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Writes 0, then one JSON object per line with the newest id first, in the form
        /// {"id":7,"ip":...,"machineName":...,"guid":...,"loginTime":...}.
        /// </summary>
        private void ListClient()
        {
            TextWriter writer = Response.Output;
            List<string> objList = new List<string>();
            using (IDbConnection conn = Beldevo.Brabetra.Client.Common.DBConfig.OpenConnection())
            {
                // This removes the 0 that Page_Load already wrote, so the status appears only
                // once.
                Response.ClearContent();
                JavaScriptSerializer serializer = new JavaScriptSerializer();

                DataSet ds = null;

                // The cast requires the configured connection to be a SqlConnection.
                SqlDataAdapter da = new SqlDataAdapter("SELECT id,ip,machinename,guid,logintime FROM Client order by id desc", (SqlConnection)conn);

                DataSet selectDs = new DataSet();
                da.Fill(selectDs);
                ds = selectDs;

                // id goes through int.Parse on its text form, and ToList runs the projection once
                // before serializing.
                IEnumerable<Client> items = ds.Tables[0].Rows.Cast<DataRow>().Select(row => new Client()
                    { id = int.Parse(row["id"].ToString()), guid = row["guid"].ToString(), ip = row["ip"].ToString(),
                        machineName = row["machinename"].ToString(), loginTime = row["logintime"].ToString()
                    }).ToList();

                foreach (Client c in items)
                {
                    objList.Add(serializer.Serialize(c));
                }

                writer.WriteLine(0);
                foreach (string client in objList)
                {
                    writer.WriteLine(client);
                }
            }
        }
    }
}
