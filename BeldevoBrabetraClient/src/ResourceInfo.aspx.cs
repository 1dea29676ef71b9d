/*
 * Answers plain-text queries about a job's resources. Page_Load reads the act and jobID parameters
 * and picks a handler, which runs through AccessJob.Access with a read or modify lock level. Most
 * handlers fetch page, surface or dot-file details and write them to the response as key=value
 * lines. ModifyPage instead merges spot colors, posted as an INI section, into a catalog file on
 * the server. For a request that has an act parameter, the response starts with a status line: 0
 * before dispatch, replaced by -1 and the exception text if anything throws.
 */
namespace Beldevo.Brabetra.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Beldevo.Brabetra.Client.Common;
    using Beldevo.Brabetra.Client.Contract;
    using Beldevo.Brabetra.JobSvc;
    using Beldevo.Brabetra.JobSvc.TicketSvc;

    public class ResourceInfo : System.Web.UI.Page
    {
        #region ResoucreInfo
        /// <summary>
        /// Requests without act get an empty response. An unknown act value gets only the leading 0
        /// line, since no branch matches.
        /// </summary>
        void Page_Load(object sender, EventArgs e)
        {
            string action = Request.Params.Get("act");
            if (action == null) return;

            // The success status is written first so that handler output follows it. The catch
            // block discards it when a handler fails.
            Response.Output.WriteLine((int)0);

            try
            {
                // jobID is parsed inside the try, so a missing or non-numeric value produces the
                // -1 error response rather than an unhandled exception.
                int jobID = int.Parse(Request.Params.Get("jobID"));

                if (action.Equals("viewpage"))
                {
                    AccessJob.Access(jobID, LockLevel.Read, PageInfo);
                }
                else if (action.Equals("viewNormPage"))
                {
                    AccessJob.Access(jobID, LockLevel.Read, NormPdfInfo);
                }
                else if (action.Equals("viewsurface"))
                {
                    AccessJob.Access(jobID, LockLevel.Read, SurfaceInfo);
                }
                else if (action.Equals("modifypage"))
                {
                    AccessJob.Access(jobID, LockLevel.Modify, ModifyPage);
                }
                else if (action.Equals("viewdotinfo"))
                {
                    AccessJob.Access(jobID, LockLevel.Modify, DotInfo);
                }
                else if (action.Equals("dotSize"))
                {
                    AccessJob.Access(jobID, LockLevel.Modify, DotSize);
                }
            }
            catch (Exception ex)
            {
                // Clearing the buffered content drops the 0 line and any partial handler output,
                // so the client sees -1 followed by the exception's text.
                Response.ClearContent();
                Response.Output.WriteLine(-1);
                Response.Output.WriteLine(ex);
            }
        }

        /// <summary>
        /// BBox is a space-separated string, and its first two tokens are written as two bare
        /// lines. For example, "2480 3508" writes 2480 and then 3508. Fewer than two tokens throws,
        /// and Page_Load turns that into the -1 response.
        /// </summary>
        void DotSize(JobService job)
        {
            IElecrocClient client = ClientSession.Client();
            RetDotFileInfo result = client.Request<RetDotFileInfo>(new GetDotFileInfo { ResID = int.Parse(Request.Params["resID"]) });
            string bbox = result.BBox;
            string[] arr = bbox.Split(' ');
            TextWriter w = Response.Output;
            w.WriteLine(arr[0]);
            w.WriteLine(arr[1]);
        }

        void DotInfo(JobService job)
        {
            IElecrocClient client = ClientSession.Client();
            RetDotFileInfo result = client.Request<RetDotFileInfo>(new GetDotFileInfo { ResID = int.Parse(Request.Params["resID"]) });
            TextWriter w = Response.Output;
            w.WriteLine("DotFile=" + result.PathName);
            // The fixed pattern with invariant format info keeps the timestamp independent of the
            // server's culture.
            string lastTime = result.LastUpdate.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
            w.WriteLine("ModifyTime=" + lastTime);
            w.WriteLine("Separation=" + result.SeparationName);
            w.WriteLine("Resolution=" + result.ResolutionX);
            string bbox = result.BBox;
            // This is the same split as DotSize, but here the two tokens are labeled Width and
            // Height.
            string[] arr = bbox.Split(' ');
            w.WriteLine("Width=" + arr[0]);
            w.WriteLine("Height=" + arr[1]);
            w.WriteLine("FileSize=" + result.FileSize);
            w.WriteLine("ScreeningFamily=" + result.ScreeningFamily);
            w.WriteLine("Angle=" + result.Angle);
            w.WriteLine("Frequency=" + result.Frequency);
            w.WriteLine("GrayscaleLevel=" + result.GrayscaleLevel);
            w.WriteLine("FrequencyPointSize=" + result.FrequencyPointSize);
            w.WriteLine("TransferCurveSet=" + result.TransferCurveSet);
            w.WriteLine("TuneCurveSet=" + result.TuneCurveSet);
            w.WriteLine("IntendedCurveSet=" + result.IntendedCurveSet);
            w.WriteLine("DotGainCurveSet=" + result.DotGainCurveSet);
        }

        #region 输出PDF增强模块信息
        /// <summary>
        /// Produces exactly the PageInfo output for the resID request parameter.
        /// </summary>
        void NormPdfInfo(JobService job)
        {
            this.PageInfo(job);
        }
        #endregion

        void PageInfo(JobService job)
        {
            int resID = int.Parse(Request.Params["resID"]);

            WritePageInfo(resID, Response.Output);
        }

        /// <summary>
        /// Static and writer-agnostic, so the same key=value page report can go to any TextWriter.
        /// It obtains its own client from ClientSession. BBox is read as four values in X0, Y0, X1,
        /// Y1 order.
        /// </summary>
        public static void WritePageInfo(int resID, TextWriter w)
        {
            IElecrocClient c = ClientSession.Client();
            var info = c.Request<RetPageInfo>(new GetPageInfo { ResID = resID });
            w.WriteLine("PDLFile=" + info.PDLFile);
            w.WriteLine("PDFFile=" + info.PathName);
            w.WriteLine("PageNumber=" + info.PageNo);
            w.WriteLine("PDFFileSize=" + info.FileSize);
            w.WriteLine("LastUpdate=" + DateTimeUtils.FormatTime(info.LastUpdate));
            w.WriteLine("PDFVersion=" + info.PDFVersion);
            w.WriteLine("X0={0}", info.BBox[0]);
            w.WriteLine("Y0={0}", info.BBox[1]);
            w.WriteLine("X1={0}", info.BBox[2]);
            w.WriteLine("Y1={0}", info.BBox[3]);
            // Separation names are pipe-joined, so {"Cyan","Black"} becomes "Cyan|Black".
            w.WriteLine("SeparateColor=" + string.Join("|", info.SepColor));
            w.WriteLine("SpotControl=" + info.SpotUsage);
            foreach (var kv in info.Spots)
            {
                var v = kv.Value;
                // Each spot produces one line: its key, the first four values of its array, and a
                // literal 0 as the sixth field.
                w.WriteLine("SpotInPage={0}|{1}|{2}|{3}|{4}|{5}", kv.Key, v[0], v[1], v[2], v[3], 0);
            }
        }

        void SurfaceInfo(JobService job)
        {
            // Unlike the other handlers, this one requests through ClientExtension instead of a
            // session client instance.
            RetSurfaceInfo result = ClientExtension.Request<RetSurfaceInfo>(new GetSurfaceInfo { ResID = int.Parse(Request.Params["resID"]) });
            TextWriter wb = Response.Output;
            wb.WriteLine("SurfacePath={0}", result.SurfacePath);
            wb.WriteLine("Side={0}", result.Side);
            wb.WriteLine("Width={0}", result.Width);
            wb.WriteLine("Height={0}", result.Height);
            wb.WriteLine("ModifyTime={0}", result.LastUpdate);
            // Contents are numbered from 0 in array order. A blank entry still writes an empty
            // "ContentN=" line, so later indices keep their positions.
            for (int i = 0; i < result.Contents.Length; i++)
            {
                ContentInfo content = result.Contents[i];
                if (content.IsBlank)
                {
                    wb.WriteLine("Content{0}=", i);
                }
                else
                {
                    wb.WriteLine("Content{0}={1}|{2}|{3}|{4}|{5}|{6}", i, content.FileName, content.Width, content.Height, content.FileSize, content.LastUpdate, content.PageNo);
                }
            }
        }

        /// <summary>
        /// Path.GetFileName keeps only the last segment of catName, so the catalog is looked up
        /// directly under the Spots folder.
        /// </summary>
        void ModifyPage(JobService job)
        {
            var CatalogName = Path.GetFileName(Request.Params["catName"]);
            SpotClient[] SpotInfo = BuildSpotRecList("SpecialColor");
            string specialColorPath = Beldevo.Brabetra.ElecrocSvc.Instance.ServerRoot + "\\Resources\\Spots\\";
            // The catalog is the XML file named catName plus ".spt". The spots come from the
            // SpecialColor section of the posted body.
            XElement xmlDoc = XElement.Load(Path.Combine(specialColorPath, CatalogName + ".spt"));
            foreach (var spot in SpotInfo)
            {
                // Counts existing Spot elements whose Name attribute equals the posted name. This
                // decides between updating and appending.
                var count = xmlDoc.Elements("Spot").Where(o => o.Attribute("Name").Value == spot.name).ToList().Count;

                // The stored value is the four ink amounts separated by spaces. For example,
                // c=100, m=0, y=0, k=0 gives "100 0 0 0".
                string value = spot.c + " " + spot.m + " " + spot.y + " " + spot.k;

                // All matching elements get the new value, so duplicates in the catalog stay in
                // sync.
                if (count > 0)
                    xmlDoc.Elements("Spot").Where(o => o.Attribute("Name").Value == spot.name).ToList().ForEach(o => o.SetAttributeValue("Value", value)); ;


                if (count <= 0)
                {
                    xmlDoc.Add(new XElement("Spot",
                        new XAttribute("Name", spot.name),
                        new XAttribute("Value", value)));

                }
                // The file is saved once per posted spot, inside the loop. With no posted spots it
                // is not rewritten.
                xmlDoc.Save(Path.Combine(specialColorPath, CatalogName + ".spt"));
            }
        }

        /// <summary>
        /// Each entry value of the section is parsed as name|c|m|y|k|angle with invariant culture,
        /// and the entry keys are ignored. A missing or empty section yields an empty array. A
        /// value with fewer than six fields throws.
        /// </summary>
        SpotClient[] BuildSpotRecList(string section)
        {
            var list = new List<SpotClient>();
            INIFileAccessor f = GetPostInfo();
            Hashtable table = f.GetSection(section);
            if (table != null && table.Count > 0)
            {
                foreach (DictionaryEntry de in table)
                {
                    string[] parts = ((string)de.Value).Split('|');
                    list.Add(new SpotClient()
                    {
                        name = parts[0],
                        c = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture),
                        m = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture),
                        y = float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture),
                        k = float.Parse(parts[4], System.Globalization.CultureInfo.InvariantCulture),
                        angle = float.Parse(parts[5], System.Globalization.CultureInfo.InvariantCulture),
                        output = true
                    });
                }
            }
            return list.ToArray();
        }

        private INIFileAccessor GetPostInfo()
        {
            // The whole request body is read as INI text. Apart from catName, this is ModifyPage's
            // only input.
            StreamReader sr = new StreamReader(Request.InputStream);
            INIFileAccessor f = new INIFileAccessor(sr);
            return f;
        }

        /// <summary>
        /// Uses the same pipe-separated format as the section-based overload, taking the strings
        /// directly. A null array yields an empty array.
        /// </summary>
        SpotClient[] BuildSpotRecList(string[] SpotStringArr)
        {
            if (SpotStringArr != null)
            {
                return SpotStringArr.Select(o =>
                {
                    string[] parts = o.Split('|');
                    return new SpotClient
                    {
                        name = parts[0],
                        c = float.Parse(parts[1], CultureInfo.InvariantCulture),
                        m = float.Parse(parts[2], CultureInfo.InvariantCulture),
                        y = float.Parse(parts[3], CultureInfo.InvariantCulture),
                        k = float.Parse(parts[4], CultureInfo.InvariantCulture),
                        angle = float.Parse(parts[5], CultureInfo.InvariantCulture),
                        output = true
                    };
                })
                .ToArray();
            }
            return new SpotClient[0];
        }
        #endregion

        #region Web Form

        /// <summary>
        /// InitializeComponent must run before base.OnInit so that Page_Load is attached to Load
        /// before the page lifecycle continues.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }
        #endregion
    }
}
