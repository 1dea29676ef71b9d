/*
 * Backs an ASP.NET page that answers client requests about spot (special) colours, chosen by the
 * "act" request parameter, with plain-text line replies. Colour rows live in the SpecialColor
 * database table, reached through DBSvc.AccessDB with SQL built from request values passed through
 * SqlText and SqlNumber. Colour catalogs live as XML .spt files under the server root's
 * Resources\Spots folder, and catalog names taken from the request go through SpotFilePath first.
 * Replies usually open with a status line, "0" or "specialcolor Start", and Page_Load turns an
 * escaping exception into "-1" plus message and stack trace.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;
using System.Runtime.CompilerServices;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Orders objects in reverse by swapping the arguments to a case-insensitive comparer, so a
    /// sort using it runs descending, e.g. "b" before "A".
    /// </summary>
    public class ReverserComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            return new CaseInsensitiveComparer().Compare(y, x);
        }
    }
    public class SpecialColor : System.Web.UI.Page
    {

        /// <summary>
        /// Shared by every request in the process; catalog XML writes lock on it so two requests
        /// never write a .spt file at the same time.
        /// </summary>
        private static object synchronizedObj = new object();
        /// <summary>
        /// A missing "act" parameter ends the request with no reply. An unknown value throws, which
        /// the general handler below reports as "-1".
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            String action = Request.Params.Get("act");
            if (action == null) return;
            try
            {
                if (action == "insert")
                {
                    this.Insert();
                }
                else if (action == "update")
                {
                    this.Update();
                }
                else if (action == "updatepage" || action == "updateallpage" || action == "updageglobal" || action == "singlepage")
                {
                    // These actions are accepted but answered with no output at all.
                    return;
                }
                else if (action == "delete")
                {
                    this.deleteSpecialColor();
                }
                else if (action == "refresh")
                {
                    this.Refresh();
                }
                else if (action == "checkcolorname")
                {
                }
                else if (action == "getSpotValue")
                {
                    this.GetSpotValue();
                }
                else if (action == "addCustomSpotTable")
                {
                    this.AddCustomSpotTable();
                }
                else if (action == "getCustomTable")
                {
                    GetCustomTableData();
                }
                else if (action == "getSpotColorList")
                {
                    this.GetSpotTableData();
                }
                else if (action == "getSpotValueFromCustom")
                {
                    string catName = Request.Params.Get("catName");
                    // The spot names to look up arrive in the request body, one per line, not as
                    // parameters.
                    this.GetSpotValue(catName);
                }
                else if (action == "removeCustomSpotTable")
                {
                    string catalog = Request.Params.Get("catalog");
                    this.RemoveCustomSpotTable(catalog);
                }
                else if (action == "updateCustomSpotTable")
                {
                    this.UpdateCustomSpotTable();
                }
                else if (action == "removeSpotColor")
                {
                    this.RemoveSpotColor();
                }
                else if (action == "checkExist")
                {
                    this.CheckExists();
                }
                else if (action == "getColorName")
                {
                    this.GetSpecialColorName();
                }
                else if (action == "import2CustomSpot")
                {
                    this.Import2CustomSpot();
                }
                else if (action == "exportSpotColor")
                {
                    this.ExportSpotColor();
                }
                else if (action == "importSpotColor")
                {
                    this.ImportSpotColor();
                }
                else
                {
                    throw new Exception("Invalid Action Argument!");
                }
            }
            catch (ExceptionBase ex)
            {
                Response.ClearContent();
                ex.WriteTo(Response.Output);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
            catch (Exception ex)
            {
                // Drops anything a handler already wrote, so the client sees "-1" as the first
                // line and not a half-finished success reply.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside an N'...' SQL literal; e.g. O'Neil
        /// becomes O''Neil. Null stays null and concatenates as nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Resolves folder + name + ".spt" to a full path and throws ArgumentException unless it
        /// lies inside the folder. The folder must end with a separator: with "C:\R\Spots\" and
        /// "Metal" the result is "C:\R\Spots\Metal.spt", while "..\Metal" resolves to
        /// "C:\R\Metal.spt" and throws. Without a trailing separator the name joins the last folder
        /// segment and the check fails. An empty folder is taken as the current directory.
        /// </summary>
        private static string SpotFilePath(string folder, string name)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(folder + name + ".spt");
            // Case-insensitive because Windows paths compare without case.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid catalog name: " + name);
            }
            return fullPath;
        }

        /// <summary>
        /// Turns a request value into a SQL number literal: "12.5" gives 12.5 and "1e2" gives 100,
        /// parsed with invariant culture so a comma is never the decimal mark. Null, empty or
        /// non-numeric input gives the literal NULL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Adds one colour under the CatIndex given by "type", always marked isOutput 1, then
        /// replies with its new SpecialColorID.
        /// </summary>
        private void Insert()
        {
            String colorname = Request.Params.Get("colorname");
            String colorc = Request.Params.Get("colorc");
            String colorm = Request.Params.Get("colorm");
            String colory = Request.Params.Get("colory");
            String colork = Request.Params.Get("colork");
            String colorAngle = Request.Params.Get("colorAngle");
            String type = Request.Params.Get("type");
            String sql = "insert into SpecialColor (CatIndex,SpecialColorName,Cyan,Magenta,Yellow,Black,Angle,isOutput) values "
                + "(" + SqlNumber(type) + ",N'" + SqlText(colorname) + "'," + SqlNumber(colorc) + "," + SqlNumber(colorm) + "," + SqlNumber(colory) + "," + SqlNumber(colork) + "," + SqlNumber(colorAngle) + ",1" + ")";
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            int i = instance.Execute(sql);
            if (i != -1)
            {
                DataSet ds = new DataSet();
                // Looks the row up again by name to learn its ID. If the name was already taken,
                // Rows[0] is whichever matching row comes back first; with no row the index throws
                // and Page_Load replies "-1".
                sql = "select SpecialColorID from SpecialColor where SpecialColorName=N'" + SqlText(colorname) + "'";
                instance.FillDataSet(ds, "SpecialColor", sql);
                DataTable dt = ds.Tables[0];
                DataRow dr = dt.Rows[0];
                Response.ClearContent();
                Response.Output.WriteLine("specialcolor Start");
                Response.Output.WriteLine("colorid=" + dr["SpecialColorID"].ToString().Trim());
                return;
            }
            Response.ClearContent();
            Response.Output.WriteLine("Insert Failed!");
        }

        /// <summary>
        /// Rewrites the name, CMYK and angle of the row picked by "colorid". The reply on success
        /// is the single line "specialcolor Start".
        /// </summary>
        private void Update()
        {
            String colorid = Request.Params.Get("colorid");
            String colorname = Request.Params.Get("colorname");
            String colorc = Request.Params.Get("colorc");
            String colorm = Request.Params.Get("colorm");
            String colory = Request.Params.Get("colory");
            String colork = Request.Params.Get("colork");
            String colorAngle = Request.Params.Get("colorAngle");
            String type = Request.Params.Get("type");
            String sqlstr = "update SpecialColor set SpecialColorName = N'" + SqlText(colorname)
                + "',Cyan=" + SqlNumber(colorc) + ",Magenta=" + SqlNumber(colorm) + ",Yellow=" + SqlNumber(colory) + ",Black=" + SqlNumber(colork) + ",Angle=" + SqlNumber(colorAngle) +  " where SpecialColorID=" + SqlNumber(colorid);
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            int i = instance.Execute(sqlstr);
            if (i != -1)
            {
                Response.ClearContent();
                Response.Output.WriteLine("specialcolor Start");
                return;
            }
            Response.ClearContent();
            Response.Output.WriteLine("Insert Failed!");
        }
        /// <summary>
        /// Lists every colour whose CatIndex equals "type" in ID order, six lines per colour after
        /// the header: id, name, then C, M, Y, K. Angle is not sent.
        /// </summary>
        private void Refresh()
        {
            String type = Request.Params.Get("type");
            String sqlstr = "select * from specialcolor where CatIndex=" + SqlNumber(type) + " order by SpecialColorID";
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            instance.FillDataSet(ds, "SpecialColor", sqlstr);
            Response.ClearContent();
            Response.Output.WriteLine("specialcolor Start");
            DataTable dt = ds.Tables[0];
            var count = dt.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                DataRow dr = dt.Rows[i];
                Response.Output.WriteLine("colorid=" + dr["SpecialColorID"].ToString().Trim());
                Response.Output.WriteLine("colorname=" + dr["SpecialColorName"].ToString().Trim());
                Response.Output.WriteLine("colorc=" + dr["Cyan"].ToString().Trim());
                Response.Output.WriteLine("colorm=" + dr["Magenta"].ToString().Trim());
                Response.Output.WriteLine("colory=" + dr["Yellow"].ToString().Trim());
                Response.Output.WriteLine("colork=" + dr["Black"].ToString().Trim());
            }
        }

        /// <summary>
        /// Writes the status "0" first, then the four CMYK values of the first row named
        /// "spotName". A name with no row throws on Rows[0].
        /// </summary>
        private void GetSpotValue()
        {
            Response.Output.WriteLine(0);
            String name = Request.Params.Get("spotName");
            String sql = "select Cyan,Magenta,Yellow,Black from SpecialColor where SpecialColorName=N'" + SqlText(name) + "'";
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            instance.FillDataSet(ds, "SpecialColor", sql);
            DataTable dt = ds.Tables[0];
            DataRow dr = dt.Rows[0];
            Response.Output.WriteLine(dr["Cyan"].ToString().Trim());
            Response.Output.WriteLine(dr["Magenta"].ToString().Trim());
            Response.Output.WriteLine(dr["Yellow"].ToString().Trim());
            Response.Output.WriteLine(dr["Black"].ToString().Trim());

        }

        /// <summary>
        /// Answers each body line with "name:values" from the catalog file, splitting the Value
        /// attribute on spaces. For a Spot with Name "Gold" and Value "0 20 90 0" the line is
        /// "Gold:0:20:90:0". A name missing from the file throws on ElementAt(0), after "0" and
        /// earlier lines are already written.
        /// </summary>
        private void GetSpotValue(string catName)
        {
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            string path = serverRoot + @"\Resources\Spots\";
            var query = XElement.Load(SpotFilePath(path, catName));
            Response.Output.WriteLine("0");
            using (StreamReader sr = new StreamReader(Request.InputStream))
            {
                for (string line = null; (line = sr.ReadLine()) != null; )
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(line).Append(":");
                    var queryResult = query.Elements("Spot").Where(o => o.Attribute("Name").Value == line);
                    var color = queryResult.ElementAt(0).Attribute("Value").Value.Split(' ');
                    sb.Append(string.Join(":", color));
                    Response.Output.WriteLine(sb.ToString());
                }
            }
        }

        private void deleteSpecialColor()
        {
            String id = Request.Params.Get("colorid");
            // The ID is placed inside quotes as a text literal; nothing is written back and the
            // row count is ignored.
            String sqlstr = "delete SpecialColor where SpecialColorID='" + SqlText(id) + "'";
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            int i = instance.Execute(sqlstr);
        }

        /// <summary>
        /// Replaces a catalog file with the XML in the request body. The body is parsed and the
        /// name checked before anything changes, so bad XML or an outside path leaves both file and
        /// database as they were. "appendMode" must be "true" or "false" (any case), or bool.Parse
        /// throws.
        /// </summary>
        private void AddCustomSpotTable() 
        {
            String catname = Request.Params.Get("catalog");
            bool appendMode = bool.Parse(Request.Params.Get("appendMode"));
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            string path = serverRoot + "\\Resources\\Spots\\"; 
            XmlDocument doc = new XmlDocument();
            doc.Load(Request.InputStream);
            string fileName = SpotFilePath(path, catname);
            // Only the database rows of this catalog depend on appendMode; the file below is
            // overwritten in both modes.
            if (!appendMode) this.RemoveCatalog(catname);
            lock (synchronizedObj)
            {
                // The writer creates the file or truncates an existing one, and the using block
                // closes it before the lock is released.
                using (XmlTextWriter xw = new XmlTextWriter(fileName, Encoding.UTF8))
                {
                    xw.Formatting = System.Xml.Formatting.Indented;
                    doc.WriteContentTo(xw);
                }
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Inserts one row per comma-separated body line into catalog catName, using fields 2 to 8
        /// (name, isOutput, replaceBy, C, M, Y, K) with Angle and CatIndex fixed at 0. For
        /// "x,y,Gold,1,,10,20,90,0" the row is Gold, isOutput 1, empty replaceBy, CMYK 10/20/90/0.
        /// A line with fewer than nine fields throws, and rows inserted before it stay.
        /// </summary>
        private void SaveToDataBase(string catName, bool isAppend)
        {
            using (StreamReader sr = new StreamReader(Request.InputStream))
            {
                DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] args = line.Split(',');
                    // In append mode a line whose name field is "hidden" is skipped.
                    if (isAppend && args[2] == "hidden")
                    {
                        continue;
                    }
                    var sql = "insert into SpecialColor ( CatName,SpecialColorName,isOutput,replaceBy,Cyan,Magenta,Yellow,Black,Angle,CatIndex) values "
                        + "(N'" + SqlText(catName) + "',N'" + SqlText(args[2]) + "'," + SqlNumber(args[3]) + ",N'" + SqlText(args[4]) + "'," + SqlNumber(args[5]) + "," + SqlNumber(args[6]) + "," + SqlNumber(args[7]) + "," + SqlNumber(args[8]) + ",0,0)";
                    instance.Execute(sql);
                }
            }
        }

        /// <summary>
        /// Deletes only the catalog file; database rows of that catalog are left alone. "0" is
        /// written whether or not the file existed.
        /// </summary>
        private void RemoveCustomSpotTable(string catName) 
        {
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            string path = serverRoot + @"\Resources\Spots\";
            string fileName = SpotFilePath(path, catName);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Clears every SpecialColor row belonging to the named catalog.
        /// </summary>
        private void RemoveCatalog(string catName)
        {
            string sql = "delete SpecialColor where CatName=N'" + SqlText(catName) + "'";
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            instance.Execute(sql);
        }

        /// <summary>
        /// Overwrites the catalog file with the body XML under the same lock as AddCustomSpotTable,
        /// without touching the database.
        /// </summary>
        private void UpdateCustomSpotTable()
        {
            string catName = Request.Params.Get("catalog");
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            string path = serverRoot + @"\Resources\Spots\";
            XmlDocument doc = new XmlDocument();
            doc.Load(Request.InputStream);
            string fileName = SpotFilePath(path, catName);
            lock (synchronizedObj)
            {
                using (XmlTextWriter xw = new XmlTextWriter(fileName, Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented })
                {
                    doc.WriteContentTo(xw);
                }
            }
            Response.Output.WriteLine("0");
        }


        /// <summary>
        /// Reads one body line of colon-separated IDs and deletes them all in one statement; "5:9"
        /// builds "delete SpecialColor where SpecialColorID=5 or SpecialColorID=9". An empty body
        /// deletes nothing but still gets "0".
        /// </summary>
        private void RemoveSpotColor()
        {
            using (StreamReader sr = new StreamReader(Request.InputStream))
            {
                string contents = sr.ReadLine();
                if (contents != null)
                {
                    string[] info = contents.Split(':');
                    if (info == null || info.Length == 0)
                    {
                        return;
                    }
                    StringBuilder sb = new StringBuilder("delete SpecialColor where SpecialColorID=").Append(SqlNumber(info[0]));
                    for (int i = 1; i < info.Length; i++)
                    {
                        sb.Append(" or SpecialColorID=" + SqlNumber(info[i]));
                    }
                    DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
                    instance.Execute(sb.ToString());
                }
            }
            Response.Output.WriteLine("0");
        }

        /// <summary>
        /// Replies with one "name:count" line for each .spt file in the catalog folder, counting
        /// its Spot elements; Metal.spt holding 12 spots gives "Metal:12". A file that is not valid
        /// XML throws after earlier lines are written.
        /// </summary>
        private void GetCustomTableData()
        {
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            string path = serverRoot + "\\Resources\\Spots\\"; 
            string[] files = Directory.GetFiles(path, "*.spt");
            Response.Output.WriteLine("0");
            foreach (string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);
                string name = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                string fileName = Path.Combine(path, name + ".spt");
                var query = XElement.Load(fileName);
                int count = query.Elements("Spot").ToList().Count;
                Response.Output.WriteLine(name + ":" + count);
            }
        }

        /// <summary>
        /// 获取色库颜色名称
        /// </summary>
        private void GetSpecialColorName()
        {
            var id = Request.Params.Get("ColorID");
            String sql = "select SpecialColorName from SpecialColor where SpecialColorID='" + SqlText(id) + "'";
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            instance.FillDataSet(ds, "specialcolorname", sql);
            DataTable dt = ds.Tables[0];
            // A missing ID yields an empty reply line instead of an error.
            string colorName = (dt == null || dt.Rows.Count == 0) ? "" : dt.Rows[0][0].ToString().Trim();
            Response.Output.WriteLine(colorName);
        }

        /// <summary>
        /// 从色库中导入颜色到色库
        /// </summary>
        private void Import2CustomSpot() 
        {
            String name = Request.Params.Get("name");
            String cyan = Request.Params.Get("cyan");
            String magenta = Request.Params.Get("magenta");
            String yellow = Request.Params.Get("yellow");
            String black = Request.Params.Get("black");
            String catName = Request.Params.Get("catname");
            string catIndex = "0";
            string sql = string.Format("INSERT SpecialColor(SpecialColorName,isOutput,Cyan,Magenta,Yellow,Black,CatName,CatIndex,ReplaceBy) VALUES(N'{0}',{1},{2},{3},{4},{5},N'{6}',{7},N'{8}')",
                                        SqlText(name), 3, SqlNumber(cyan), SqlNumber(magenta), SqlNumber(yellow), SqlNumber(black), SqlText(catName), catIndex, "");
            DBSvc.AccessDB instance = DBSvc.AccessDB.CreateInstance();
            var sqlHadX = "select SpecialColorID from SpecialColor where SpecialColorName =N'" + SqlText(name) + "'";
            DataSet ds = new DataSet();
            instance.FillDataSet(ds, "specialID", sqlHadX);
            DataTable dt = ds.Tables[0];
            if (dt.Rows.Count == 0)
            {
                int i = instance.Execute(sql);
                if (i != -1)
                {
                    Response.Output.WriteLine("0");
                    return;
                }
                Response.ClearContent();
                Response.Output.WriteLine("Insert Failed!");
            }
        }

        /// <summary>
        /// 导出专色
        /// </summary>
        private void ExportSpotColor()
        {
            var fileName = Request.Params.Get("fileName");
            string filePath = SpotFilePath(SpotConst.GetSpotColor(), fileName);
            IOUtils.WriteTxtFileToStream(filePath, Response.Output);
        }

        /// <summary>
        /// 导入专色
        /// </summary>
        private void ImportSpotColor()
        {
            try
            {
                string fileName = Request.Params.Get("fileName");
                string filePath = SpotFilePath(SpotConst.GetSpotColor(), fileName);
                IOUtils.WriteDataFromStream(Request.InputStream, filePath);
                Response.Output.WriteLine("0");
            }
            catch (Exception ex)
            {
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex);
            }

        }


        /// <summary>
        /// Lists every Spot of the requested catalog as "name:values" lines after the status "0",
        /// in the same format as GetSpotValue(string).
        /// </summary>
        private void GetSpotTableData()
        {
            string catalog = Request.Params.Get("catalog");
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            string path = serverRoot + "\\Resources\\Spots\\"; 
            var query = XElement.Load(SpotFilePath(path, catalog));
            Response.Output.WriteLine("0");
            var queryResult = query.Elements("Spot");
            for (int i = 0; i < queryResult.Count(); i++)
            {
                StringBuilder sb = new StringBuilder("");
                sb.Append(queryResult.ElementAt(i).Attribute("Name").Value).Append(":");
                var color = queryResult.ElementAt(i).Attribute("Value").Value.Split(' ');
                sb.Append(string.Join(":", color));
                Response.Output.WriteLine(sb.ToString());
            }
        }

        /// <summary>
        /// Writes "0", then hands the catalog folder, the ".spt" extension, the request body and
        /// the response writer to IOUtils.CheckFileExists, which produces the rest of the reply.
        /// </summary>
        private void CheckExists()
        {
            Response.Output.WriteLine("0");
            string serverRoot = ElecrocSvc.Instance.ServerRoot;
            string path = serverRoot + "\\Resources\\Spots\\"; 
            IOUtils.CheckFileExists(path, ".spt", Request.InputStream, Response.Output);
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Hooking Load here, before the Load event fires, is what makes Page_Load run for each
        /// request.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary> 
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
    }

}
