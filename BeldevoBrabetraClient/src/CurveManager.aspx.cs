/*
 * Serves a text-based HTTP protocol for managing curve files and their records in the curve table,
 * chosen by the "act" request parameter in Page_Load. Export writes a curve XML file, a "------"
 * line, then one "Column=value" line per column of the matching database rows, and import reads
 * that same layout back into a file and a parameterized insert. Other actions check which named
 * curves exist on disk, remove curves from disk and database, convert an uploaded tone-curve file
 * through a native library into a five-separation XML plus a fixed database row, and list the
 * screening families granted to a machine. Curve files live under
 * ServerRoot\Resources\<folder>\<name>.xml, with the folder picked from the curve type. Database
 * rows are keyed by CurveName, and imports delete that name's rows before inserting, so importing
 * a name replaces it. Most actions start their reply with a status line, 0 for success or -1 for
 * failure.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Xml;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Beldevo.Brabetra.DBSvc;
using Beldevo.Brabetra.Util;
using Beldevo.Brabetra;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Text;

namespace Beldevo.Brabetra.Client
{
    /// <summary>
    /// Page used only as a request handler: all output is plain text written to Response.Output,
    /// and the page has no controls.
    /// </summary>
    public class CurveManager : System.Web.UI.Page
    {
        /// <summary>
        /// Marks the end of the XML part in both export and import, so an XML line equal to this
        /// text would end the XML part early on import.
        /// </summary>
        private const string lineSeparator = "------";
        /// <summary>
        /// Status values written as the first response line: -1 for failure and 0 for success.
        /// </summary>
        private const int ERROR_CODE = -1;
        private const int VALID_CODE = 0;
        /// <summary>
        /// Values compared against the curveType parameter to pick the Resources subfolder; any
        /// other value leaves the folder segment of the path empty.
        /// </summary>
        private const string CALIBRATION_CURVE = "CALIBRATION_CURVE";
        private const string PRESS_CURVE = "PRESS_CURVE";
        private const string TONE_CURVE = "TONE_CURVE";

        /// <summary>
        /// Native entry point called only from ImportProofCurve, which passes a file path, three
        /// integers and two preallocated arrays, then reads floats up to index 1123 and ints up to
        /// index 399 out of those arrays after the call.
        /// </summary>
        [DllImport("TuneMap.dll", EntryPoint = "DoMap")]
        private static extern void DoMap(string path, int i, int j, int curveType, float[] fa, int[] ctrlPoints);
        /// <summary>
        /// Routes each request by its "act" value. A missing or unknown value produces an empty
        /// body. Any exception escaping a handler is reported here as -1 followed by the exception
        /// text.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // 在此处放置用户代码以初始化页面
            string actionType = Request.Params.Get("act");
            // A request without "act" gets an empty response, with no status line.
            if (actionType == null)
                return;
            try
            {
                // Each branch reads its own parameters from Request.Params, which looks in the
                // query string, form fields, cookies and server variables.
                if (actionType == "exportCurve")
                {
                    string curveName = Request.Params["curveName"];
                    string curveType = Request.Params["curveType"];
                    // Argument order here is type then name, while ImportCurveRes takes name then
                    // type.
                    ExportCurveRes(curveType, curveName);
                }
                else if (actionType == "importCurve")
                {
                    string curveName = Request.Params["curveName"];
                    string curveType = Request.Params["curveType"];
                    string deviceName = Request.Params["deviceName"];
                    // deviceName replaces whatever DeviceName value the uploaded record carries.
                    ImportCurveRes(curveName, curveType, deviceName);
                }
                else if (actionType == "checkExist")
                {
                    string curveType = Request.Params["curveType"];
                    // The curve names to check come from the request body, not from a parameter.
                    CheckExistRes(curveType);
                }
                else if (actionType == "remove")
                {
                    string curveType = Request.Params["curveType"];
                    // Names to remove also come from the request body, separated by ':'.
                    RemoveCurveRes(curveType);
                }
                else if (actionType == "getEagleFamScreen") {
                    this.GetEagleFamScreen();
                }
                else if (actionType == "importEagleProofCurve") {
                    this.ImportProofCurve();
                }
            }
            catch (Exception ex)
            {
                // Clears anything still buffered so the client reads -1 first; output already sent
                // by an earlier Flush, as in ExportCurveRes, is not removed.
                Response.ClearContent();
                Response.Output.WriteLine(ERROR_CODE);//错误
                Response.Output.WriteLine(ex);
            }
        }
        /// <summary>
        /// Packs a 100-value curve into 24 space-separated floats. Slots 0, 1 and 3 are copied
        /// directly, slot 2 stays 0, and slots 4 to 21 take every fifth source value. Slots 22 and
        /// 23 take source values 97 and 99. Each float is turned into text with the current
        /// culture's format.
        /// </summary>
        private string ProofToneCurveToElecrocToneCurve(float[] fa)
        {
            float[] elecrocCurve = new float[24];
            elecrocCurve[0] = fa[0];    //起始值
            elecrocCurve[1] = fa[1];    //终点值
            elecrocCurve[3] = fa[3];    //50%值
            for (int i = 1; i < 20; i++)
            {
                // Worked example: i=1 puts fa[5] in slot 4, and i=19 puts fa[95] in slot 22, which
                // the next line then overwrites.
                elecrocCurve[3 + i] = fa[5 * i];
            }
            // Replaces the fa[95] value that the loop just wrote into slot 22.
            elecrocCurve[22] = fa[97];   //混合比例开始点
            elecrocCurve[23] = fa[99];   //混合比例结束点
            StringBuilder sb = new StringBuilder(250);
            foreach (float obj in elecrocCurve)
            {
                float f = (float)obj;
                sb.Append(f + " ");
            }
            // TrimEnd removes the single trailing space left by the loop.
            return sb.ToString().TrimEnd();
        }
        /// <summary>
        /// Reads up to 40 (x, y) pairs from the first 80 ints and stops at the first pair whose x
        /// is -1. For example, {0,0,50,48,100,100,-1,...} gives "0,0 50,48 100,100", and a leading
        /// -1 gives an empty string.
        /// </summary>
        private string GetProofToneCurveCtrlPoints(int[] cp)
        {
            StringBuilder sb = new StringBuilder(100);
            for (int i = 0; i < 80; i += 2)
            {
                if (cp[i] == -1)
                    break;
                sb.Append(cp[i] + "," + cp[i + 1] + " ");
            }
            return sb.ToString().TrimEnd();
        }
        /// <summary>
        /// Saves the request body as a temporary .tuv file and passes it to DoMap. It then slices
        /// the filled arrays into five curves, deletes the temporary file and writes a
        /// TransferCurveSet XML. Finally it inserts a curve row with fixed column values and
        /// reports success. An empty or missing name returns with no output at all.
        /// </summary>
        private void ImportProofCurve()
        {
            string curveName = Request.Params.Get("curveName");
            if (curveName == null || curveName == "")
            {
                return;
            }
            string serverPath = ElecrocSvc.Instance.ServerRoot;
            string tuneCurveDir = serverPath + "\\Resources\\TuneCurve\\";
            Stream package = Request.InputStream;
            // Only the bytes returned by this single Read call are saved, at most 1 MiB (1,048,576
            // bytes).
            byte[] buf = new byte[1024 * 1024];
            int retLen = package.Read(buf, 0, buf.Length);
            // Rejects a name containing directory parts before it is used to create any file.
            EnsurePlainCurveName(curveName);
            // FileMode.Create overwrites an existing .tuv of the same name.
            Stream stream = new FileStream(tuneCurveDir + curveName + ".tuv", FileMode.Create);
            stream.Write(buf, 0, retLen);
            stream.Close();

            // These sizes match what is read back below: five float blocks 256 apart, and five int
            // blocks of 80.
            float[] fa = new float[1280];
            int[] ctrlPoints = new int[400];
            string curveFileName = tuneCurveDir + curveName + ".tuv";
            DoMap(curveFileName, 1, 1, 2, fa, ctrlPoints);
            float[] fIncurve = new float[100];
            float[] fMacurve = new float[100];
            float[] fYecurve = new float[100];
            float[] fKecurve = new float[100];
            float[] faToneCurve = new float[100];

            // Float blocks start at 0, 256, 512, 768 and 1024, and only the first 100 values of
            // each are kept. The first four feed the Cyan, Magenta, Yellow and Black elements, and
            // the fifth feeds the default-separation element.
            Array.Copy(fa, 0, fIncurve, 0, 100);
            Array.Copy(fa, 256, fMacurve, 0, 100);
            Array.Copy(fa, 512, fYecurve, 0, 100);
            Array.Copy(fa, 768, fKecurve, 0, 100);
            Array.Copy(fa, 1024, faToneCurve, 0, 100);

            int[] iNctrlPoints = new int[80];
            int[] iMactrlPoints = new int[80];
            int[] iYectrlPoints = new int[80];
            int[] iKectrlPoints = new int[80];
            int[] faTonectrlPoints = new int[80];

            // Control-point blocks are 80 ints each (40 pairs) at offsets 0, 80, 160, 240 and 320,
            // in the same separation order as the curves.
            Array.Copy(ctrlPoints, 0, iNctrlPoints, 0, 80);
            Array.Copy(ctrlPoints, 80, iMactrlPoints, 0, 80);
            Array.Copy(ctrlPoints, 160, iYectrlPoints, 0, 80);
            Array.Copy(ctrlPoints, 240, iKectrlPoints, 0, 80);
            Array.Copy(ctrlPoints, 320, faTonectrlPoints, 0, 80);
            // The temporary file is removed only after its data has been copied out; an exception
            // earlier in this method leaves it on disk.
            File.Delete(curveFileName);

            // isR stays false here, so the inserted SameValue column is always 0.
            bool isR = false;

            string xmlPath = tuneCurveDir + curveName + ".xml";
            XmlDocument doc = new XmlDocument();
            // Five placeholder elements, c_str through r_str, each with an empty value attribute,
            // are written ahead of the curve set.
            doc.LoadXml("<Parameters/>");
            XmlElement root = doc.DocumentElement;
            XmlElement ele = doc.CreateElement("c_str");
            ele.SetAttribute("value", "");
            root.AppendChild(ele);
            ele = doc.CreateElement("m_str");
            ele.SetAttribute("value", "");
            root.AppendChild(ele);
            ele = doc.CreateElement("y_str");
            ele.SetAttribute("value", "");
            root.AppendChild(ele);
            ele = doc.CreateElement("k_str");
            ele.SetAttribute("value", "");
            root.AppendChild(ele);
            ele = doc.CreateElement("r_str");
            ele.SetAttribute("value", "");
            root.AppendChild(ele);

            // The set's Name matches the database CurveName, the same pairing that ImportCurveRes
            // keeps when it renames sets on import.
            XmlElement transferCurveSetEle = doc.CreateElement("TransferCurveSet");
            transferCurveSetEle.SetAttribute("Name", curveName);
            transferCurveSetEle.SetAttribute("DirectValue", "0");
            transferCurveSetEle.SetAttribute("IsToneCurve", "True");
            root.AppendChild(transferCurveSetEle);
            // Index 0 writes the default separation with SpotColor 1, and indexes 1 to 4 write
            // Cyan, Magenta, Yellow and Black with SpotColor 0.
            for (int i = 0; i < 5; i++) {
                ele = doc.CreateElement("TransferCurve");
                ele.SetAttribute("Info", "2048");
                switch (i) {
                    case 0:
                        ele.SetAttribute("SpotColor", "1");
                        ele.SetAttribute("Separation", "Default Separation");
                        ele.SetAttribute("Curve", ProofToneCurveToElecrocToneCurve(faToneCurve));
                        ele.SetAttribute("ControlPoints", GetProofToneCurveCtrlPoints(faTonectrlPoints));
                        break;
                    case 1:
                        ele.SetAttribute("SpotColor", "0");
                        ele.SetAttribute("Separation", "Cyan");
                        ele.SetAttribute("Curve", ProofToneCurveToElecrocToneCurve(fIncurve));
                        ele.SetAttribute("ControlPoints", GetProofToneCurveCtrlPoints(iNctrlPoints));
                        break;
                    case 2:
                        ele.SetAttribute("SpotColor", "0");
                        ele.SetAttribute("Separation", "Magenta");
                        ele.SetAttribute("Curve", ProofToneCurveToElecrocToneCurve(fMacurve));
                        ele.SetAttribute("ControlPoints", GetProofToneCurveCtrlPoints(iMactrlPoints));
                        break;
                    case 3:
                        ele.SetAttribute("SpotColor", "0");
                        ele.SetAttribute("Separation", "Yellow");
                        ele.SetAttribute("Curve", ProofToneCurveToElecrocToneCurve(fYecurve));
                        ele.SetAttribute("ControlPoints", GetProofToneCurveCtrlPoints(iYectrlPoints));
                        break;
                    case 4:
                        ele.SetAttribute("SpotColor", "0");
                        ele.SetAttribute("Separation", "Black");
                        ele.SetAttribute("Curve", ProofToneCurveToElecrocToneCurve(fKecurve));
                        ele.SetAttribute("ControlPoints", GetProofToneCurveCtrlPoints(iKectrlPoints));
                        break;
                }
                transferCurveSetEle.AppendChild(ele);
            }
            // Overwrites any existing XML of the same name in the tone-curve folder.
            doc.Save(xmlPath);

            // Only the curve name is a parameter; the timestamp is DateTime.Now turned into text
            // with the current culture, and every other column is a fixed literal.
            string insert = "insert into curve( CurveName,Creator,TimeStemp,DeviceName,DeviceColorMode,CurveType,ResX,ResY,DotType,ScreenFreq,Exposure,IgnoreRes,IgnoreDotType," +
                "IgnoreFreq,IgnoreExpos,SameValue) values(@CurveName,1,'" + DateTime.Now + "',-2,2,1,300,300,'Round',133,0,1,1,1,1," + (isR ? "1" : "0") + ")";
            // ImportCurveSQL deletes existing rows for this name first, so a repeated import
            // replaces the record.
            ImportCurveSQL(curveName, insert);
            SucceedOutput();
        }
        /// <summary>
        /// Streams the XML file line by line, writes the separator and flushes. It then writes one
        /// "Column=value" line for every column of every row with this name. String values are
        /// wrapped in single quotes, dates are quoted in invariant format, and other types use
        /// ToString. A null non-string value becomes "Column=", which ToParameterValue turns back
        /// into DBNull on import. A null string becomes '', which imports as an empty string. No
        /// success code is written.
        /// </summary>
        private void ExportCurveRes(string curveType, string curveName)
        {
            //导出说明:输出的前半部分为曲线xml文件，输入后半部分为数据库中的curve表中记录
            TextWriter writer = Response.Output;

            string path = "";
            if (curveType == CALIBRATION_CURVE)
                path = "CalibrationCurve";
            else if (curveType == PRESS_CURVE)
                path = "PressCurve";
            else if (curveType == TONE_CURVE)
                path = "TuneCurve";
            EnsurePlainCurveName(curveName);
            string fileName = ElecrocSvc.Instance.ServerRoot + "\\Resources\\" + path + "\\" + curveName + ".xml";
            // A missing file makes this constructor throw before anything is written, and
            // Page_Load then answers -1.
            StreamReader sr = new StreamReader(fileName);
            string strLine = "";
            while ((strLine = sr.ReadLine()) != null)
            {
                writer.WriteLine(strLine);
            }
            sr.Close();

            writer.WriteLine(lineSeparator);
            // After this Flush the XML part has been sent, so a later error only appends -1 and a
            // message after it.
            writer.Flush();

            ////导出曲线相关信息（插入sql语句部分）
            String connectstring = "Integrated Security=true;initial catalog=Elecroc;data source=.";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(connectstring);
                conn.Open();
                string sql = "select * from curve where CurveName=@CurveName";
                SqlDataAdapter da = new SqlDataAdapter(sql, conn);
                // A null name is bound as DBNull, and "CurveName = NULL" matches no rows, so only
                // the XML and separator would be sent.
                da.SelectCommand.Parameters.AddWithValue("@CurveName", (object)curveName ?? DBNull.Value);
                DataSet ds = new DataSet();
                // "classuser" is only the DataSet table key read back on the next line.
                da.Fill(ds, "classuser");
                DataTable dt = ds.Tables["classuser"];
                foreach (DataRow dr in dt.Rows)
                {
                    // ItemArray values come in column order, so index names the column of the
                    // current value.
                    int index = 0;
                    foreach (Object obj in dr.ItemArray)
                    {
                        String s = obj.ToString().Trim();
                        writer.Write(dt.Columns[index].ColumnName + "=");
                        String type = dt.Columns[index].DataType.Name;
                        if (type.Equals("String"))
                        {
                            // A quote inside the value is written unchanged; on import
                            // ToParameterValue strips only the outer pair.
                            s = "'" + obj.ToString().Trim() + "'";
                        }
                        else if (type.Equals("DateTime"))
                        {
                            DateTime time = Convert.ToDateTime(obj);
                            s = "'" + time.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo) + "'";
                        }
                        writer.WriteLine(s);
                        index++;
                    }
                }

            }
            catch (Exception e)
            {
                ErrorOutput();
                Response.Output.WriteLine(e.Message);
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
        /// Copies the body up to the separator line into the curve XML, dropping blank lines, and
        /// renames every TransferCurveSet to curveName. It then turns each remaining "Column=value"
        /// line into a parameterized insert, replaces the curve's row and reports success.
        /// Exceptions reach Page_Load, which answers -1.
        /// </summary>
        private void ImportCurveRes(string curveName, string curveType, string deviceName)
        {
            if (curveName == null || curveName == "")
                throw new Exception("curve name unknown!");
            Stream s = Request.InputStream;
            StreamReader readers = new StreamReader(s);
            StreamWriter writeXml = null;
            String path = "";
            if (curveType == CALIBRATION_CURVE)
                path = "CalibrationCurve";
            else if (curveType == PRESS_CURVE)
                path = "PressCurve";
            else if (curveType == TONE_CURVE)
                path = "TuneCurve";
            EnsurePlainCurveName(curveName);
            string xmlFileName = ElecrocSvc.Instance.ServerRoot + "\\Resources\\" + path + "\\" + curveName + ".xml";
            // Stays true only when the separator line is found before the stream ends.
            bool noEeadToEndFlag = true;
            String strLine = "";
            try
            {
                writeXml = new StreamWriter(xmlFileName, false);
                // ReadLine returns null at the end of the stream, which differs from the
                // separator, so the end is detected inside the loop.
                while ((strLine = readers.ReadLine()) != lineSeparator)
                {
                    if (strLine != null && strLine != "")
                    {
                        writeXml.WriteLine(strLine);
                    }
                    else if (strLine == null)
                    {
                        noEeadToEndFlag = false;
                        break;
                    }
                }
            }
            finally
            {
                if (writeXml != null)
                {
                    writeXml.Close();
                }
            }
            // The partly written file is deleted so an XML without its record part is not left
            // behind.
            if (!noEeadToEndFlag)
            {
                FileInfo fi = new FileInfo(xmlFileName);
                fi.Delete();
                throw new Exception("Write xml error");
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, references to external resources such as DTDs are not fetched
            // while loading.
            doc.XmlResolver = null;
            doc.Load(xmlFileName);
            XmlNodeList nodelist = doc.GetElementsByTagName("TransferCurveSet");
            XmlElement curveTable;
            // Every set is renamed, so a curve exported under one name can be imported under
            // another.
            foreach (XmlNode node in nodelist)
            {
                curveTable = (XmlElement)node;
                curveTable.SetAttribute("Name", curveName);
            }
            doc.Save(xmlFileName);

            //Have read the xml file
            String insertsql = "insert into curve(";
            StringBuilder curveElements = new StringBuilder();
            string curveValue = "";
            StringBuilder curveValues = new StringBuilder();
            Hashtable curveParams = new Hashtable();
            int paramIndex = 0;
            string typeName = "";
            // Each line is split at its first '=', so values may themselves contain '='. Lines
            // without '=' are ignored, and the ID column is left out. For example, "ID=5",
            // "CurveName='a'" and "ResX=300" build "insert into curve([CurveName],[ResX])
            // values(@CurveName,@p0)" once the trailing commas are removed.
            while ((strLine = readers.ReadLine()) != null)
            {
                int subIndex = strLine.IndexOf("=");
                if (subIndex != -1)
                {
                    int subLength = strLine.Length - (subIndex + 1);
                    typeName = strLine.Substring(0, subIndex);
                    if (typeName == "ID") continue;
                    // Column names are bracketed, with any ']' doubled, so a name cannot close the
                    // bracket early.
                    curveElements.Append("[").Append(typeName.Replace("]", "]]")).Append("]").Append(",");
                    if (typeName == "CurveName")
                    {
                        // @CurveName is bound by ImportCurveSQL to the request's curve name, not
                        // to the uploaded value.
                        curveValue = "@CurveName";
                    }
                    else if (typeName == "DeviceName")
                    {
                        // paramIndex advances only for parameterized columns, which keeps every @p
                        // key unique for Hashtable.Add.
                        curveValue = "@p" + paramIndex++;
                        curveParams.Add(curveValue, (object)deviceName ?? DBNull.Value);
                    }
                    else if (typeName == "TimeStemp")
                    {
                        // The import time is written as a quoted invariant-format literal in place
                        // of the exported timestamp.
                        curveValue = "'" + DateTime.Now.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo) + "'";
                    }
                    else
                    {
                        curveValue = "@p" + paramIndex++;
                        // The value is everything after the first '='; ToParameterValue strips its
                        // quotes or maps an empty value to DBNull.
                        curveParams.Add(curveValue, ToParameterValue(strLine.Substring(subIndex + 1, subLength)));
                    }
                    curveValues.Append(curveValue).Append(",");
                }
            }
            insertsql += curveElements.ToString() + ") values(" + curveValues.ToString() + ")";
            // Removes the trailing comma before each closing parenthesis of the column and value
            // lists.
            insertsql = insertsql.Replace(",)", ")");
            readers.Close();
            ImportCurveSQL(curveName, insertsql, curveParams);
            SucceedOutput();
        }
        /// <summary>
        /// Examples: "'abc'" gives abc, "''" gives an empty string, "" gives DBNull, and "300"
        /// stays the string "300" for the database to convert to the column type.
        /// </summary>
        private static object ToParameterValue(string literal)
        {
            if (literal.Length >= 2 && literal.StartsWith("'") && literal.EndsWith("'"))
                return literal.Substring(1, literal.Length - 2);
            if (literal.Length == 0)
                return DBNull.Value;
            return literal;
        }
        private void ImportCurveSQL(string curveName, string insertSql)
        {
            ImportCurveSQL(curveName, insertSql, null);
        }
        /// <summary>
        /// Runs the delete and then the insert on one connection, outside any transaction. The
        /// delete has already taken effect when the insert runs, so a failing insert leaves no row
        /// for that name.
        /// </summary>
        private void ImportCurveSQL(string curveName, string insertSql, Hashtable insertParams)
        {
            //导入曲线相关信息（插入sql语句部分）
            String connectstring = "Integrated Security=true;initial catalog=Elecroc;data source=.";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(connectstring);
                conn.Open();
                string deleteSql = "delete from curve where CurveName=@CurveName";
                SqlCommand cmd = new SqlCommand(deleteSql, conn);
                cmd.Parameters.AddWithValue("@CurveName", (object)curveName ?? DBNull.Value);
                cmd.ExecuteNonQuery();
                cmd = new SqlCommand(insertSql, conn);
                // Both callers' insert text refers to @CurveName, so the stored name is always
                // this argument.
                cmd.Parameters.AddWithValue("@CurveName", (object)curveName ?? DBNull.Value);
                if (insertParams != null)
                {
                    foreach (DictionaryEntry entry in insertParams)
                    {
                        // Keys such as "@p0" match the placeholders that ImportCurveRes put into
                        // the insert text.
                        cmd.Parameters.AddWithValue((string)entry.Key, entry.Value);
                    }
                }
                cmd.ExecuteNonQuery();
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
        /// Writes the 0 status line that clients read as success.
        /// </summary>
        private void SucceedOutput()
        {
            Response.Output.WriteLine(VALID_CODE);
        }
        /// <summary>
        /// Writes the -1 status line without clearing earlier output.
        /// </summary>
        private void ErrorOutput()
        {
            Response.Output.WriteLine(ERROR_CODE);
        }
        private static void EnsurePlainCurveName(string curveName)
        {
            // Path.GetFileName drops any directory part, so a name like "..\x" becomes "x",
            // differs from the input and is rejected. Null and plain names pass.
            if (curveName != null && Path.GetFileName(curveName) != curveName)
                throw new Exception("invalid curve name");
        }
        /// <summary>
        /// 获取客户端发送过来的曲线名称数组
        /// </summary>
        /// <returns></returns>
        private string[] GetCurveNames()
        {
            // Only the first line of the body is read, so a body with no first line or an empty
            // first line gives null, and callers then answer -1.
            char[] splitChars = { ':' };
            StreamReader sr = new StreamReader(Request.InputStream);
            string reads = sr.ReadLine();
            sr.Close();
            if (reads != null && reads != "")
            {
                //曲线名称之间以':'隔开
                return reads.Split(splitChars);
            }
            return null;
        }

        /// <summary>
        /// Answers 0 and then, without a line break, each requested name whose XML exists, each
        /// followed by ':'. For example, a request "a:b:c" where a and c exist returns "a:c:". Trim
        /// removes only whitespace, so the trailing ':' remains.
        /// </summary>
        private void CheckExistRes(string curveType)
        {
            string[] curveNames = null;
            StringBuilder response = new StringBuilder();
            if ((curveNames = GetCurveNames()) != null)
            {
                string path = "";
                if (curveType == CALIBRATION_CURVE)
                    path = "CalibrationCurve";
                if (curveType == PRESS_CURVE)
                    path = "PressCurve";
                if (curveType == TONE_CURVE)
                    path = "TuneCurve";
                string serverPath = ElecrocSvc.Instance.ServerRoot;
                string localPath = serverPath + "\\Resources\\" + path + "\\";

                foreach (string curveName in curveNames)
                {
                    string fileName = localPath + curveName + ".xml";
                    //曲线本地存在
                    FileInfo fi = new FileInfo(fileName);
                    if (fi.Exists)
                    {
                        response.Append(curveName).Append(":");
                    }
                }
                SucceedOutput();
                Response.Output.Write(response.ToString().Trim());
                return;
            }
            ErrorOutput();
        }
        /// <summary>
        /// For each name it checks the name, deletes the XML file if present and deletes the name's
        /// database rows, all on one connection. A rejected name throws partway through, so names
        /// earlier in the list stay removed and Page_Load answers -1.
        /// </summary>
        private void RemoveCurveRes(string curveType)
        {
            string[] curveNames = null;
            if ((curveNames = GetCurveNames()) != null)
            {
                //导入曲线相关信息（插入sql语句部分）
                String connectstring = "Integrated Security=true;initial catalog=Elecroc;data source=.";
                SqlConnection conn = new SqlConnection(connectstring);
                conn.Open();
                string path = "";
                if (curveType == CALIBRATION_CURVE)
                    path = "CalibrationCurve";
                if (curveType == PRESS_CURVE)
                    path = "PressCurve";
                if (curveType == TONE_CURVE)
                    path = "TuneCurve";
                string serverPath = ElecrocSvc.Instance.ServerRoot;
                string localPath = serverPath + "\\Resources\\" + path + "\\";
                try
                {
                    foreach (string curveName in curveNames)
                    {
                        //删除本地曲线
                        EnsurePlainCurveName(curveName);
                        string fileName = localPath + curveName + ".xml";
                        FileInfo fi = new FileInfo(fileName);
                        if (fi.Exists)
                        {
                            fi.Delete();
                        }
                        //删除数据库曲线记录
                        string deleteSql = "delete from curve where CurveName=@CurveName";
                        SqlCommand cmd = new SqlCommand(deleteSql, conn);
                        cmd.Parameters.AddWithValue("@CurveName", curveName);
                        cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    // The connection is closed even when a delete or a name check throws.
                    conn.Close();
                }

                SucceedOutput();
                return;
            }
            ErrorOutput();
        }

        /// <summary>
        /// Returns the trimmed MachineName of the first JTPs row with this ID, or an empty string
        /// when there is no row or no table.
        /// </summary>
        public static string GetJtpMachine(int jtpID) {
            string jtpMachineName = "";
            string sql = "select MachineName from JTPs where JTPID=" + jtpID;
            AccessDB db = AccessDB.CreateInstance();
            DataSet ds = new DataSet();
            db.FillDataSet(ds, "JTPs", sql);
            if (ds.Tables.Count > 0) {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0) {
                    DataRow dr = dt.Rows[0];
                    jtpMachineName = dr[0].ToString().Trim();
                }
            }
            return jtpMachineName;
        }
       
        /// <summary>
        /// Collects the screening families marked "true" in Screen.xml, keyed by ID. It reads
        /// grant.ini lines of the form "machine:id,id,..." to find the IDs granted to the requested
        /// machine, or to every machine when jtpID is -3. It then answers 0 followed by one
        /// "id|name|displayName" line for each granted ID found in Screen.xml. Granted IDs keep
        /// their grant.ini order, with no duplicates.
        /// </summary>
        private void GetEagleFamScreen() {
            string filePath = ElecrocSvc.Instance.ServerRoot+"\\Sysdata\\EagleFam2\\Screen.xml";
            if (!File.Exists(filePath))
            {
                Response.ClearContent();
                Response.Output.WriteLine(ERROR_CODE);
                return;
            }
            Hashtable screenTable = new Hashtable();
            XmlDocument screenDoc;
            XmlNodeList screens;
            try
            {
                screenDoc = new XmlDocument();
                screenDoc.Load(filePath);
                screens = screenDoc.DocumentElement.ChildNodes;
                // A root with no children is answered with -1 and no message.
                if (screens.Count == 0)
                {
                    Response.Output.WriteLine(ERROR_CODE);
                    return;
                }
                foreach (XmlNode node in screens)
                {
                    XmlElement screen = node as XmlElement;
                    if (screen.Name == "ScreeningFamily" && screen.GetAttribute("EagleFAM2") == "true")
                    {
                        string id = screen.GetAttribute("ID");
                        string name = screen.GetAttribute("Name");
                        string displayName = screen.GetAttribute("DisplayName");
                        FmAmScreen fmscreen = new FmAmScreen(name, displayName);
                        // A repeated ID makes Hashtable.Add throw, which the catch below answers
                        // with -1 and the exception text.
                        screenTable.Add(id, fmscreen);
                    }
                }
            }
            catch (Exception e) {
                Response.Output.WriteLine(ERROR_CODE);
                Response.Output.WriteLine(e);
                return;
            }
            FileInfo grantIni = new FileInfo(ElecrocSvc.Instance.ServerRoot+"\\Sysdata\\EagleFam2\\grant.ini");
            if (!grantIni.Exists)
            {
                // Uses the literal "-1", the same value as ERROR_CODE, followed by a reason line.
                Response.Output.WriteLine("-1");
                Response.Output.WriteLine("grant.ini not exists");
                return;
            }
            ArrayList composesList = new ArrayList();
            StreamReader sr = null;
            try
            {
                // A missing or non-numeric jtpID makes Int32.Parse throw, which the catch below
                // answers with -1.
                int jtpID = Int32.Parse(Request.Params.Get("jtpID"));
                string jtpMachineName = null;
                // -3 is the value this code treats as all machines: every line contributes IDs and
                // no machine name is looked up.
                bool grantAll = jtpID == -3;
                if (grantAll)
                {
                    jtpMachineName = -3 + "";
                }
                else
                {
                    jtpMachineName = GetJtpMachine(jtpID);
                }
                sr = grantIni.OpenText();
                string line = "";
                char[] c = { ':', ',' };
                while ((line = sr.ReadLine()) != null)
                {
                    // Splitting on ':' and ',' leaves the machine name first. For example, "P1:3,
                    // 7,12" gives IDs "3", "7" and "12" after Trim; the machine name itself is not
                    // trimmed.
                    string[] strs = line.Split(c);
                    if (grantAll)
                    {
                        for (int i = 1; i < strs.Length; i++)
                        {
                            if (!composesList.Contains(strs[i].Trim()))
                            {
                                composesList.Add(strs[i].Trim());
                            }
                        }
                    }
                    else
                    {
                        // Both names are lowercased, so the match ignores case. When GetJtpMachine
                        // found no machine, only a line with an empty first field matches.
                        string currJtpName = strs[0].ToLower();
                        string jtpMachineNames = jtpMachineName.ToLower();
                        if (currJtpName == jtpMachineNames || jtpMachineNames.Contains(";") &&
                            //指校验机可以对应多台打样机
                            ArrayUtils.ContainsString(jtpMachineNames.Split(';'), currJtpName))
                        {
                            for (int i = 1; i < strs.Length; i++)
                            {
                                if (!composesList.Contains(strs[i].Trim()))
                                {
                                    composesList.Add(strs[i].Trim());
                                }
                            }
                            // Only the first matching line is used; later lines for the same
                            // machine are not read.
                            break;
                        }
                    }
                }
                // The success line is written before the list; a later exception clears it in the
                // catch below.
                Response.Output.WriteLine(0);
                foreach (string composeId in composesList)
                {
                    // Granted IDs with no marked entry in Screen.xml are skipped silently.
                    if (screenTable.ContainsKey(composeId))
                    {
                        string name = ((FmAmScreen)screenTable[composeId]).name;
                        string displayName = ((FmAmScreen)screenTable[composeId]).displayName;
                        Response.Output.WriteLine(composeId + "|" + name + "|" + displayName);
                    }
                }
            }
            catch (Exception e) {
                Response.ClearContent();
                Response.Output.WriteLine(ERROR_CODE);
                Response.Output.WriteLine(e);
                return;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Value pair stored in screenTable for each granted-eligible family: its Name and
        /// DisplayName attributes.
        /// </summary>
        internal struct FmAmScreen{
            public string name;
            public string displayName;
            public FmAmScreen(string name,string displayName){
                this.name=name;
                this.displayName=displayName;
            }
        }

        #region Web 窗体设计器生成的代码
        /// <summary>
        /// InitializeComponent is the only place in this class that attaches Page_Load to the Load
        /// event.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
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
