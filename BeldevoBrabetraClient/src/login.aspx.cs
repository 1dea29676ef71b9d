/*
 * Handles client login and session clearing, chosen by "act". Login reads a client limit from a
 * native library once into the static nNum, which all requests share. It then drops sessions that
 * have no matching Client row and refuses the login when the number of logged-in clients has
 * reached the limit. Otherwise it checks the user name and password against the account table and
 * may mark the user online. Replies are "@"-separated fields, "-1" on failure, or "-4#" plus the
 * logged-in name when the limit is reached. TRACE is defined so that the Trace.WriteLine calls in
 * this file are compiled.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.Ext;
using System.Data;
using System.Runtime.InteropServices;
using Dapper;
using System.Diagnostics;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
    public partial class login : System.Web.UI.Page
    {
        /// <summary>
        /// This value is shared by every request in the application domain; -1 means not yet read.
        /// Any value of 0 or less makes the next login query the library again.
        /// </summary>
        public static int nNum = -1;
        bool bTrace;
        public static string AspxName = "LoginAspx";

        [DllImport("CheckJoitAndPageCut.dll", EntryPoint = "GetClientLicense")]
        public extern static Int32 GetClientLicense();

        private void Page_Load(object sender, EventArgs e)
        {
            // Decided per request from configuration keyed by AspxName; only the login action is
            // timed.
            bTrace = ServerAppConfig.IsTraceEnable(AspxName);
            string act = Request.Params.Get("act");
            if (act == null) return;
            try
            {
                if (act == "login")
                {
                    DateTime lBegin = DateTime.Now;
                    Login();
                    if (bTrace)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} login.aspx::Login (客户端登录) consume time : {1} ms",
                           "[Elecroc_WebServer]",
                            ((TimeSpan)(DateTime.Now - lBegin)).TotalMilliseconds));
                    }
                }
                else if (act == "clear") Clear();
            }
            catch (Exception ex)
            {
                // Every failure gives the client only "-1"; the details go to the trace output.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void Login()
        {
            if (nNum <= 0)
            {
                nNum = GetClientLicense();
            }
            // Pruning before counting keeps stale sessions from using up license slots.
            ClearInvalidConn();
            // The check uses >=: with nNum 5 and five clients logged in, a sixth is refused.
            if (GetLoginedNum() >= nNum)  // 策问客户端数超过最大值，登录失败，并返回当前已经登录的客户端名
            {
                Response.ClearContent();
                Response.Output.WriteLine("-4#" + getLoginedName());
                return;
            }
            string user = Request.Params.Get("user");
            string pwd = Request.Params.Get("pwd");
            string check = Request.Params.Get("check");

            // The Chinese_PRC_CS_AS collation makes the user name match case-sensitive, and the N
            // prefix keeps the name a Unicode literal.
            string sql = "SELECT UserName,UserPassword,UserOnline,UserID FROM account WHERE UserName collate Chinese_PRC_CS_AS = N'" + SqlEscape(user) + "' AND UserPassword='" + SqlEscape(pwd) + "'";
            AccessDB db = AccessDB.CreateInstance();
            DataSet set = new DataSet();
            db.FillDataSet(set, "Account", sql);
            DataTable table = set.Tables[0];
            if (table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                string UserOnline = row["UserOnline"].ToString().Trim();
                // UserOnline changes only when it is "0" and check is not "true", so check=true
                // lets a client verify its credentials without being marked online.
                if (UserOnline == "0" && "true" != check)
                {
                    string sql2 = "update account set UserOnline=1" + " where UserName=N'" + SqlEscape(user) + "'";
                    db.Execute(sql2);
                }
                // The reply is UserOnline@UserName@UserID and carries the value read before any
                // update, e.g. "0@alice@12".
                Response.Output.Write(UserOnline + "@");
                Response.Output.Write(row["UserName"].ToString().Trim() + "@");
                Response.Output.WriteLine(row["UserID"].ToString().Trim());
            }
            else
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
            }
        }

        private void Clear()
        {
            ClientSession.ClearClientSession(Request.Params.Get("sessionid"));
        }

        private int GetLoginedNum() //获取当前已连接客户端数
        {
            return ClientSession.GetLoginedNumber();
        }

        private void KickClient(String id)
        {
            ClientSession.ClearClientSession(id);
        }

        private void ClearInvalidConn() //自动截去掉线失效连接
        {
            List<string> loginClients = ClientSession.getLoginedClients();  //已登录客户端，包括掉线的
            List<string> currClients = GetClients();    //目前有效连接
            List<string> common = loginClients.Intersect<string>(currClients).ToList();  //已登录客户端与目前连接交集即为有效登录
            // This is the symmetric difference of the two lists. For example, sessions {a,b} and
            // clients {b,c} give common {b}, so a and c are kicked.
            List<string> kickList = loginClients.Except(common).Union(currClients.Except(common)).ToList();    //踢除无效登录
            kickList.TryEach(o => KickClient(o));
        }

        private List<string> GetClients()
        {
            List<String> guidlist = new List<string>();
            using (var conn = DBConfig.OpenConnection())
            {
                var ret = conn.Query<string>("SELECT guid FROM Client");
                // Trimming removes trailing spaces so that guids read from the table can match
                // session ids.
                guidlist = ret.Select(o => o.Trim()).ToList();
            }
            return guidlist;
        }

        private string getLoginedName() //取当前客户端的用户名
        {
            return ClientSession.GetLoginedName();
        }

        /// <summary>
        /// Page_Load is attached before base.OnInit so that it runs when Load is raised.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }
    }
}
