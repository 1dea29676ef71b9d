/*
 * Serves a plain-text HTTP endpoint over an InkSaveReport table, choosing the action from the
 * "act" request parameter: totals for a set of resources, totals for a date range, a per-row
 * export for a date range, or deletion of old rows. Page_Load writes a leading "0" line and then
 * dispatches. Each handler opens its own SQL connection, loads rows into InkSaveinfo structs and
 * writes either a row count followed by key=value lines, or "0" when nothing matched, or "-1" and
 * the exception message. The resource path first maps the pipe-separated resID list to source IDs
 * through the Depends table, then aggregates the rows with EditInkSaveData. The date-range total
 * aggregates with ComposeInkSaveData instead. Both aggregators sum the C, M, Y and K channels and
 * express each ink sum relative to its noink sum.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Globalization;

namespace Beldevo.Brabetra.Client
{
    public partial class InkSaveReport : System.Web.UI.Page
    {
        /// <summary>
        /// Entry point for every request. The body is a line-oriented text protocol: the first line
        /// is written here, and whatever the chosen handler writes follows it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // This "0" is written before anything is checked, so a request with no act gets only
            // this line. Handler output, including its own "-1" error lines, is appended after it.
            Response.Output.WriteLine((0));
            String act = Request.Params.Get("act");

            // Only a missing act ends here. An act with an unknown value falls through to the
            // "Error parameters" branch below.
            if (act == null)   //not passed parameter: act
                return;

            Stream inputStream = Request.InputStream;
            try
            {
                // The act values are compared case-sensitively, and each one maps to exactly one
                // handler.
                if (act == "getReport")
                {
                    GetInkSaveReport();
                }
                else if (act == "deleteReport")
                {
                    DeleteInkSaveReport();
                }
                else if (act == "SumReport")
                {
                    SumInkSaveReport();
                }
                else if (act == "exportReport")
                {
                    ExportInkSaveReport();
                }
                else
                {
                    Response.Write("Error parameters");
                }
            }
            catch (ExceptionBase ex)
            {
                // Only this outer catch clears the leading "0". It runs for exceptions the
                // handlers do not catch themselves, such as a non-numeric daynum, which is
                // converted outside DeleteInkSaveReport's try block.
                Response.ClearContent();
                Response.Output.WriteLine((ex.ErrorCode));
                Response.Output.WriteLine(ex.StackTrace);
                ex.WriteTo(Response.Output);
            }
            catch (Exception ex)
            {
                // For any other exception the client sees "-1", the message and the stack trace,
                // with no leading "0".
                Response.ClearContent();
                Response.Output.WriteLine(("-1"));
                Response.Output.WriteLine((ex.Message));
                Response.Output.WriteLine((ex.StackTrace));
            }
        }

        /// <summary>
        /// Reports summed ink figures for the resources listed in resID. Those IDs are first
        /// resolved to source resource IDs through Depends, and then every InkSaveReport row for
        /// each source is collected.
        /// </summary>
        private void GetInkSaveReport()
        {

            // resID is expected to hold IDs separated by '|'. If it is missing, GetSrcResID throws
            // on the null string, and the catch below writes "-1" and the message.
            String ResID = Request.Params.Get("resID");
            String sqlstr = "Integrated Security=true;initial catalog=Elecroc;data source=.";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(sqlstr);
                conn.Open();

                //get the source resource IDs of the given ResIDs from the dependency table
                List<String> lstID = new List<string>();
                // GetSrcResID catches its own query errors and writes the message into the
                // response. In that case the list may come back empty, and the count check below
                // then writes "0".
                lstID = GetSrcResID(ResID, conn);
                
                //use srcid find inksave data
                List<InkSaveinfo> inkinfo = new List<InkSaveinfo>();
                for (int i = 0; i < lstID.Count; i++)
                {
                    // Empty source IDs are skipped. A Source value that was NULL in Depends
                    // arrives here as an empty string after ToString().
                    if (!string.IsNullOrEmpty(lstID[i]))
                    {
                        // One query runs per source ID. Rows stay in ID order inside each source,
                        // and sources are visited in the order Depends returned them.
                        string selet_sql = "select *from InkSaveReport where SrcResID=@SrcResID order by ID";
                        SqlDataAdapter adapter = new SqlDataAdapter(selet_sql, conn);
                        adapter.SelectCommand.Parameters.AddWithValue("@SrcResID", lstID[i]);
                        DataSet ds = new DataSet();
                        adapter.Fill(ds, "InkSaveReport");
                        DataTable dt = ds.Tables["InkSaveReport"];

                        // A single struct variable is reused across rows. Because InkSaveinfo is a
                        // struct, each Add stores a copy of its current values, and every field
                        // read here is overwritten on each row, so the list entries stay distinct.
                        InkSaveinfo inksavedata = new InkSaveinfo();
                        foreach (DataRow dr in dt.Rows)
                        {
                            inksavedata.ID = dr["ID"].ToString();
                            inksavedata.ResID = dr["ResID"].ToString();
                            inksavedata.SrcResID = dr["SrcResID"].ToString();
                            inksavedata.ResName = dr["ResName"].ToString();
                            inksavedata.filename = dr["FileName"].ToString();
                            inksavedata.op_time = dr["OPTime"].ToString();
                            inksavedata.ink_C = Convert.ToSingle(dr["Ink_C"], CultureInfo.InvariantCulture);
                            inksavedata.ink_M = Convert.ToSingle(dr["Ink_M"], CultureInfo.InvariantCulture);
                            inksavedata.ink_Y = Convert.ToSingle(dr["Ink_Y"], CultureInfo.InvariantCulture);
                            inksavedata.ink_K = Convert.ToSingle(dr["Ink_K"], CultureInfo.InvariantCulture);
                            inksavedata.noink_C = Convert.ToSingle(dr["NoInk_C"], CultureInfo.InvariantCulture);
                            inksavedata.noink_M = Convert.ToSingle(dr["NoInk_M"], CultureInfo.InvariantCulture);
                            inksavedata.noink_Y = Convert.ToSingle(dr["NoInk_Y"], CultureInfo.InvariantCulture);
                            inksavedata.noink_K = Convert.ToSingle(dr["NoInk_K"], CultureInfo.InvariantCulture);
                            inkinfo.Add(inksavedata);
                        }
                    }
                }

                //calculate the inksave data
                InkSaveinfo res_data = new InkSaveinfo();
                // EditInkSaveData returns zero sums and "0" percentages for an empty list, but
                // those figures are printed only when at least one row was found.
                res_data = EditInkSaveData(inkinfo);
                if (inkinfo.Count > 0)
                {
                    // The first line after the leading "0" is the number of rows that were
                    // aggregated across all sources.
                    Response.Output.WriteLine(inkinfo.Count.ToString());

                    Response.Output.WriteLine("ink_C=" + res_data.ink_C.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_M=" + res_data.ink_M.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_Y=" + res_data.ink_Y.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_K=" + res_data.ink_K.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_Total=" + res_data.ink_Total.ToString("0.0000", CultureInfo.InvariantCulture).Trim());

                    Response.Output.WriteLine("noink_C=" + res_data.noink_C.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_M=" + res_data.noink_M.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_Y=" + res_data.noink_Y.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_K=" + res_data.noink_K.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_Total=" + res_data.noink_Total.ToString("0.0000", CultureInfo.InvariantCulture).Trim());

                    // The per_* values are already formatted as percentage strings, or are the
                    // literal "0", so they are written without a numeric format.
                    Response.Output.WriteLine("per_C=" + res_data.per_C.ToString().Trim());
                    Response.Output.WriteLine("per_M=" + res_data.per_M.ToString().Trim());
                    Response.Output.WriteLine("per_Y=" + res_data.per_Y.ToString().Trim());
                    Response.Output.WriteLine("per_K=" + res_data.per_K.ToString().Trim());
                    Response.Output.WriteLine("per_Total=" + res_data.per_Total.ToString().Trim());

                }
                else
                {
                    // Written when no rows matched, including the case where no source IDs were
                    // found.
                    Response.Output.WriteLine("0");
                }
            }
            catch (Exception ex)
            {
                // Lines written before the failure are not cleared, so the client may receive
                // partial output ahead of "-1".
                Response.Output.WriteLine(("-1"));
                Response.Output.WriteLine((ex.Message));
            }
            finally
            {
                // Closing in finally releases the connection on both success and failure. conn
                // stays null only when the constructor itself throws.
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Sums every InkSaveReport row whose OPTime falls between starttime and endtime, counting
        /// both boundary days as whole days.
        /// </summary>
        private void SumInkSaveReport()
        {
            String sqlstr = "Integrated Security=true;initial catalog=Elecroc;data source=.";
            SqlConnection conn = null;
            try
            {
                string st = Request.Params.Get("starttime");
                string et = Request.Params.Get("endtime");
                // Convert.ToDateTime parses with the server's current culture. A missing or
                // unparsable value throws inside the try block and yields "-1".
                DateTime date_start = Convert.ToDateTime(st);
                // One day is added to the end date, and .Date is applied below, so the bound
                // becomes midnight at the start of the following day. For an end day D, rows from
                // anywhere in D are included.
                DateTime date_end = Convert.ToDateTime(et).AddDays(1);
                List<InkSaveinfo> inkinfo = new List<InkSaveinfo>();
                conn = new SqlConnection(sqlstr);
                conn.Open();

                // Both bounds are inclusive here, so a row stamped exactly at midnight after the
                // end day also matches.
                string selet_sql = "select *from InkSaveReport where OPTime>=@StartTime and OPTime<=@EndTime";
                SqlDataAdapter adapter = new SqlDataAdapter(selet_sql, conn);
                // Only the date part of the start is used, so any time of day given in starttime
                // is dropped.
                adapter.SelectCommand.Parameters.AddWithValue("@StartTime", date_start.Date);
                adapter.SelectCommand.Parameters.AddWithValue("@EndTime", date_end.Date);
                DataSet ds = new DataSet();
                adapter.Fill(ds, "InkSaveReport");
                DataTable dt = ds.Tables["InkSaveReport"];
                foreach (DataRow dr in dt.Rows)
                {
                    InkSaveinfo inksavedata = new InkSaveinfo();
                    inksavedata.ID = dr["ID"].ToString();
                    inksavedata.ResID = dr["ResID"].ToString();
                    inksavedata.SrcResID = dr["SrcResID"].ToString();
                    inksavedata.filename = dr["FileName"].ToString();
                    inksavedata.op_time = dr["OPTime"].ToString();
                    inksavedata.ink_C = Convert.ToSingle(dr["Ink_C"], CultureInfo.InvariantCulture);
                    inksavedata.ink_M = Convert.ToSingle(dr["Ink_M"], CultureInfo.InvariantCulture);
                    inksavedata.ink_Y = Convert.ToSingle(dr["Ink_Y"], CultureInfo.InvariantCulture);
                    inksavedata.ink_K = Convert.ToSingle(dr["Ink_K"], CultureInfo.InvariantCulture);
                    inksavedata.noink_C = Convert.ToSingle(dr["NoInk_C"], CultureInfo.InvariantCulture);
                    inksavedata.noink_M = Convert.ToSingle(dr["NoInk_M"], CultureInfo.InvariantCulture);
                    inksavedata.noink_Y = Convert.ToSingle(dr["NoInk_Y"], CultureInfo.InvariantCulture);
                    inksavedata.noink_K = Convert.ToSingle(dr["NoInk_K"], CultureInfo.InvariantCulture);
                    inkinfo.Add(inksavedata);
                }

                //calculate the inksave data
                InkSaveinfo res_data = new InkSaveinfo();
                // ComposeInkSaveData builds ink_Total and noink_Total from the summed channels,
                // and the percentages from those sums.
                res_data = ComposeInkSaveData(inkinfo);
                // The count written is the number of table rows, which equals inkinfo.Count
                // because every row is added.
                if (dt.Rows.Count > 0)
                {
                    Response.Output.WriteLine(dt.Rows.Count.ToString());

                    Response.Output.WriteLine("ink_C=" + res_data.ink_C.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_M=" + res_data.ink_M.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_Y=" + res_data.ink_Y.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_K=" + res_data.ink_K.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("ink_Total=" + res_data.ink_Total.ToString("0.0000", CultureInfo.InvariantCulture).Trim());

                    Response.Output.WriteLine("noink_C=" + res_data.noink_C.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_M=" + res_data.noink_M.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_Y=" + res_data.noink_Y.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_K=" + res_data.noink_K.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    Response.Output.WriteLine("noink_Total=" + res_data.noink_Total.ToString("0.0000", CultureInfo.InvariantCulture).Trim());

                    Response.Output.WriteLine("per_C=" + res_data.per_C.ToString().Trim());
                    Response.Output.WriteLine("per_M=" + res_data.per_M.ToString().Trim());
                    Response.Output.WriteLine("per_Y=" + res_data.per_Y.ToString().Trim());
                    Response.Output.WriteLine("per_K=" + res_data.per_K.ToString().Trim());
                    Response.Output.WriteLine("per_Total=" + res_data.per_Total.ToString().Trim());

                }
                else
                {
                    Response.Output.WriteLine("0");
                }
            }
            catch (Exception ex)
            {
                Response.Output.WriteLine(("-1"));
                Response.Output.WriteLine((ex.Message));
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Lists each InkSaveReport row in the date range one by one, instead of summing them, with
        /// per-row totals.
        /// </summary>
        private void ExportInkSaveReport()
        {
            String sqlstr = "Integrated Security=true;initial catalog=Elecroc;data source=.";
            SqlConnection conn = null;
            try
            {
                string st = Request.Params.Get("starttime");
                string et = Request.Params.Get("endtime");
                DateTime date_start = Convert.ToDateTime(st);
                // The end bound is built as in SumInkSaveReport: midnight at the start of the day
                // after endtime.
                DateTime date_end = Convert.ToDateTime(et).AddDays(1);
                List<InkSaveinfo> inkinfo = new List<InkSaveinfo>();
                conn = new SqlConnection(sqlstr);
                conn.Open();

                // The upper bound is exclusive here, so rows stamped exactly at that midnight are
                // left out and each range covers whole days only.
                string selet_sql = "select *from InkSaveReport where OPTime>=@StartTime and OPTime<@EndTime";
                SqlDataAdapter adapter = new SqlDataAdapter(selet_sql, conn);
                adapter.SelectCommand.Parameters.AddWithValue("@StartTime", date_start.Date);
                adapter.SelectCommand.Parameters.AddWithValue("@EndTime", date_end.Date);
                DataSet ds = new DataSet();
                adapter.Fill(ds, "InkSaveReport");
                DataTable dt = ds.Tables["InkSaveReport"];
                foreach (DataRow dr in dt.Rows)
                {
                    InkSaveinfo inksavedata = new InkSaveinfo();
                    inksavedata.ID = dr["ID"].ToString();
                    inksavedata.ResID = dr["ResID"].ToString();
                    inksavedata.SrcResID = dr["SrcResID"].ToString();
                    inksavedata.filename = dr["FileName"].ToString();
                    inksavedata.op_time = dr["OPTime"].ToString();
                    inksavedata.ResName = dr["ResName"].ToString();
                    inksavedata.ink_C = Convert.ToSingle(dr["Ink_C"], CultureInfo.InvariantCulture);
                    inksavedata.ink_M = Convert.ToSingle(dr["Ink_M"], CultureInfo.InvariantCulture);
                    inksavedata.ink_Y = Convert.ToSingle(dr["Ink_Y"], CultureInfo.InvariantCulture);
                    inksavedata.ink_K = Convert.ToSingle(dr["Ink_K"], CultureInfo.InvariantCulture);
                    // Per-row totals are computed here because the table columns read are only the
                    // four channels.
                    inksavedata.ink_Total = inksavedata.ink_C + inksavedata.ink_M + inksavedata.ink_Y + inksavedata.ink_K;
                    inksavedata.noink_C = Convert.ToSingle(dr["NoInk_C"], CultureInfo.InvariantCulture);
                    inksavedata.noink_M = Convert.ToSingle(dr["NoInk_M"], CultureInfo.InvariantCulture);
                    inksavedata.noink_Y = Convert.ToSingle(dr["NoInk_Y"], CultureInfo.InvariantCulture);
                    inksavedata.noink_K = Convert.ToSingle(dr["NoInk_K"], CultureInfo.InvariantCulture);
                    inksavedata.noink_Total = inksavedata.noink_C + inksavedata.noink_M + inksavedata.noink_Y + inksavedata.noink_K;
                    inkinfo.Add(inksavedata);
                }

                if (dt.Rows.Count > 0)
                {
                    Response.Output.WriteLine(dt.Rows.Count.ToString());

                    // Each row produces a block of lines that starts with "id=". The blocks follow
                    // in the order the query returned the rows, since the query has no ORDER BY.
                    for (int i = 0; i < inkinfo.Count;i++)
                    {
                        // id is a 1-based position in this response, not the table's ID column.
                        // The first row is written as id=1.
                        int j = i + 1;
                        Response.Output.WriteLine("id=" + j.ToString());
                        Response.Output.WriteLine("resname=" + inkinfo[i].ResName.ToString().Trim());
                        Response.Output.WriteLine("op_time=" + inkinfo[i].op_time.ToString().Trim());
                        Response.Output.WriteLine("ink_C=" + inkinfo[i].ink_C.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("ink_M=" + inkinfo[i].ink_M.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("ink_Y=" + inkinfo[i].ink_Y.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("ink_K=" + inkinfo[i].ink_K.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("ink_Total=" + inkinfo[i].ink_Total.ToString("0.0000", CultureInfo.InvariantCulture).Trim());

                        Response.Output.WriteLine("noink_C=" + inkinfo[i].noink_C.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("noink_M=" + inkinfo[i].noink_M.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("noink_Y=" + inkinfo[i].noink_Y.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("noink_K=" + inkinfo[i].noink_K.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                        Response.Output.WriteLine("noink_Total=" + inkinfo[i].noink_Total.ToString("0.0000", CultureInfo.InvariantCulture).Trim());
                    }

                }
                else
                {
                    Response.Output.WriteLine("0");
                }
            }
            catch (Exception ex)
            {
                Response.Output.WriteLine(("-1"));
                Response.Output.WriteLine((ex.Message));
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Deletes every InkSaveReport row whose OPTime is at or before midnight starting the day
        /// daynum days ago, then writes "0" on success.
        /// </summary>
        private void DeleteInkSaveReport()
        {
            String daynumParam = Request.Params.Get("daynum");
            // A missing daynum is reported inside this handler, after the leading "0" from
            // Page_Load.
            if (daynumParam == null)   //not passed parameter: daynum
            {
                Response.Output.WriteLine(("-1"));
                Response.Output.WriteLine("Error parameters");
                return;
            }
            // A non-integer daynum throws here, outside the try block, so Page_Load's outer catch
            // clears the output and reports it.
            int daynum = Convert.ToInt32(daynumParam);
            DateTime today = DateTime.Now;
            // enddate is truncated to its date below. With daynum 7 the cutoff is midnight at the
            // start of the day seven days ago. With 0 it is today's midnight, which removes every
            // row from before today. A negative value moves the cutoff into the future.
            DateTime enddate = today.AddDays(-daynum);

            String sqlstr = "Integrated Security=true;initial catalog=Elecroc;data source=.";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(sqlstr);
                conn.Open();
                // The comparison is inclusive, so a row stamped exactly at the cutoff midnight is
                // deleted too.
                string delet_sql = "delete from InkSaveReport where OPTime<=@EndDate";
                SqlCommand dcom = new SqlCommand(delet_sql, conn);
                dcom.Parameters.AddWithValue("@EndDate", enddate.Date);
                dcom.ExecuteNonQuery();
                // This "0" reports success on a second line, after the leading "0". It is written
                // whether or not any rows were deleted.
                Response.Output.WriteLine("0");
            }
            catch (Exception ex)
            {
                Response.Output.WriteLine(("-1"));
                Response.Output.WriteLine((ex.Message));
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Aggregates a list of rows into one InkSaveinfo, which holds the per-channel sums, the
        /// totals and the percentage strings. An empty list gives zeros and "0" for every
        /// percentage.
        /// </summary>
        private InkSaveinfo ComposeInkSaveData(List<InkSaveinfo> inkobj)
        {
            InkSaveinfo inkinfo = new InkSaveinfo();
            float ink_C = 0;
            float ink_M = 0;
            float ink_Y = 0;
            float ink_K = 0;
            float ink_Total = 0;
            float noink_C = 0;
            float noink_M = 0;
            float noink_Y = 0;
            float noink_K = 0;
            float noink_Total = 0;

            string per_C = "0";
            string per_M = "0";
            string per_Y = "0";
            string per_K = "0";
            string per_Total = "0";

            for (int i = 0; i < inkobj.Count; i++)
            {
                InkSaveinfo info = inkobj[i];
                ink_C = ink_C + info.ink_C;
                ink_M += info.ink_M;
                ink_Y += info.ink_Y;
                ink_K += info.ink_K;
                noink_C += info.noink_C;
                noink_M += info.noink_M;
                noink_Y += info.noink_Y;
                noink_K += info.noink_K;
           }
            // The totals are taken from the channel sums after the loop, so the ink_Total and
            // noink_Total values on the input rows are ignored.
            ink_Total = ink_C + ink_M + ink_Y + ink_K;
            noink_Total = noink_C + noink_M + noink_Y + noink_K;

            
            // A percentage is computed only when its noink sum is non-zero. Otherwise it stays the
            // literal "0", which carries no percent sign.
            if (noink_C != 0)
            {
                // This is the relative change of ink against noink. For example, ink_C 80 and
                // noink_C 100 give (80-100)/100 = -0.2, which "p2" formats as a percentage with
                // two decimals.
                float nper_C = (ink_C - noink_C) / noink_C;
                per_C = nper_C.ToString("p2", CultureInfo.InvariantCulture);
            }
            if (noink_M != 0)
            {
                float nper_M = (ink_M - noink_M) / noink_M;
                per_M = nper_M.ToString("p2", CultureInfo.InvariantCulture);
            }
            if (noink_Y != 0)
            {
                float nper_Y = (ink_Y - noink_Y) / noink_Y;
                per_Y = nper_Y.ToString("p2", CultureInfo.InvariantCulture);
            }
            if (noink_K != 0)
            {
                float nper_K = (ink_K - noink_K) / noink_K;
                per_K = nper_K.ToString("p2", CultureInfo.InvariantCulture);
            }

            // The total percentage is computed from the summed totals, not averaged from the
            // per-channel percentages.
            if (noink_Total != 0)
            {
                per_Total = ((ink_Total - noink_Total) / noink_Total).ToString("p2", CultureInfo.InvariantCulture);
            }
            inkinfo.ink_C = ink_C;
            inkinfo.ink_M = ink_M;
            inkinfo.ink_Y = ink_Y;
            inkinfo.ink_K = ink_K;
            inkinfo.ink_Total = ink_Total;
            inkinfo.noink_C = noink_C;
            inkinfo.noink_M = noink_M;
            inkinfo.noink_Y = noink_Y;
            inkinfo.noink_K = noink_K;
            inkinfo.noink_Total = noink_Total;
            inkinfo.per_C = per_C;
            inkinfo.per_M = per_M;
            inkinfo.per_Y = per_Y;
            inkinfo.per_K = per_K;
            inkinfo.per_Total = per_Total;

            return inkinfo;
        }

        /// <summary>
        /// Produces the same kind of aggregate as ComposeInkSaveData, but accumulates the totals
        /// row by row inside the loop.
        /// </summary>
        private InkSaveinfo EditInkSaveData(List<InkSaveinfo> inklist)
        {
            InkSaveinfo inkinfo = new InkSaveinfo();
            // The string fields of a new struct are null, and GetInkSaveReport calls ToString() on
            // every per_* field. Setting "0" here keeps that call from throwing when a noink sum
            // is zero.
            inkinfo.per_C = "0";
            inkinfo.per_M = "0";
            inkinfo.per_Y = "0";
            inkinfo.per_K = "0";
            inkinfo.per_Total = "0";

            for (int i = 0; i < inklist.Count; i++)
            {
                inkinfo.ink_C = inkinfo.ink_C + inklist[i].ink_C;
                inkinfo.ink_M = inkinfo.ink_M + inklist[i].ink_M;
                inkinfo.ink_Y = inkinfo.ink_Y + inklist[i].ink_Y;
                inkinfo.ink_K = inkinfo.ink_K + inklist[i].ink_K;
                inkinfo.noink_C = inkinfo.noink_C + inklist[i].noink_C;
                inkinfo.noink_M = inkinfo.noink_M + inklist[i].noink_M;
                inkinfo.noink_Y = inkinfo.noink_Y + inklist[i].noink_Y;
                inkinfo.noink_K = inkinfo.noink_K + inklist[i].noink_K;
                // Each row's total is rebuilt from its four channels, so the input's own
                // ink_Total, which is not set by GetInkSaveReport, does not matter.
                inkinfo.ink_Total = inkinfo.ink_Total + (inklist[i].ink_C + inklist[i].ink_M + inklist[i].ink_Y + inklist[i].ink_K);
                inkinfo.noink_Total = inkinfo.noink_Total + (inklist[i].noink_C + inklist[i].noink_M + inklist[i].noink_Y + inklist[i].noink_K);
            }

            // Percentages follow the same rule as ComposeInkSaveData: (ink - noink) / noink,
            // computed only when noink is non-zero.
            if (inkinfo.noink_C != 0)
            {
                float nper_C = (inkinfo.ink_C - inkinfo.noink_C) / inkinfo.noink_C;
                inkinfo.per_C = nper_C.ToString("p2", CultureInfo.InvariantCulture);
            }
            if (inkinfo.noink_M != 0)
            {
                float nper_M = (inkinfo.ink_M - inkinfo.noink_M) / inkinfo.noink_M;
                inkinfo.per_M = nper_M.ToString("p2", CultureInfo.InvariantCulture);
            }
            if (inkinfo.noink_Y != 0)
            {
                float nper_Y = (inkinfo.ink_Y - inkinfo.noink_Y) / inkinfo.noink_Y;
                inkinfo.per_Y = nper_Y.ToString("p2", CultureInfo.InvariantCulture);
            }
            if (inkinfo.noink_K != 0)
            {
                float nper_K = (inkinfo.ink_K - inkinfo.noink_K) / inkinfo.noink_K;
                inkinfo.per_K = nper_K.ToString("p2", CultureInfo.InvariantCulture);
            }

            if (inkinfo.noink_Total != 0)
            {
                inkinfo.per_Total = ((inkinfo.ink_Total - inkinfo.noink_Total) / inkinfo.noink_Total).ToString("p2", CultureInfo.InvariantCulture);
            }
            return inkinfo;
        }

        /// <summary>
        /// Turns a '|'-separated list of destination IDs into the distinct Source values recorded
        /// for them in Depends. Query errors are written into the response and end with whatever
        /// list was built so far.
        /// </summary>
        private List<string> GetSrcResID(string IDList, SqlConnection conn)
        {
            // A null IDList throws here, before the try block, so the failure reaches the caller's
            // catch instead of the one below.
            string[] result = IDList.Split(new char[] { '|' });
            List<string> lstID = new List<string>();
            List<string> lstresID = new List<string>();
            for (int i = 0; i < result.Length; i++)
            {
                // Empty pieces are dropped. For example, "a||b" splits into "a", "" and "b", and
                // only "a" and "b" are kept.
                if (!string.IsNullOrEmpty(result[i]))
                {
                    lstID.Add(result[i]);
                }
            }
            //get info from dependency table.
            if (lstID.Count > 0)
            {
                try
                {
                    // The WHERE clause is built as one parameter per ID joined by "or". For the
                    // IDs "a" and "b" it becomes Destination=@Destination0 or
                    // Destination=@Destination1.
                    string selet_sql = "select distinct Source from Depends where Destination=";
                    SqlCommand scom = new SqlCommand();
                    scom.Connection = conn;
                    for (int i = 0; i < lstID.Count; i++)
                    {
                        // The base string already ends with "Destination=", so only the first
                        // parameter is appended without repeating the column name.
                        if (i == 0)
                        {
                            selet_sql = selet_sql + "@Destination" + i.ToString();
                        }
                        else
                        {
                            selet_sql = selet_sql + " or ";
                            selet_sql = selet_sql + "Destination=@Destination" + i.ToString();
                        }
                        // The values are trimmed before binding. The loop index keeps every
                        // parameter name unique, even when an ID is repeated.
                        scom.Parameters.AddWithValue("@Destination" + i.ToString(), lstID[i].ToString().Trim());
                    }
                    scom.CommandText = selet_sql;
                    SqlDataAdapter adapter = new SqlDataAdapter(scom);
                    DataSet ds = new DataSet();
                    adapter.Fill(ds, "Depends");
                    DataTable dt = ds.Tables["Depends"];
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Because of "distinct", each Source appears once, even when several
                        // destinations share it.
                        lstresID.Add(dr["Source"].ToString().Trim());
                    }
                }
                catch (Exception ex)
                {
                    // The message is written into the page output, and no "-1" line is added. The
                    // caller then sees the rows collected so far, which is usually none.
                    Response.Output.WriteLine(ex.Message);
                }
            }
            // With no usable IDs, no query runs and an empty list is returned.
            return lstresID;
        }

        /// <summary>
        /// Holds one InkSaveReport row, or an aggregate of several rows. It is a value type, so
        /// every assignment or Add stores a copy.
        /// </summary>
        [Serializable]
        public struct InkSaveinfo
        {
            /// <summary>
            /// The identifying and text fields are filled from ToString() on the column values,
            /// which gives an empty string, not null, for database NULLs.
            /// </summary>
            public string filename;
            public string op_time;
            public string ID;
            public string ResID;
            public string SrcResID;
            public string ResName;
           
            /// <summary>
            /// These are per-channel ink amounts read as single-precision values. ink_Total is set
            /// only by the aggregators or by the export, never read from the table.
            /// </summary>
            public float ink_C;
            public float ink_M;
            public float ink_Y;
            public float ink_K;
            public float ink_Total;

            /// <summary>
            /// These are the matching noink amounts. Each aggregated noink sum is the divisor for
            /// its percentage.
            /// </summary>
            public float noink_C;
            public float noink_M;
            public float noink_Y;
            public float noink_K;
            public float noink_Total;

            /// <summary>
            /// These are preformatted percentage strings set by the aggregators. They are null
            /// until assigned, and "0" when the divisor is zero.
            /// </summary>
            public string per_C;
            public string per_M;
            public string per_Y;
            public string per_K;
            public string per_Total;
        }
    }
}
