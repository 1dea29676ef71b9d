/*
 * Backup-management page that dispatches on the act parameter to disk-usage statistics, a
 * single-table export as XML, template listings or a restore-cache cleanup request. Every handler
 * writes a status line first. Success writes "0"; an exception clears the response and writes "-1"
 * followed by the exception text. Both statistics handlers share one writer for the
 * CountingResult, and both template handlers walk every row of JTPs looking for that JTP's
 * template directory on disk.
 */
namespace Beldevo.Brabetra.Client.BakMgr
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.Web.UI;
    using DBSvc;
    using Util.Backup;

    public class Backup : Page
    {
	protected void Page_Load(object sender, System.EventArgs e)
	{
            try
            {
                string act = this.Request.Params.Get("act");
                // An act that matches none of the branches, including a missing one, produces an
                // empty response.
                if (act == "statAllSize")
                {
                    StatAllSize();
               }
                else if (act == "statSize")
                {
                    StatSize();
                }
                else if (act == "backupDB")
                {
                    BackupDB();
                }
                else if (act == "getTpls")
                {
                    getTPlsPath();
                }
                else if (act == "tplPathJtpMap")
                {
                    TplPathJtpMap();
                }
               else if(act == "delRestoreRes")
                {
                    DelRestoreRes();
                }
            }
            catch(Exception e1)
            {
                // Clearing drops any partial output already written, so the client sees "-1" as
                // the first line instead of a half-written success reply.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(e1);
            }		
	}

        /// <summary>
        /// The body's first line holds pipe-separated JTP ids and its second holds pipe-separated
        /// flags, where 1 marks an archive and any other integer does not; the remaining lines are
        /// paths, one per line. Example: "3|5", "1|0", "D:\a" gives ids [3,5], flags [true,false]
        /// and paths [D:\a].
        /// </summary>
        private void StatSize()
        {
            using (StreamReader sr = new StreamReader(Request.InputStream))
            {
                // An empty body makes line null, so Split throws and Page_Load answers with -1.
                string line = sr.ReadLine();
                string[] splits = line.Split(new char[] { '|' });
                int[] jtpIds = new int[splits.Length];
                for (int i = 0; i < splits.Length; i++)
                {
                    jtpIds[i] = int.Parse(splits[i]);
                }

                line = sr.ReadLine();
                splits = line.Split(new char[] { '|' });
                bool[] isArchives = new bool[splits.Length];
                for (int i = 0; i < splits.Length; i++)
                {
                    isArchives[i] = false;
                    if (int.Parse(splits[i]) == 1)
                    {
                        isArchives[i] = true;
                    }
                }

                List<string> paths = new List<string>();
                while ((line = sr.ReadLine()) != null)
                {
                    paths.Add(line);
                }

                DiskCountingSvc countingSvc = new DiskCountingSvc(jtpIds, isArchives, paths.ToArray());
                CountingResult result = (CountingResult)ElecrocSvc.Instance.ProcessService(countingSvc);
                responseCountResult(result);
            }    
        }

        /// <summary>
        /// Gives the same reply as StatSize, but the counting service is built with no ids, flags
        /// or paths from the request.
        /// </summary>
        private void StatAllSize()
        {
             CountingResult result = (CountingResult)ElecrocSvc.Instance.ProcessService(new DiskCountingSvc());
             responseCountResult(result);       
        }

        /// <summary>
        /// The reply is "0", then the total size, then one key=jobSize line per job key, with
        /// :tifSize appended only when the TIF map has that key; keys found only in the TIF map are
        /// not written. Example: job map {A:10} and TIF map {A:4} give "A=10:4".
        /// </summary>
        private void responseCountResult(CountingResult result)
        {
            decimal total = result.TotalSize;
            Dictionary<string, decimal> jobSizeMap = result.JobSizeMap;
            Dictionary<string, decimal> tifSizeMap = result.TifSizeMap;
                            
            Response.Output.WriteLine("0");
            Response.Output.WriteLine(total);
            foreach (string key in jobSizeMap.Keys)
            {
                if (tifSizeMap.ContainsKey(key))
                {
                    Response.Output.WriteLine(key + "=" + jobSizeMap[key] + ":" + tifSizeMap[key]);
                }
                else
                {
                    Response.Output.WriteLine(key + "=" + jobSizeMap[key]);
                }
            }
        }

        private void BackupDB()
        {
            string tableName = Request.Params.Get("tableName");
            // The table name is concatenated into SQL, so it must be a plain identifier: letters,
            // digits and underscores, not starting with a digit. Anything else throws and is
            // answered with -1, and a missing parameter makes IsMatch throw on null.
            if (!Regex.IsMatch(tableName, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("Invalid table name: " + tableName);
            }
            AccessDB db = AccessDB.CreateInstance();
            string sql = "";
            // For JTPs only the JTPName and Users columns are exported.
            if (tableName.Equals("JTPs"))
            {
                sql = "SELECT JTPName,Users FROM " + tableName;
            }
            else
            {
                sql = "SELECT * FROM " + tableName;
            }
            db.Execute(sql);
            DataSet tmpSet = new DataSet();
            db.FillDataSet(tmpSet, tableName, sql);
            foreach (DataTable table in tmpSet.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    // Account rows with UserID below 2 and Role rows with RoleID of 3 or less are
                    // marked deleted. Delete on a filled row only marks it, so the enumeration
                    // continues. WriteXml in this mode writes current rows only, so these rows are
                    // left out.
                    if (tableName.Equals("Account") && (int)row["UserID"] < 2)
                    {
                        row.Delete();
                    }
                    if (tableName.Equals("Role") && (int)row["RoleID"] <= 3)
                    {
                        row.Delete();
                    }
                }
            }
            Response.Output.WriteLine("0");
            // The schema is written inline ahead of the data, on the same response after the "0"
            // status line.
            tmpSet.WriteXml(Response.OutputStream, XmlWriteMode.WriteSchema);
        }

        private void getTPlsPath()
        {
            AccessDB db = AccessDB.CreateInstance();
            string sql = "SELECT * FROM JTPs";
            DataSet ds = new DataSet();
            db.FillDataSet(ds, "JTPs", sql);
            DataRowCollection jtpRows = ds.Tables[0].Rows;
            Response.Output.WriteLine("0");
            foreach (DataRow jtpRow in jtpRows)
            {
                int jtpId = (int)jtpRow["JTPID"];
                JTPClass jtp = new JTPClass(jtpId);
                string tplPath = jtp.TPLDirPathName;
                if (Directory.Exists(tplPath))
                {
                    // Only .xml files directly inside the directory are listed, and a JTP whose
                    // template directory does not exist adds nothing.
                    string[] tpls = Directory.GetFiles(tplPath, "*.xml");
                    foreach (string tpl in tpls)
                    {
                        // Names are cut to start after the server setup directory and one
                        // separator. Example: setup "D:\Srv" (6 characters) and "D:\Srv\T\a.xml"
                        // give "T\a.xml". This relies on each template path starting with that
                        // directory.
                        int index = ElecrocSvc.Instance.ServerSetup.Length + 1;
                        string name = tpl.Substring(index);
                        Response.Output.WriteLine(name);
                    }
                }
            }
        }
		
	/**
	 * 获取模板路径和创建该模板的流程服务器的映射关系。
	 */
	private void TplPathJtpMap()
	{
            AccessDB db = AccessDB.CreateInstance();
            string sql = "SELECT * FROM JTPs";
            DataSet ds = new DataSet();
            db.FillDataSet(ds, "JTPs", sql);
            DataRowCollection jtpRows = ds.Tables[0].Rows;
            Response.Output.WriteLine("0");
            foreach (DataRow jtpRow in jtpRows)
            {
                int jtpId = (int)jtpRow["JTPID"];
                JTPClass jtp = new JTPClass(jtpId);
                string tplPath = jtp.TPLDirPathName;
                if (Directory.Exists(tplPath))
                {
                    // Writes one line per existing template directory in the form path|jtpId, e.g.
                    // "D:\Srv\T|4".
                    Response.Output.WriteLine(tplPath + "|" + jtpId);
                }
            }
	}
	
	/**
	 * 删除还原文件夹缓存的项目资源，如果有项目正在进行还原，则删除相应缓存文件夹，
	 * 否则删除整个还原文件夹。
	 */
	private void DelRestoreRes()
	{
            // This method catches its own errors instead of leaving them to Page_Load. A missing
            // or non-numeric jobID or resType throws while parsing and is answered here with -1.
            try
            {
                string jobId = Request.Params.Get("jobID");
                string resType = Request.Params.Get("resType");
                // The server's reply is not inspected, so "0" only means the request returned
                // without an exception.
                ClientSession.Client().Request(new DelRestoreRes { JobID = int.Parse(jobId), ResType = int.Parse(resType) });
                Response.Output.WriteLine(0);
            }
            catch (Exception e1)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(e1);
            }
	}
    }
}
