/*
 * Serves tone-curve requests dispatched by the act parameter. It can list curve files in the
 * TuneCurve resource folder by the separations they contain, or insert and update a curve's row in
 * the Curve table of a local SQL Server database and write the curve's XML file. It can also load
 * a curve back as key=value lines. Writing and loading share one per-separation text format,
 * "(name) info 0 curve", which Add and Update split into XML attributes and Load reassembles.
 * Curve files are built from the Sysdata\ColorTuneCurve.xml template, and each curve file path
 * passes CurveFilePath before use.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Beldevo.Brabetra.Client
{
    public class ToneCurve : System.Web.UI.Page
    {
        /// <summary>
        /// Joins listed curve names in listing responses, replacing the spaces used while
        /// collecting them.
        /// </summary>
        private const string fileSeparator = ":";
       

        /// <summary>
        /// Private handler, subscribed in InitializeComponent. A missing act returns an empty
        /// response; an unknown act returns an error text without a status line.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            String act = Request.Params.Get("act");
            if (act == null)
            {
                return;
            }
            try
            {
                if (act == "getGrayCurve")
                {
                    GetGrayCurve();
                }
                else if (act == "getCmykCurve")
                {
                    GetCmykCurve();
                }
                else if (act == "insert")
                {
                    AddColorToneCurve();
                }
                else if (act == "update")
                {
                    UpdateColorToneCurve();
                }
                else if (act == "loadColorToneCurve")
                {
                    LoadColorToneCurve();
                }
                else
                {
                    Response.Write("Error parameters");
                }
            }

            catch (Exception ex)
            {
                // Clears whatever the action already wrote, such as a leading 0, before reporting
                // -1.
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
                return;
            }
        }
        /// <summary>
        /// Reads every file in TuneCurve line by line. It records the file name once for each line
        /// that contains Separation="Gray", so a file with two such lines is listed twice. Names
        /// are collected space-separated and split at the end: a name containing a space comes back
        /// in pieces, and no match yields one empty string. On an I/O error it writes -1 and the
        /// message but still returns what it had collected.
        /// </summary>
        private string[] ListGrayCurve()
        {
            string root = ElecrocSvc.Instance.ServerRoot;
            string path = root + "\\Resources\\TuneCurve";
            DirectoryInfo mydir = new DirectoryInfo(path);
            string result = "";
            try
            {
                StreamReader sr = null;
                string line = "";
                foreach (FileInfo mydr in mydir.GetFiles())
                {
                    sr = new StreamReader(mydr.FullName);
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.IndexOf("Separation=\"Gray\"") != -1)
                        {
                            result = result + " " + mydr.Name;
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex.Message);
            }

            return result.Trim().Split(' ');
        }

        /// <summary>
        /// Writes a 0 line, then the names without .xml joined by the separator. Files Soft.xml and
        /// Hard.xml give Soft:Hard; with no gray curves, nothing follows the 0.
        /// </summary>
        private void GetGrayCurve()
        {
            string result = "";
            string[] array = ListGrayCurve();
            for (int i = 0; i < array.Length; i++)
            {
                // Replace removes .xml wherever it occurs in the name, not only at the end.
                result = result + array[i].Replace(".xml", "") + " ";
            }
            Response.Output.WriteLine("0");
            Response.Output.Write(result.Trim().Replace(" ", fileSeparator));
        }

        /// <summary>
        /// The same scan as ListGrayCurve, matching lines that contain Separation="Cyan" instead.
        /// </summary>
        private string[] ListCmykCurve()
        {
            string root = ElecrocSvc.Instance.ServerRoot;
            string path = root + "\\Resources\\TuneCurve";
            DirectoryInfo mydir = new DirectoryInfo(path);
            string result = "";
            try
            {
                StreamReader sr = null;
                string line = "";
                foreach (FileInfo mydr in mydir.GetFiles())
                {
                    sr = new StreamReader(mydr.FullName);
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.IndexOf("Separation=\"Cyan\"") != -1)
                        {
                            result = result + " " + mydr.Name;
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine(ex.Message);
            }
            return result.Trim().Split(' ');
        }

        /// <summary>
        /// The same output format as GetGrayCurve, for the files with a Cyan separation.
        /// </summary>
        private void GetCmykCurve()
        {
            string result = "";
            string[] array = ListCmykCurve();
            for (int i = 0; i < array.Length; i++)
            {
                result = result + array[i].Replace(".xml", "") + " ";
            }
            Response.Output.WriteLine("0");
            Response.Output.Write(result.Trim().Replace(" ", fileSeparator));
        }

        /// <summary>
        /// Each call returns a new, unopened connection to the Elecroc catalog on the local server
        /// using Windows authentication; callers open it and close it in their finally blocks.
        /// </summary>
        private SqlConnection GetSqlConnection()
        {
            string dataSource = "Integrated Security=true;initial catalog=Elecroc;data source=.";
            return new SqlConnection(dataSource);
        }
        /// <summary>
        /// A null value is stored as DBNull.Value because a SqlParameter whose Value is null counts
        /// as not supplied and the command fails. Missing request fields therefore become SQL NULL.
        /// </summary>
        private static void AddParameter(SqlCommand cmd, string name, string value)
        {
            cmd.Parameters.AddWithValue(name, (object)value ?? DBNull.Value);
        }
        /// <summary>
        /// Resolves curveName plus .xml under folder and throws ArgumentException unless the result
        /// stays inside folder. The trailing separator matters: without it, a base of C:\R\Tune
        /// would also accept C:\R\TuneOld\x.xml. For example, Gray1 gives &lt;folder&gt;\Gray1.xml,
        /// while ..\Sysdata\x resolves outside the folder and is rejected.
        /// </summary>
        private static string CurveFilePath(string folder, string curveName)
        {
            string baseDir = Path.GetFullPath(folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, curveName + ".xml"));
            // The prefix test ignores case, as Windows paths do.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid curve name");
            }
            return fullPath;
        }
        /// <summary>
        /// Builds the insert or update text for the Curve table. When cmd is given, it adds one
        /// parameter per request field; with cmd null it only returns the text, which the insert
        /// error path prints. Any other mode gives an empty string. TimeStemp is the server's
        /// current time in invariant-culture format, and the update text leaves that column as it
        /// is.
        /// </summary>
        private string ConstructSql(string mode, SqlCommand cmd)
        {
            StringBuilder strSql1 = new StringBuilder();
            string curveName = Request.Params.Get("CurveName");
            string creator = Request.Params.Get("Creator");
            string deviceName = Request.Params.Get("DeviceName");
            string time = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);
            string deviceColorMode = Request.Params.Get("DeviceColorMode");
            string curveType = Request.Params.Get("CurveType");
            string resX = Request.Params.Get("ResX");
            string resY = Request.Params.Get("ResY");
            string dotType = Request.Params.Get("DotType");
            string screenFreq = Request.Params.Get("ScreenFreq");
            string exposure = Request.Params.Get("Exposure");
            string ignoreRes = Request.Params.Get("IgnoreRes");
            string ignoreDotType = Request.Params.Get("IgnoreDotType");
            string ignoreExpos = Request.Params.Get("IgnoreExpos");
            string sameValue = Request.Params.Get("SameValue");
            string ignoreFreq = Request.Params.Get("IgnoreFreq");
            if (mode == "insert")
            {
                strSql1.Append("insert into Curve (CurveName, Creator, TimeStemp, DeviceName, DeviceColorMode, CurveType, ResX, ResY, DotType, ScreenFreq, Exposure, IgnoreRes, IgnoreDotType, IgnoreFreq, IgnoreExpos, SameValue)");
                strSql1.Append(" values(@CurveName,@Creator,@TimeStemp,@DeviceName,@DeviceColorMode,@CurveType,@ResX,@ResY,@DotType,@ScreenFreq,@Exposure,@IgnoreRes,@IgnoreDotType,@IgnoreFreq,@IgnoreExpos,@SameValue)");
            }
            else if (mode == "update") 
            {
                // ID is read only for update, where it selects the row.
                string id = Request.Params.Get("ID");
                strSql1.Append("update Curve set CurveName=@CurveName,Creator=@Creator,DeviceName=@DeviceName,DeviceColorMode=@DeviceColorMode,CurveType=@CurveType,ResX=@ResX,ResY=@ResY,DotType=@DotType,ScreenFreq=@ScreenFreq,Exposure=@Exposure,IgnoreRes=@IgnoreRes,IgnoreDotType=@IgnoreDotType,IgnoreFreq=@IgnoreFreq,IgnoreExpos=@IgnoreExpos,SameValue=@SameValue");
                strSql1.Append(" where id=@ID");
                if (cmd != null)
                {
                    AddParameter(cmd, "@ID", id);
                }
            }
            if (cmd != null)
            {
                AddParameter(cmd, "@CurveName", curveName);
                AddParameter(cmd, "@Creator", creator);
                AddParameter(cmd, "@TimeStemp", time);
                AddParameter(cmd, "@DeviceName", deviceName);
                AddParameter(cmd, "@DeviceColorMode", deviceColorMode);
                AddParameter(cmd, "@CurveType", curveType);
                AddParameter(cmd, "@ResX", resX);
                AddParameter(cmd, "@ResY", resY);
                AddParameter(cmd, "@DotType", dotType);
                AddParameter(cmd, "@ScreenFreq", screenFreq);
                AddParameter(cmd, "@Exposure", exposure);
                AddParameter(cmd, "@IgnoreRes", ignoreRes);
                AddParameter(cmd, "@IgnoreDotType", ignoreDotType);
                AddParameter(cmd, "@IgnoreFreq", ignoreFreq);
                AddParameter(cmd, "@IgnoreExpos", ignoreExpos);
                AddParameter(cmd, "@SameValue", sameValue);
            }
            return strSql1.ToString();
        }
        /// <summary>
        /// Inserts the curve's row, reads back its ID, then writes the curve XML file; a successful
        /// response is id=&lt;ID&gt;. The path is checked before the insert, so an invalid
        /// CurveName fails before the database changes. Because the insert comes first, a failure
        /// while building or saving the XML leaves the new row in place.
        /// </summary>
        private void AddColorToneCurve()
        {
            SqlConnection conn = null;
            try
            {
                string curveName = Request.Params.Get("CurveName");
                string curveType = Request.Params.Get("CurveType");
                string directValue = Request.Params.Get("DirectValue");
                string scp = Request.Params.Get("StandardNumbers");
                string[] standardSeparation = Request.Params.GetValues("StandardSeparation");
                string[] spotSeparation = Request.Params.GetValues("SpotSeparation");
                String isToneCurveString = Request.Params.Get("IsToneCurve");
                if (isToneCurveString != null)
                {
                    isToneCurveString.Equals("True");

                }
                string[] controlPoints = Request.Params.GetValues("ControlPoints");

                string path = "";
                // CurveType 0 maps to CalibrationCurve and 1 to TuneCurve; anything else,
                // including a missing value, maps to PressCurve. LoadColorToneCurve uses the same
                // mapping.
                if (curveType == "0")//校正曲线
                {
                    path = CurveFilePath(ElecrocSvc.Instance.ServerRoot + "\\Resources\\CalibrationCurve\\", curveName);
                }
                else if (curveType == "1")//调节曲线
                {
                    path = CurveFilePath(ElecrocSvc.Instance.ServerRoot + "\\Resources\\TuneCurve\\", curveName);
                }
                else
                {
                    path = CurveFilePath(ElecrocSvc.Instance.ServerRoot + "\\Resources\\PressCurve\\", curveName);
                }

                conn = GetSqlConnection();
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = this.ConstructSql("insert", cmd);
                cmd.ExecuteNonQuery();

                // Finds the new row by name. If several rows share the name, the loop keeps the
                // last one read; with none, ppid stays -1.
                string strSql2 = "select ID from Curve where CurveName=@CurveName";
                cmd = new SqlCommand(strSql2, conn);
                AddParameter(cmd, "@CurveName", curveName);
                SqlDataReader dataReader = cmd.ExecuteReader();
                int ppid = -1;
                while (dataReader.Read())
                {
                    ppid = (int)dataReader[0];
                }

                // The template is only read. The new set is appended to the in-memory copy and
                // saved under the curve path, so the curve file holds the template's content plus
                // this set.
                string filePathName = ElecrocSvc.Instance.ServerRoot + "\\Sysdata\\ColorTuneCurve.xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(filePathName);
                XmlElement transferCurveSet = doc.CreateElement("TransferCurveSet");
                transferCurveSet.SetAttribute("Name", curveName);
                transferCurveSet.SetAttribute("DirectValue", directValue);
                bool haveCp = false;
                String isToneCurveParam = Request.Params.Get("IsToneCurve");
                // Only the exact lowercase true, after trimming, turns control points on. The flag
                // is stored as True, the form LoadColorToneCurve checks for.
                if (isToneCurveParam != null && isToneCurveParam.Trim() == "true")
                {
                    haveCp = true;
                }
                if (haveCp)
                {
                    transferCurveSet.SetAttribute("IsToneCurve", "True");
                }

                // StandardSeparation must be sent, since a null array throws here; SpotSeparation
                // below falls back to an empty array.
                foreach (string sep in standardSeparation)
                {
                    XmlElement transferCurve = doc.CreateElement("TransferCurve");
                    int p = sep.IndexOf(")");
                    // Parsing example: for "(Cyan) 255 0 10 20", p is 5 and Separation is Cyan.
                    // Info is 255, the first token after ") ". Dropping two tokens leaves Curve
                    // "10 20". The text needs a ')' and at least two spaces after it, or Substring
                    // throws.
                    string seps = sep.Substring(1, p - 1);
                    transferCurve.SetAttribute("Separation", seps);
                    string info = sep.Substring(p + 2);
                    transferCurve.SetAttribute("Info", info.Substring(0, info.IndexOf(' ')));
                    transferCurve.SetAttribute("SpotColor", "0");
                    info = info.Substring(info.IndexOf(' ') + 1);
                    info = info.Substring(info.IndexOf(' ') + 1);
                    transferCurve.SetAttribute("Curve", info);
                    if (haveCp)
                    {
                        // ControlPoints must be sent when IsToneCurve is true. An entry matches by
                        // prefix and has the separation name removed, e.g. "Cyan 0,0 50,60" gives
                        // "0,0 50,60". If several entries match, the last one wins.
                        foreach (string cp in controlPoints)
                        {
                            if (cp.StartsWith(seps))
                            {
                                transferCurve.SetAttribute("ControlPoints", cp.Replace(seps, "").Trim());
                            }
                        }
                    }
                    transferCurveSet.AppendChild(transferCurve);
                }
                foreach (string sep in spotSeparation ?? new string[0])
                {
                    XmlElement transferCurve = doc.CreateElement("TransferCurve");
                    int p = sep.IndexOf(")");
                    string seps = sep.Substring(1, p - 1);
                    transferCurve.SetAttribute("Separation", seps);
                    string info = sep.Substring(p + 2);
                    transferCurve.SetAttribute("Info", info.Substring(0, info.IndexOf(' ')));
                    // Parsed the same way as standard separations; only SpotColor differs, and
                    // Load uses it to sort curves back into the two groups.
                    transferCurve.SetAttribute("SpotColor", "1");
                    info = info.Substring(info.IndexOf(' ') + 1);
                    info = info.Substring(info.IndexOf(' ') + 1);
                    transferCurve.SetAttribute("Curve", info);
                    if (haveCp)
                    {
                        foreach (string cp in controlPoints)
                        {
                            if (cp.StartsWith(seps))
                            {
                                transferCurve.SetAttribute("ControlPoints", cp.Replace(seps, "").Trim());
                            }
                        }
                    }
                    transferCurveSet.AppendChild(transferCurve);
                }
                doc.DocumentElement.AppendChild(transferCurveSet);
                // With a null encoding XmlTextWriter writes UTF-8, and any existing file at path
                // is overwritten.
                XmlTextWriter writer = new XmlTextWriter(path, null);
                writer.Formatting = Formatting.Indented;
                doc.WriteContentTo(writer);
                writer.Close();
                Response.ClearContent();
                // The response is cleared first so the body is just id=<ID>.
                Response.Output.WriteLine("id=" + ppid);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine("" + -1);
                // On failure the insert text, built without parameters, is echoed before the
                // message.
                Response.Output.WriteLine(this.ConstructSql("insert", null));
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            
        }
        /// <summary>
        /// Updates only SameValue in the Curve rows named curveName, then rebuilds the XML as
        /// AddColorToneCurve does and replaces the file. The file always goes to TuneCurve,
        /// whatever the curve's type. The response is a 0 line, or -1 with the error after a clear.
        /// </summary>
        private void UpdateColorToneCurve()
        {

            SqlConnection conn = null;
            try
            {
                Response.Output.WriteLine("0");
                // Request.Params lookups ignore case, so curveName reads the same field as
                // CurveName elsewhere.
                string curveName = Request.Params.Get("curveName");
                string sameValue = Request.Params.Get("SameValue");
                string directValue = Request.Params.Get("DirectValue");
                string[] standardSeparation = Request.Params.GetValues("StandardSeparation");
                string[] spotSeparation = Request.Params.GetValues("SpotSeparation");
                String isToneCurveString = Request.Params.Get("IsToneCurve");
                string[] controlPoints = Request.Params.GetValues("ControlPoints");
                string result = "update Curve set SameValue=@SameValue where CurveName=@CurveName"; 
                string path3 = ElecrocSvc.Instance.ServerRoot + "\\Resources\\TuneCurve\\";
                // The path is checked before the UPDATE runs, so an invalid name changes nothing.
                string path2 = CurveFilePath(path3, curveName);
                conn = GetSqlConnection();
                conn.Open();
                SqlCommand cmd = new SqlCommand(result, conn);
                AddParameter(cmd, "@SameValue", sameValue);
                AddParameter(cmd, "@CurveName", curveName);
                cmd.ExecuteNonQuery();
                string filePathName = ElecrocSvc.Instance.ServerRoot + "\\Sysdata\\ColorTuneCurve.xml";
                XmlDocument doc = new XmlDocument();
                doc.Load(filePathName);
                XmlElement transferCurveSet = doc.CreateElement("TransferCurveSet");
                transferCurveSet.SetAttribute("Name", curveName);
                transferCurveSet.SetAttribute("DirectValue", directValue);
                bool haveCp = false;
                if (isToneCurveString != null && isToneCurveString.Trim()=="true")
                {
                    haveCp = true;
                }
                if (haveCp)
                {
                    transferCurveSet.SetAttribute("IsToneCurve", "True");
                }

                foreach (string sep in standardSeparation)
                {
                    XmlElement transferCurve = doc.CreateElement("TransferCurve");
                    int p = sep.IndexOf(")");
                    string seps = sep.Substring(1, p - 1);
                    transferCurve.SetAttribute("Separation", seps);
                    string info = sep.Substring(p + 2);
                    transferCurve.SetAttribute("Info", info.Substring(0, info.IndexOf(' ')));
                    transferCurve.SetAttribute("SpotColor", "0");
                    info = info.Substring(info.IndexOf(' ') + 1);
                    info = info.Substring(info.IndexOf(' ') + 1);
                    transferCurve.SetAttribute("Curve", info);
                    if (haveCp)
                    {
                        foreach (string cp in controlPoints)
                        {
                            if (cp.StartsWith(seps))
                            {
                                transferCurve.SetAttribute("ControlPoints", cp.Replace(seps, "").Trim());
                            }
                        }
                    }
                    transferCurveSet.AppendChild(transferCurve);
                }
                foreach (string sep in spotSeparation ?? new string[0])
                {
                    XmlElement transferCurve = doc.CreateElement("TransferCurve");
                    int p = sep.IndexOf(")");
                    string seps = sep.Substring(1, p - 1);
                    transferCurve.SetAttribute("Separation", seps);
                    string info = sep.Substring(p + 2);
                    transferCurve.SetAttribute("Info", info.Substring(0, info.IndexOf(' ')));
                    transferCurve.SetAttribute("SpotColor", "1");
                    info = info.Substring(info.IndexOf(' ') + 1);
                    info = info.Substring(info.IndexOf(' ') + 1);
                    transferCurve.SetAttribute("Curve", info);
                    if (haveCp)
                    {
                        foreach (string cp in controlPoints)
                        {
                            if (cp.StartsWith(seps))
                            {
                                transferCurve.SetAttribute("ControlPoints", cp.Replace(seps, "").Trim());
                            }
                        }
                    }
                    transferCurveSet.AppendChild(transferCurve);
                }
                doc.DocumentElement.AppendChild(transferCurveSet);
                string path = path2;
                FileInfo fi = new FileInfo(path2);
                // Deleting a missing file does not throw, so a name with no file yet also works;
                // the writer then creates it.
                fi.Delete();
                XmlTextWriter writer = new XmlTextWriter(path, null);
                writer.Formatting = Formatting.Indented;
                doc.WriteContentTo(writer);
                writer.Close();
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine("" + -1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Answers with an INI-style [Calibration] section. It writes the ID, then each Curve
        /// column read by position, so the output depends on the table's column order. Then, for
        /// every TransferCurveSet in the file, it writes DirectValue, Negative, IsToneCurve and one
        /// line per TransferCurve. With no matching row, curveName stays empty and curveType falls
        /// through to PressCurve.
        /// </summary>
        private void LoadColorToneCurve()
        {
            string id = Request.Params.Get("ID");
            string curveType = "";
            string curveName = "";

            SqlConnection conn = null;
            try
            {
                Response.Output.WriteLine("[Calibration]");
                Response.Output.WriteLine("ID=" + id);
                conn = GetSqlConnection();
                conn.Open();
                string str = "select * from Curve where ID=@ID";
                SqlCommand sql = new SqlCommand(str, conn);
                AddParameter(sql, "@ID", id);
                SqlDataReader result = sql.ExecuteReader();
                while (result.Read())
                {
                    // GetString needs a non-null string in column 1; the other columns go through
                    // ToString, so a NULL prints as empty.
                    curveName = result.GetString(1).Trim();
                    Response.Output.WriteLine("CurveName=" + curveName);
                    Response.Output.WriteLine("Creator=" + result.GetValue(2).ToString().Trim());
                    Response.Output.WriteLine("TimeStemp=" + result.GetValue(3).ToString().Trim());
                    Response.Output.WriteLine("DeviceName=" + result.GetValue(4).ToString().Trim());
                    Response.Output.WriteLine("DeviceColorMode=" + result.GetValue(5).ToString().Trim());
                    curveType = result.GetValue(6).ToString().Trim();
                    Response.Output.WriteLine("CurveType=" + curveType);
                    Response.Output.WriteLine("ResX=" + result.GetValue(7).ToString().Trim());
                    Response.Output.WriteLine("ResY=" + result.GetValue(8).ToString().Trim());
                    Response.Output.WriteLine("DotType=" + result.GetValue(9).ToString().Trim());
                    Response.Output.WriteLine("ScreenFreq=" + result.GetValue(10).ToString().Trim());
                    Response.Output.WriteLine("Exposure=" + result.GetValue(11).ToString().Trim());
                    Response.Output.WriteLine("IgnoreRes=" + result.GetValue(12).ToString().Trim());
                    Response.Output.WriteLine("IgnoreDotType=" + result.GetValue(13).ToString().Trim());
                    Response.Output.WriteLine("IgnoreFreq=" + result.GetValue(14).ToString().Trim());
                    Response.Output.WriteLine("IgnoreExpos=" + result.GetValue(15).ToString().Trim());
                    Response.Output.WriteLine("SameValue=" + result.GetValue(16).ToString().Trim());
                }
                // Same type-to-folder mapping as AddColorToneCurve.
                string filepath = ElecrocSvc.Instance.ServerRoot + "\\Resources\\";
                if (curveType == "0")
                {
                    filepath = filepath + "CalibrationCurve\\";
                }
                else if (curveType == "1")
                {
                    filepath = filepath + "TuneCurve\\";
                }
                else
                {
                    filepath = filepath + "PressCurve\\";
                }
                filepath = CurveFilePath(filepath, curveName);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filepath);
                // GetElementsByTagName searches the whole document, so any set carried over from
                // the template is printed too, each as its own block.
                XmlNodeList root = xmlDoc.GetElementsByTagName("TransferCurveSet");
                foreach (XmlNode childnode in root)
                {
                    XmlElement xe = (XmlElement)childnode;
                    Response.Output.WriteLine("DirectValue=" + xe.GetAttribute("DirectValue").Trim());
                    string negative = "";
                    if ((negative = xe.GetAttribute("Negative")) == null)
                    {
                        negative = "false";
                    }
                    Response.Output.WriteLine("Negative=" + negative.Trim());
                    string isToneCurveStr = xe.GetAttribute("IsToneCurve").Trim();
                    // Only the exact value True, as Add and Update write it, turns on the
                    // control-point lines.
                    bool isToneCurve = !isToneCurveStr.Equals(string.Empty) && isToneCurveStr.Equals("True");
                    Response.Output.WriteLine("IsToneCurve=" + isToneCurve);
                    int standardCount = 0, spotCount = 0;
                    XmlNodeList xl = xe.GetElementsByTagName("TransferCurve");
                    foreach (XmlNode child in xl)
                    {

                        XmlElement xee = (XmlElement)child;
                        string seperation = xee.GetAttribute("Separation").Trim();
                        string spotColor = xee.GetAttribute("SpotColor").Trim();
                        string info = xee.GetAttribute("Info").Trim();
                        string curve = xee.GetAttribute("Curve").Trim();
                        // A missing Info attribute is replaced by the default 16777215.
                        if (info == null || info.Length < 1)
                        {
                            info = "16777215";
                        }
                        if (spotColor == "0")//standard colors
                        {
                            // Rebuilds the input format: Separation Cyan, Info 255 and Curve "10
                            // 20" give StandardSeparation0=(Cyan) 255 0 10 20. The middle token is
                            // always written as 0.
                            string stand = "StandardSeparation" + standardCount + "=" + "(" + seperation + ") " + info + " 0 " + curve;
                            Response.Output.WriteLine(stand);
                            if (isToneCurve)
                            {
                                string scp = "StandardSeparation_CP" + standardCount + "=" + xee.GetAttribute("ControlPoints").Trim();
                                Response.Output.WriteLine(scp);
                            }
                            standardCount++;
                        }
                        else//spot colors
                        {
                            string stand = "SpotSeparation" + spotCount + "=" + "(" + seperation + ") " + info + " 0 " + curve;
                            Response.Output.WriteLine(stand);
                            if (isToneCurve)
                            {
                                string scp = "SpotSeparation_CP" + spotCount + "=" + xee.GetAttribute("ControlPoints").Trim();
                                Response.Output.WriteLine(scp);
                            }
                            spotCount++;
                        }
                    }
                    // The counts restart for each set and are printed after its curves; they give
                    // the number of indexed lines above.
                    Response.Output.WriteLine("StandardNumbers="+ standardCount);
                    Response.Output.WriteLine("SpotNumbers="+ spotCount);
                    
                }
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine("" + -1);
                Response.Output.WriteLine(ex.Message);
                Response.Output.WriteLine(ex.StackTrace);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Subscribes the private Page_Load before base initialization so that it runs when the
        /// page raises Load.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
