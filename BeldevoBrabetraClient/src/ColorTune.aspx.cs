/*
 * Answers plain-text requests about color curves, choosing the operation from the "act" request
 * parameter. Page_Load dispatches to handlers that query the Curve or Account tables through
 * AccessDB and write key=value lines to the response. LoadColorTuneCurve also reads an XML curve
 * file under the server root, picked by the row's CurveType, and writes one line per separation.
 * When an exception escapes a handler, Page_Load discards any partial output. An ExceptionBase
 * then writes itself, and any other exception produces "-1" followed by the exception text.
 * Nothing is kept between requests.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Beldevo.Brabetra.DBSvc;
using System.Data;
using System.Xml;

namespace Beldevo.Brabetra.Client
{
    public partial class ColorTune : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // A request without "act" gets an empty response and touches no database.
            string act = Request.Params.Get("act");
            if (act == null)
                return;
            try
            {
                if (act == "loadcurve")
                {
                    LoadColorTuneCurve();
                }
                else if (act == "loadtable")
                {
                    LoadColorTuneTable();
                }
                else if (act == "insert")
                {
                    SaveColorTuneCurve("insert");
                }
                else if (act == "update")
                {
                    SaveColorTuneCurve("update");
                }
                else if (act == "getcurvename")
                {
                    GetCurveName();
                }
                else if (act == "getuser")
                {
                    GetUser();
                }
                else
                {
                    // Unknown actions are thrown so they reach the general catch below and are
                    // answered as "-1" plus the exception text.
                    throw new System.Exception("Illegal Argument Exception");
                }
            }
            catch (ExceptionBase ex)
            {
                // Clearing first keeps half-written key lines from coming before the error report.
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex);
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null and concatenates as an empty string.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void LoadColorTuneCurve()
        {
            String id = Request.Params.Get("id");
            string sql = "select * from Curve where ID='" + SqlEscape(id) + "'order by ID";
            AccessDB db = AccessDB.CreateInstance();
            db.Execute(sql);
            DataSet set = new DataSet();
            db.FillDataSet(set, "Curve", sql);
            DataTable table = set.Tables[0];
            // Only the first matching row is used; when no row matches, Rows[0] throws and
            // Page_Load reports the error instead of a curve.
            string curveName = table.Rows[0]["CurveName"].ToString();
            string curveType = table.Rows[0]["CurveType"].ToString();

            // The reply is an INI-style section: a "[Calibration]" header, then one key=value line
            // per database column, then the lines read from the XML file.
            Response.Output.WriteLine("[Calibration]");
            Response.Output.WriteLine("ID=" + id);
            Response.Output.WriteLine("CurveName=" + curveName);
            Response.Output.WriteLine("Creator=" + table.Rows[0]["Creator"].ToString());
            Response.Output.WriteLine("TimeStemp=" + table.Rows[0]["TimeStemp"].ToString());
            Response.Output.WriteLine("DeviceName=" + table.Rows[0]["DeviceName"].ToString());
            Response.Output.WriteLine("DeviceColorMode=" + table.Rows[0]["DeviceColorMode"].ToString());
            Response.Output.WriteLine("CurveType=" + curveType);
            Response.Output.WriteLine("ResX=" + table.Rows[0]["ResX"].ToString());
            Response.Output.WriteLine("ResY=" + table.Rows[0]["ResY"].ToString());
            Response.Output.WriteLine("DotType=" + table.Rows[0]["DotType"].ToString());
            Response.Output.WriteLine("ScreenFreq=" + table.Rows[0]["ScreenFreq"].ToString());
            Response.Output.WriteLine("Exposure=" + table.Rows[0]["Exposure"].ToString());
            Response.Output.WriteLine("IgnoreRes=" + table.Rows[0]["IgnoreRes"].ToString());
            Response.Output.WriteLine("IgnoreFreq=" + table.Rows[0]["IgnoreFreq"].ToString());
            Response.Output.WriteLine("IgnoreDotType=" + table.Rows[0]["IgnoreDotType"].ToString());
            Response.Output.WriteLine("IgnoreExpos=" + table.Rows[0]["IgnoreExpos"].ToString());
            Response.Output.WriteLine("SameValue=" + table.Rows[0]["SameValue"].ToString());

            // The folder follows CurveType: "0" is CalibrationCurve, "1" is TuneCurve, and any
            // other value is PressCurve. For example, type "1" with name "A" gives
            // ServerRoot\Resources\TuneCurve\A.xml.
            string path = ElecrocSvc.Instance.ServerRoot;
            if (curveType == "0")
                path += @"\Resources\CalibrationCurve\" + curveName + ".xml";
            else if (curveType == "1")
                path += @"\Resources\TuneCurve\" + curveName + ".xml";
            else
                path += @"\Resources\PressCurve\" + curveName + ".xml";
            XmlDocument curveDoc = new XmlDocument();
            try
            {
                curveDoc.Load(path);
                XmlElement rootNode = curveDoc.DocumentElement;
                // The root must have a TransferCurveSet child; if it does not, the node is null
                // and GetAttribute throws, which leads to the catch below.
                XmlNode transferCurveSet = rootNode.SelectSingleNode("TransferCurveSet");
                XmlElement transferCurveSetNode = (XmlElement)transferCurveSet;
                String directValue = transferCurveSetNode.GetAttribute("DirectValue");
                Response.Output.WriteLine("DirectValue=" + directValue);

                XmlNodeList nodeList = transferCurveSet.ChildNodes;
                int standardNumbers = 0, spotNumbers = 0;
                // Each child is cast to XmlElement, so a non-element child such as an XML comment
                // makes the cast throw.
                for (int i = 0; i < transferCurveSet.ChildNodes.Count; i++)
                {
                    XmlElement curveNode = (XmlElement)transferCurveSet.ChildNodes.Item(i);
                    String attributeName = curveNode.GetAttribute("Name");
                    String spotColor = curveNode.GetAttribute("SpotColor");
                    String info = curveNode.GetAttribute("Info");
                    // An empty or missing Info attribute is replaced by the fixed default
                    // 16777215.
                    if (info.Length <= 0) info = "16777215";
                    // Only SpotColor "0" counts as standard; any other value, including a missing
                    // attribute, counts as spot. The two kinds are numbered separately from 0,
                    // e.g. "StandardSeparation0=(Cyan) 16777215 0 <Curve>".
                    if (spotColor == "0")
                    {
                        Response.Output.WriteLine("StandardSeparation" + standardNumbers + "=("
                            + curveNode.GetAttribute("Separation") + ") " + info + " 0 " + curveNode.GetAttribute("Curve"));
                        standardNumbers++;
                    }
                    else
                    {
                        Response.Output.WriteLine("SpotSeparation" + spotNumbers + "=("
                            + curveNode.GetAttribute("Separation") + ") " + info + " 0 " + curveNode.GetAttribute("Curve"));
                        spotNumbers++;
                    }
                }
                // The totals come after the entries, so a reader has to parse every separation
                // line before it knows the counts.
                Response.Output.WriteLine("StandardNumbers=" + standardNumbers);
                Response.Output.WriteLine("SpotNumbers=" + spotNumbers);
            }
            catch
            {
                // Rethrowing after clearing drops the header lines already written, so Page_Load's
                // catch writes only the error.
                Response.ClearContent();
                throw;
            }
        }

        /// <summary>
        /// Writes a marker line, then one trimmed "ID=" line per Curve row in ID order.
        /// </summary>
        private void LoadColorTuneTable()
        {
            Response.Output.WriteLine("Get Tune Start");
            string sql = "select * from Curve order by ID ";
            AccessDB db = AccessDB.CreateInstance();
            DataSet set = new DataSet();
            db.FillDataSet(set, "Curve", sql);
            DataTable table = set.Tables[0];
            // With an empty table the reply is just the marker line.
            if (table.Rows.Count == 0)
            {
                return;
            }
            else
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    Response.Output.WriteLine("ID=" + table.Rows[i]["ID"].ToString().Trim());
                }
            }
        }

        private void SaveColorTuneCurve(string type)
        {
            String iCurveName = Request.Params.Get("CurveName");
            String iCurveDescription = Request.Params.Get("Description");
            String iCreator = Request.Params.Get("Creator");

            if (type == "insert")
            {
                return;
            }
        }

        /// <summary>
        /// Writes one trimmed "CurveName=" line per Curve row; the query has no ORDER BY, so the
        /// row order is whatever the database returns. An empty table gives an empty reply.
        /// </summary>
        private void GetCurveName()
        {
            AccessDB db = AccessDB.CreateInstance();
            String sql = "select * from Curve";
            DataSet set = new DataSet();
            db.FillDataSet(set, "Curve", sql);
            DataTable table = set.Tables[0];
            if (table.Rows.Count == 0)
            {
                return;
            }
            else
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    Response.Output.WriteLine("CurveName=" + table.Rows[i]["CurveName"].ToString().Trim());
                }
            }
        }

        private void GetUser()
        {
            // This handler catches its own errors in the same format as Page_Load, so its
            // exceptions never reach the outer handler.
            try
            {
                String userName = Request.Params.Get("name");
                string id = "";
                AccessDB db = AccessDB.CreateInstance();
                String sql = "select * from Account where UserName='" + SqlEscape(userName) + "'";
                DataSet set = new DataSet();
                db.FillDataSet(set, "Account", sql);
                DataTable table = set.Tables[0];
                // If no account matches, Rows[0] throws and the catch below answers "-1".
                id = table.Rows[0]["UserID"].ToString();
                // The value is trimmed only when printed, so an ID made only of spaces still
                // passes this test and prints as "ID=".
                if (id != "")
                {
                    Response.Output.WriteLine("ID=" + id.Trim());
                }
                else
                {
                    Response.Output.WriteLine("get ID error");
                }
            }
            catch (ExceptionBase ex)
            {
                Response.ClearContent();
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex);
            }
        }
    }
}
