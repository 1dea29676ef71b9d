/*
 * Handles plain-text requests, chosen by the "act" parameter, through AccessDB. These requests
 * read and change a table of missing font names, the limit on how many names it stores, and the
 * list of known fonts. Each action writes its result straight to the response, and an unknown act
 * raises an exception. After the response is cleared, an ExceptionBase writes its own text, while
 * any other uncaught error replaces the output with "-1" and the exception text. Some actions
 * catch their own errors and write only a message, so those errors never reach the "-1" path.
 */
using System;
using System.Linq;
using System.Text;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.DBSvc;
using System.Data;

namespace Beldevo.Brabetra.Client
{
    public partial class font : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");
            if (act == null)
                return;
            try
            {
                if (act == "addlackfont")
                {
                    this.AddLackFont();
                }
                else if (act == "clearabsentfont")
                {
                    this.ClearAbsentFont();
                }
                else if (act == "getmaxnum")
                {
                    this.GetMaxNum();
                }
                else if (act == "setmaxnum")
                {
                    this.SetMaxNum();
                }
                else if (act == "getfonts")
                {
                    this.GetFonts();
                }
                else if (act == "delbyname")
                {
                    this.DeleteAbsentFont();
                }
                else if (act == "getallfonts")
                {
                    this.GetAllFonts();
                }
                else if (act == "delredundantfonts")
                {
                    this.DelRedundantFonts();
                }
                else
                {
                    // This lands in the general catch below, so the caller sees "-1" followed by
                    // the exception.
                    throw new Exception("Illegal Argument Exception");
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

        private static string EscapeSql(string value)
        {
            // Doubles single quotes for use inside SQL string literals, so O'Neil becomes O''Neil.
            // A null value passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        private void AddLackFont()
        {
            try
            {
                string newFont = Request.Params.Get("newlackfont");

                AccessDB dbCon = AccessDB.CreateInstance();
                string isql = "insert into LackFonts(LackFontName) values ('" + EscapeSql(newFont) + "')";
                dbCon.Execute(isql);
                // On success, the executed statement itself is echoed back as the response.
                Response.Output.WriteLine(isql);

            }
            catch (Exception exp)
            {
                // The error is caught here, so a failure produces only the message, without the
                // "-1" marker.
                Response.Output.WriteLine(exp.Message);
            }
        }

        private void ClearAbsentFont()
        {
            try
            {

                AccessDB dbCon = AccessDB.CreateInstance();
                string isql = "delete LackFonts";
                dbCon.Execute(isql);
                Response.Output.WriteLine(isql);
            }
            catch (Exception exp)
            {
                // Unlike AddLackFont, this writes the whole exception, including its stack trace.
                Response.Output.WriteLine(exp);
            }
        }

        private void GetMaxNum()
        {
            AccessDB dbCon = AccessDB.CreateInstance();
            string isql = "SELECT MaxNum FROM LackFontSetup";
            dbCon.Execute(isql);
            DataSet ds = new DataSet();
            dbCon.FillDataSet(ds, "MaxNum", isql);
            DataTable dt = ds.Tables[0];
            // Only the first row is read. An empty table throws here, and the request ends in the
            // "-1" reply.
            Response.Output.WriteLine(dt.Rows[0]["MaxNum"].ToString());

        }

        private void SetMaxNum()
        {
            string MaxNum = Request.Params.Get("MaxNum");
            int maxNumValue;
            // A missing or non-numeric MaxNum ends the request with an empty response and no
            // update.
            if (!int.TryParse(MaxNum, out maxNumValue))
                return;
            AccessDB dbCon = AccessDB.CreateInstance();
            string isql = "update LackFontSetup set MaxNum=" + maxNumValue.ToString();

            dbCon.Execute(isql);
        }

        private void GetFonts()
        {
            AccessDB dbCon = AccessDB.CreateInstance();
            string sql = "SELECT LackFontName FROM lackfonts";
            dbCon.Execute(sql);
            DataSet ds = new DataSet();
            dbCon.FillDataSet(ds, "lackfonts", sql);
            DataTable dt = ds.Tables[0];
            StringBuilder strbuilder = new StringBuilder();
            int len = dt.Rows.Count;
            for (int i = 0; i < len; i++)
            {
                strbuilder.Append(dt.Rows[i][0].ToString().Trim());
                // Names are trimmed and separated by "|", with none after the last, e.g. "A|B|C".
                // An empty table writes an empty line.
                if (i < len - 1)
                    strbuilder.Append("|");
            }
            Response.Output.WriteLine(strbuilder.ToString());
        }

        private void DelRedundantFonts()
        {
            AccessDB dbCon = AccessDB.CreateInstance();//打开数据连接
            string sql = "SELECT Count(*) FROM LackFonts";
            dbCon.Execute(sql);
            DataSet ds = new DataSet();
            // The three queries below fill the same DataSet under different table names, so their
            // results are read back as Tables[0], [1] and [2] in that order.
            dbCon.FillDataSet(ds, "lackfonts", sql);//查询现在LackFonts中的记录数
            DataTable dt = ds.Tables[0];
            // The cast needs the count to come back as a boxed int.
            int FontNumNow = (int)dt.Rows[0][0];

            sql = "SELECT MaxNum FROM LackFontSetup";
            dbCon.Execute(sql);
            dbCon.FillDataSet(ds, "MaxNum", sql);
            DataTable dtbale = ds.Tables[1];
            int FontMaxNum = (int)dtbale.Rows[0][0];//查询允许记录的最大数


            string delStr = "";
            // When the table holds no more names than the limit, the reply is an empty line and
            // nothing is deleted.
            if (FontNumNow < FontMaxNum || FontNumNow == FontMaxNum)
            {
                Response.Output.WriteLine(delStr);
                return;
            }
            // Example: 12 stored names with a limit of 10 give DelNum 2.
            int DelNum = FontNumNow - FontMaxNum;//明确需要删除的记录的条数

            //查询最早记录入库的几条记录
            sql = "SELECT LackFontName FROM LackFonts WHERE LackFontName in (SELECT TOP " + DelNum.ToString() + "LackFontName FROM LackFonts ORDER BY LackFont )";
            dbCon.Execute(sql);
            dbCon.FillDataSet(ds, "lackfontname", sql);
            DataTable dttemp = ds.Tables[2];
            for (int i = 0; i < dttemp.Rows.Count; i++)
            {
                delStr += dttemp.Rows[i][0].ToString().TrimEnd();
                // Every returned name is followed by "|", so two names give "X|Y|".
                delStr += "|";
            }

            //删除最早记录入库的几条记录
            sql = "DELETE  LackFonts WHERE LackFontName in (SELECT TOP " + DelNum.ToString() + "LackFontName FROM LackFonts ORDER BY LackFont )";
            // The reply lists the names selected before this delete ran.
            dbCon.Execute(sql);

            Response.Output.WriteLine(delStr);
        }

        private void DeleteAbsentFont()
        {
            string lackFontName = Request.Params.Get("lackfontname");
            string isql = "delete from LackFonts where LackFontName='" + EscapeSql(lackFontName) + "'";
            AccessDB dbCon = AccessDB.CreateInstance();
            // Nothing is written to the response on success.
            dbCon.Execute(isql);

        }

        private void GetAllFonts()
        {
            AccessDB dbCon = AccessDB.CreateInstance();
            string sql = "SELECT FontID,FontName FROM fonts order by FontName";
            DataSet ds = new DataSet();
            dbCon.FillDataSet(ds, "fonts", sql);
            DataTable dt = ds.Tables[0];
            StringBuilder strbuilder = new StringBuilder();
            int len = dt.Rows.Count;
            for (int i = 0; i < len; i++)
            {
                // Column 1 is FontName. Names come in FontName order and are joined with "|" as in
                // GetFonts.
                strbuilder.Append(dt.Rows[i][1].ToString().Trim());
                if (i < len - 1)
                    strbuilder.Append("|");
                
            }
            Response.Output.WriteLine(strbuilder.ToString());

        }

    }

}
