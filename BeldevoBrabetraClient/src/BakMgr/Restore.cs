/*
 * Restores data that a client posts as XML, choosing the action from the act parameter. restoreDb
 * clears or trims the named SQL table and then inserts the posted rows through a data adapter.
 * restoreTpl saves the posted XML as a template in the JTP's template folder, after repointing its
 * DOCTYPE system identifier. Success writes "0". Any exception replaces the output with "-1" and
 * the exception text. An unknown act writes nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Beldevo.Brabetra.DBSvc;

namespace Beldevo.Brabetra.Client.BakMgr
{
    public class Restore : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");

            try
            {
                if (act == "restoreDb")
                {
                    RestoreDB();
                }
                else if (act == "restoreTpl")
                {
                    RestoreTpl();
                }
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex);
            }

        }

        private void RestoreTpl()
        {
            int jtpid = Int32.Parse(Request.Params.Get("JTPID"));
            JTPClass jtp = new JTPClass(jtpid);
            DirectoryInfo dir = new DirectoryInfo(jtp.TPLDirPathName);
            if (!dir.Exists)
                dir.Create();
            // The trailing separator makes the prefix check match only paths inside the folder:
            // with folder C:\T\A, a tplName of ..\AB\x resolves to C:\T\AB\x, which does not start
            // with C:\T\A\ and is rejected; equal length means the name resolved to the folder
            // itself.
            string tplDir = Path.GetFullPath(jtp.TPLDirPathName + "\\");
            string tplPath = Path.GetFullPath(jtp.TPLDirPathName + "\\" + Request.Params.Get("tplName"));
            if (!tplPath.StartsWith(tplDir, StringComparison.OrdinalIgnoreCase) || tplPath.Length == tplDir.Length)
            {
                throw new ArgumentException("Invalid template name");
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(Request.InputStream);
            // The posted XML must have a DOCTYPE whose system identifier contains \elecroc;
            // otherwise this line or the Substring calls below throw and the reply is -1.
            string sPath_old = doc.DocumentType.SystemId;
            //替换XML文档类型控制文件所在目录
            int pos = sPath_old.IndexOf("\\elecroc");
            string sPath_new = "";

            if (ElecrocSvc.Instance.IsLocal)
            {
                // System id D:\x\elecroc\dtd\a.dtd gives Substring(pos) = \elecroc\dtd\a.dtd, then
                // \dtd\a.dtd after the Replace, so the result is {ServerSetup}\SERVER\dtd\a.dtd.
                sPath_new = String.Format("{0}\\SERVER{1}", ElecrocSvc.Instance.ServerSetup, sPath_old.Substring(pos).Replace("\\elecroc", String.Empty));
            }
            else
            {
                // The same tail keeps its \elecroc segment and is prefixed with a UNC share on the
                // JTP's machine: \\{MachineName}\elecroc\dtd\a.dtd.
                sPath_new = "\\\\" + jtp.MachineName + sPath_old.Substring(pos);
            }

            string qName = null;
            if (doc.DocumentType.Name != null)
            {
                qName = (string)doc.DocumentType.Name.Clone();
            }
            string internalSubset = null;
            if (doc.DocumentType.InternalSubset != null)
            {
                internalSubset = (string)doc.DocumentType.InternalSubset.Clone();
            }

            // A document type node's values are read-only, so a new node is built with the same
            // name and internal subset, no public id and the new system id, and it replaces the
            // old one.
            XmlDocumentType docType = doc.CreateDocumentType(qName, null, sPath_new, internalSubset);
            doc.ReplaceChild(docType, doc.DocumentType);
            Stream fs = File.Create(tplPath);
            doc.Save(fs);
            Request.InputStream.Close();
            fs.Close();
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Wraps a name in SQL Server brackets and doubles any ] so the name stays one identifier:
        /// a]b becomes [a]]b]; null becomes [].
        /// </summary>
        private static string QuoteTableName(string tableName)
        {
            return "[" + (tableName ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Works in order: it deletes the existing rows, loads the current table into a DataSet,
        /// merges the posted XML into it and writes the new rows back. The request stream is read
        /// twice, so it must be seekable.
        /// </summary>
        private void RestoreDB()
        {
            string tableName = Request.Params.Get("tableName");
            string quotedTable = QuoteTableName(tableName);
            Stream xmlraw = Request.InputStream;
            XmlReader reader = XmlReader.Create(xmlraw);
            AccessDB db = AccessDB.CreateInstance();

            SqlConnection conn = (SqlConnection)db.Connection;
            string cmdText = "SELECT * FROM " + quotedTable;

            try
            {
                conn.Open();
                //先删除表，但是jtp表不可以，因为有外键
                if (!tableName.Equals("JTPs"))
                {
                    SqlCommand delCmd = new SqlCommand();
                    delCmd.Connection = conn;
                    delCmd.CommandText = "delete from " + quotedTable;
                    // Account and Role are not wiped; only the rows whose UserName or RoleName
                    // appears in the posted XML are deleted below, so other existing rows stay.
                    if (!tableName.Equals("Account") && !tableName.Equals("Role"))
                        delCmd.ExecuteNonQuery();
                    if (tableName.Equals("Account"))
                    {
                        XDocument xdoc = XDocument.Load(reader);
                        var usersElems = xdoc.Root.Elements("Account");
                        foreach (var userElem in usersElems)
                        {
                            XElement el = userElem.Element("UserName");
                            delCmd.CommandText = "delete from " + quotedTable + " where UserName=@UserName";
                            delCmd.Parameters.Clear();
                            delCmd.Parameters.AddWithValue("@UserName", el.Value);
                            delCmd.ExecuteNonQuery();
                        }
                    }
                    if (tableName.Equals("Role"))
                    {
                        XDocument xdoc = XDocument.Load(reader);
                        var usersElems = xdoc.Root.Elements("Role");
                        foreach (var userElem in usersElems)
                        {
                            XElement el = userElem.Element("RoleName");
                            delCmd.CommandText = "delete from " + quotedTable + " where RoleName=@RoleName";
                            delCmd.Parameters.Clear();
                            delCmd.Parameters.AddWithValue("@RoleName", el.Value);
                            delCmd.ExecuteNonQuery();
                        }
                    }
                }

                else
                {
                    // For JTPs nothing is deleted or loaded; the finally block still closes the
                    // connection.
                    Response.Output.WriteLine("0");
                    return;
                }

                SqlDataAdapter da = new SqlDataAdapter(cmdText, conn);
                DataSet ds = new DataSet();
                SqlCommandBuilder oCmd = new SqlCommandBuilder(da);
                da.Fill(ds, tableName);
                xmlraw.Seek(0, SeekOrigin.Begin);
                // Rows read from the XML enter the DataSet in Added state while filled rows stay
                // Unchanged, so Update inserts only the posted rows; their elements must carry the
                // table name to land in the filled table.
                ds.ReadXml(XmlReader.Create(xmlraw), XmlReadMode.ReadSchema);

                da.Update(ds, tableName);
            }
            finally
            {
                conn.Close();
            }
            Response.Output.WriteLine("0");
        }
    }
}
