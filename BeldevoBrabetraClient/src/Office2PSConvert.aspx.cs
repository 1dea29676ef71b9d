/*
 * Converts an office document to a PostScript file through a remote service, using settings parsed
 * from the INI-style "param" value. Page_Load writes a leading status line and, for act
 * "office2ps", passes the parsed settings to Office2PS. Office2PS checks the destination, picks an
 * unused temporary .ps name, has the session client convert into it, then moves the result over
 * the destination. Results go back as an "[OperationResult]" section whose isSuccessful is true,
 * false or nowps.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Beldevo.Brabetra.Client.Contract;
using Beldevo.Brabetra.Client.StdJDF;
using Beldevo.Brabetra.Client.Common;

namespace Beldevo.Brabetra.Client
{
    public partial class Office2PSConvert : System.Web.UI.Page
    {
        //此接口表示未安装WPS
        public const int WPS_NOT_EXIST = -2;
        /// <summary>
        /// Writes the text unchanged, so callers append their own newline.
        /// </summary>
        protected void Response2Client(string info)
        {
            Response.Write(info);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string act = Request.Params.Get("act");
            // The "0" status line comes before any parsing, and the catch below clears it if
            // parsing throws.
            Response.Write("0\n");
            string strParam = Request["param"];

            try
            {
                //解析ini文件中的参数
                INIFileAccessor ini = new INIFileAccessor(strParam);

                //是否要处理
                if (act == "office2ps")
                {
                    Office2PS(ini);
                }
            }
            catch (Exception exc)
            {
                // Discards buffered output, including the leading "0", so the body becomes "-1"
                // and the exception message.
                Response.ClearContent();
                Response.Write("-1\n");
                Response.Write(exc.Message);
                Response.Flush();
            }
        }

        //转换功能实现函数
        private void Office2PS(INIFileAccessor ini)
        {

            //获取ini中的参数
            string OfficeFile = ini.GetValue("BasicParam", "srcfilename");
            string TmpFile = ini.GetValue("BasicParam", "dstfilename");
            string printername = ini.GetValue("BasicParam", "printername");

            int nRet = 0;

            //利用服务器请求服务
            try
            {
                // A destination outside both roots throws, and the catch below reports only
                // isSuccessful=false, without the message.
                if (!ElecrocSvc.IsInside(TmpFile, ElecrocSvc.Instance.JobRoot, ElecrocSvc.Instance.UploadRoot))
                    throw new UnauthorizedAccessException("The PostScript file is outside the jobs' and uploads' folders");

                //创建临时文件用于之后的转换
                DateTime dt = DateTime.Now;
                // Two digits each for year, month, day, hour, minute and second, plus three for
                // milliseconds, give a 15-digit stamp.
                string strTime = string.Format("{0:00}{1:00}{2:00}{3:00}{4:00}{5:00}{6:000}",
                            dt.Year % 100, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                // Keeps text up to and including the last backslash; with no backslash, -1 + 1
                // gives 0 and the path is empty.
                string path = TmpFile.Substring(0, TmpFile.LastIndexOf('\\') + 1); //获取临时文件路径

                string sOrgTmpFile = TmpFile;
                // Commas and semicolons are rewritten only for the temporary name, while
                // sOrgTmpFile keeps the real destination for the final move.
                TmpFile = TmpFile.Replace(",", "easi");
                TmpFile = TmpFile.Replace(";", "4.0");

                string tmppath = path + System.IO.Path.GetFileNameWithoutExtension(TmpFile) + strTime + ".ps"; //获取临时文件名字

                // Repeats with a fresh stamp until the name is free; retries append
                // ".office2ps.ps" to the whole rewritten path.
                while (System.IO.File.Exists(tmppath)) //保证临时文件名是不存在的
                {
                    dt = DateTime.Now;
                    strTime = string.Format("{0:00}{1:00}{2:00}{3:00}{4:00}{5:00}{6:000}",
                                dt.Year % 100, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                    tmppath = TmpFile + strTime + ".office2ps.ps";
                }

                #region convert office to ps by jdf
                Beldevo.Brabetra.Client.Contract.IElecrocClient client = ClientSession.Client();
                Office2PSInfo mj = new Office2PSInfo();
                mj.strOfficeFile = OfficeFile;
                mj.strPrinterName = printername;
                mj.strTmpFileName = tmppath;

                // A result of WPS_NOT_EXIST means WPS is missing, and any other nonzero value
                // means failure.
                RetInt ret = client.Request<RetInt>(mj);
                nRet = ret.Value;
                if (nRet == WPS_NOT_EXIST)
                        {
                            Response2Client("[OperationResult]" + '\n');
                            Response2Client("isSuccessful=nowps" + '\n');
                            return;
                        }
                        else if (nRet != 0)
                        {
                            Response2Client("[OperationResult]" + '\n');
                            Response2Client("isSuccessful=false" + '\n');
                            return;
                        }

                        //若ps文件存在，则将临时的ps文件移动到实际ps文件的位置       
                        if (System.IO.File.Exists(tmppath))
                        {
                            // File.Move throws when the target exists, so the old destination is
                            // deleted first.
                            if (System.IO.File.Exists(sOrgTmpFile))
                            {
                                System.IO.File.Delete(sOrgTmpFile);
                            }
                            // If no temporary file was produced, nothing is moved but success is
                            // still reported.
                            System.IO.File.Move(tmppath, sOrgTmpFile);
                        }
                        #endregion
            }
            catch (Exception)
            {
                //传 -1 表示转换失败
                nRet = -1;
                Response2Client("[OperationResult]" + '\n');
                Response2Client("isSuccessful=false" + '\n');
                return;
            }

            // Only a zero result reaches here, since each nonzero result returned above.
            Response2Client("[OperationResult]" + '\n');
            if (nRet != 0)
                Response2Client("isSuccessful=false" + '\n');
            else
                Response2Client("isSuccessful=true" + '\n');
        }
    }
}
