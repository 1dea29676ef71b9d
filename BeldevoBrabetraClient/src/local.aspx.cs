/*
 * Serves an ASP.NET endpoint that the client calls with an "act" query parameter to list, save,
 * rename, sort and delete resources of print jobs, and returns plain text that is parsed line by
 * line. Page_Load first writes a status line of 0, then dispatches. A few acts run directly. Most
 * need a jobID and run under AccessJob.Access with a read or write lock, and the handler receives
 * the locked JobService. Handlers read parameters from Request.Params, read ID or path lists from
 * the request body one item per line, call the job service through ClientExtension or
 * ClientSession, and write their results after the status line. Any exception clears the output
 * and writes an error block instead.
 */
using System.Data.SqlClient;
using System.IO;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Linq;

using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.JobSvc.TicketSvc;

using ResID = System.Int32;
using System.Diagnostics;
using Beldevo.Brabetra.Client.Common;
namespace Beldevo.Brabetra.Client
{
	public partial class LocalRes : System.Web.UI.Page
	{
		/// <summary>
		/// Key used to look up both the trace switch and the per-act optimize table in
		/// ServerAppConfig.
		/// </summary>
		public static string AspxName = "LocalAspx";
		bool bTrace=false;
		/// <summary>
		/// Set for each request from the optimize table; it stays false unless optimizing is
		/// enabled globally and the lowercased act has an entry.
		/// </summary>
		bool bOptimizeEnable = false;
		

		void Page_Load(object sender, EventArgs e)
		{
			bTrace = ServerAppConfig.IsTraceEnable(AspxName);

			// A request without "act" returns an empty response, with no status line.
			string act = Request.Params.Get("act");
			if (null == act)
				return;

			bOptimizeEnable=false;
			if (ServerAppConfig.IsOptimizeEnable())
			{
				Dictionary<string, bool> table = ServerAppConfig.GetOptimizePropertyTable(AspxName);
				if (table != null)
				{
					// Table keys are matched in lower case, so act "getBlankID" is looked up as
					// "getblankid"; a missing key leaves the flag false.
					string lowerAct = act.ToLower();
					bool value = false;
					if (table.TryGetValue(lowerAct, out value))
					{
						bOptimizeEnable = value;
					}
				}
			}

			// Leading 0 marks success; the catch blocks below call ClearContent so an error
			// response never starts with it.
			Response.Output.WriteLine(0);
			try
			{
				System.Diagnostics.Trace.WriteLine(act);

				if (act == "importjob")
					ImportRes();
				else if (act == "getPreflightStatus")
					GetPreflyStatus();
				else if (act == "getBlankID")
					GetBlankID();
				else if (act == "move")
				{
					string path = Request.Params.Get("path");
					string destpath = Request.Params.Get("destpath");
					move(path, destpath);
				}
				else if (act == "getDotColors")
					GetDotColors();
				else if (act == "generatePreview")
					GeneratePreview();
				else
				{
					// Every remaining act needs a numeric jobID; a missing or non-numeric value
					// throws here and is reported through the generic catch as -1.
					ResID jobID = int.Parse(Request.Params.Get("jobID"));
					System.Diagnostics.Trace.WriteLine(jobID);
					if (act == "input")
					{
						DateTime beginTime = DateTime.Now;
						// Handlers that only read use P_READ, and handlers that change the job's
						// resources use P_WRITE; AccessJob.Access passes the locked JobService to
						// the delegate.
						AccessJob.Access(jobID, LockLevel.P_READ, LoadInputRes);
						if (bTrace)
							System.Diagnostics.Trace.WriteLine(string.Format("{0} local.aspx::input (获取输入资源列表) consume time : {1} ms", "[Elecroc_WebServer]",
								(DateTime.Now - beginTime).TotalMilliseconds));
					}
					else if (act == "addSrcFile")
						AccessJob.Access(jobID, LockLevel.P_READ, AddSrcFile);
					else if (act == "save")
						AccessJob.Access(jobID, LockLevel.P_WRITE, SaveInputRes);
					else if (act == "newImposeSave")
						AccessJob.Access(jobID, LockLevel.P_WRITE, NewImposeSaveInputRes);
					else if (act == "saveoutput")
						AccessJob.Access(jobID, LockLevel.P_WRITE, SaveOutputRes);
					else if (act == "normOutput")
						AccessJob.Access(jobID, LockLevel.P_READ, LoadNormOutputRes);
					else if (act == "output")
						AccessJob.Access(jobID, LockLevel.P_READ, LoadOutputRes);
					else if (act == "preflightOutput")
						AccessJob.Access(jobID, LockLevel.P_READ, LoadPreflyOutRes);
					else if (act == "delete")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteRes);
					else if (act == "deleteDigitalRes")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteDigitalRes);
					else if (act == "deleteNormOutputRes")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteNormOutputRes);
					else if (act == "deleteCheckLine")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteCheckLine);
					else if (act == "deleteHotfolderRes")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteHotfolderRes);
					else if (act == "deleteManualRes")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteManualRes);
					else if (act == "deleteImposeRes")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteImposeRes);
					else if (act == "deletePitstopPreflight")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeletePitstopPreflightRes);
					else if (act == "deleteAccPreflight")
						AccessJob.Access(jobID, LockLevel.P_WRITE, DeleteAccPreflightRes);
					else if (act == "deleteTempOfTiffPreview")
						DeleteTempOfTiffPreview(jobID);
					else if (act == "sortinput")
						AccessJob.Access(jobID, LockLevel.P_WRITE, SortInputByTime);
					else if (act == "sortoutput")
						AccessJob.Access(jobID, LockLevel.P_WRITE, SortOutputByTime);
					else if (act == "saveHotfolderOutputRes")
						AccessJob.Access(jobID, LockLevel.P_WRITE, SaveHotfolderOutputRes);
					else if (act == "sortHotfolderResByTime")
						AccessJob.Access(jobID, LockLevel.P_WRITE, SortHotfolderResByTime);
					else if (act == "adjustinput")
						AccessJob.Access(jobID, LockLevel.P_WRITE, AdjustInput);
					else if (act == "newImposeAdjustinput")
						AccessJob.Access(jobID, LockLevel.P_WRITE, NewImposeAdjustInput);
					else if (act == "adjustoutput")
						AccessJob.Access(jobID, LockLevel.P_WRITE, AdjustOutput);
					else if (act == "lookup")
						AccessJob.Access(jobID, LockLevel.P_READ, GetProperty);
					else if (act == "putentry")
						AccessJob.Access(jobID, LockLevel.P_WRITE, SetProperty);
					else if (act == "renameSurface")
						AccessJob.Access(jobID, LockLevel.P_WRITE, RenameSurface);
					else if (act == "checkSurfaceExist")
						AccessJob.Access(jobID, LockLevel.P_READ, CheckSurfaceExist);
					else if (act == "checkPageResExists")
						AccessJob.Access(jobID, LockLevel.P_READ, CheckPageResExists);
					else if (act == "renamePageRes")
						AccessJob.Access(jobID, LockLevel.P_WRITE, RenamePageRes);
					else if (act == "resDetail")
						AccessJob.Access(jobID, LockLevel.P_READ, ResListDetail);
					else if (act == "customPageType")
						AccessJob.Access(jobID, LockLevel.P_READ, SetCustomPageType);
					else if (act == "customPart")
						AccessJob.Access(jobID, LockLevel.P_READ, SetPart);
					else
						throw new Exception("Invalid Request Act");
				}
			}
			catch (ExceptionBase e1)
			{
				Response.ClearContent();
				e1.WriteTo(Response.Output);
			}
			catch (Exception e2)
			{
				System.Diagnostics.Trace.WriteLine(e2);
				// The error response replaces the leading 0 with three lines: -1, the message and
				// the stack trace.
				Response.ClearContent();
				Response.Output.WriteLine(-1);
				Response.Output.WriteLine(e2.Message);
				Response.Output.WriteLine(e2.StackTrace);
			}
		}

		/// <summary>
		/// Writes the colors of one PDF page, one per line; "page" must parse as an int or the call
		/// throws before any request is sent.
		/// </summary>
		private void GetDotColors()
		{
			string path = Request.Params.Get("path");
			string page = Request.Params.Get("page");
			using (var client = ClientExtension.NewClient())
			{
				// Color extraction can run long, so this client's operation timeout is raised to
				// 30 minutes; it applies only inside this using block.
				client.InnerChannel.OperationTimeout = TimeSpan.FromMinutes(30);
				string[] ret = ClientExtension.Request<RetStrList>(client, new GetPageColors
					{
						PathName = path,
						PageNo = int.Parse(page)
					}).Value;
				foreach (var s in ret)
				{
					Response.Output.WriteLine(s);
				}
			}
		}

		private void move(string path, string destPath)
		{
			// "path" holds several IDs joined by '|'; for example " a|b " is trimmed and split
			// into ["a","b"], all moved to destPath in one request.
			string[] strpath = path.Trim().Split('|');
			HFFileMoveRequest request = new HFFileMoveRequest();
			request.strID = strpath;
			request.strNewPath = destPath;
			var response = ClientExtension.Request<RetHFFileMove>(request);
			Response.Output.WriteLine(response.Value);
		}

		private void GeneratePreview()
		{
			// The PDF file name arrives as Base64 and is decoded with Encoding.Default, the system
			// code page, so the client must encode it with the same page.
			byte[] data = Convert.FromBase64String(Request["pdfFileName"]);
			string pdfFileName = Encoding.Default.GetString(data);
			int pageNumber = int.Parse(Request["pageNumber"]);
			var request = new GeneratePreviewRequest
			{
				PdfFileName = pdfFileName,
				PageNumber = pageNumber,
			};
			var response = ClientExtension.Request<GeneratePreviewResponse>(request);

			// Three result lines: success flag, preview file name, thumbnail file name.
			Response.Output.WriteLine(response.IsSucceed);
			Response.Output.WriteLine(response.PreviewFileName);
			Response.Output.WriteLine(response.ThumbnailFileName);
		}

		private void GetBlankID()
		{
			ResID blankID = ClientExtension.Request<RetResID>(new GetBlankID()).ResID;
			Response.Output.WriteLine(blankID);
		}

		/// <summary>
		/// The writers below each cast to one concrete detail type and write "Key=Value" lines;
		/// they are only reached through ResDetailMap, so the cast matches the runtime type.
		/// </summary>
		static void SrcFileWriter(ResInfoDetail detail, TextWriter w)
		{
			var src = (SrcFileDetail)detail;
			w.WriteLine("PathName=" + src.PathName);
		}

		static void PagePDFWriter(ResInfoDetail detail, TextWriter w)
		{
			var page = (PagePDFDetail)detail;
			w.WriteLine("PathName=" + page.PathName);
			w.WriteLine("PageNo=" + page.PageNo);
			w.WriteLine("OrgPageNo=" + page.OrgPageNo);
			w.WriteLine("PageType=" + page.TypeCode);
			w.WriteLine("TypePageNo=" + page.TypePageNo);
			w.WriteLine("PageFlags=" + page.PageFlags);
			w.WriteLine("SrcFileName=" + page.SrcFileName);
			w.WriteLine("PartName=" + page.PartName);
			w.WriteLine("ColorMode=" + page.ColorMode);
			w.WriteLine("Creep=" + page.Creep);
			// ReplacedByName appears only when set, so readers must not expect a fixed line count
			// per page.
			if (page.ReplacedByName != null)
			{
				w.WriteLine("ReplacedByName=" + page.ReplacedByName);
			}
			w.WriteLine("Stamped=" + page.Stamped);
			w.WriteLine("JtpType=" + page.JtpType);
			w.WriteLine("SubPageType=" + page.nSubPageType);
		}

		static void SurfaceWriter(ResInfoDetail detail, TextWriter w)
		{
			var page = (SurfaceDetail)detail;
			w.WriteLine("SigNo=" + page.SigNo);
			w.WriteLine("SheetNo=" + page.SheetNo);
			w.WriteLine("isBack=" + page.isBack);
			w.WriteLine("PathName=" + page.PathName);
			w.WriteLine("DisplayName=" + page.DisplayName);
			if (page.ReplacedByName != null)
			{
				w.WriteLine("ReplacedByName=" + page.ReplacedByName);
			}
			w.WriteLine("PdfResID=" + page.PdfResID);
			w.WriteLine("Stamped=" + page.Stamped);
			w.WriteLine("JtpType=" + page.JtpType);
			w.WriteLine("SubPageType=" + page.nSubPageType);
		}

		static void DotFileWriter(ResInfoDetail detail, TextWriter w)
		{
			var dot = (DotFileDetail)detail;
			w.WriteLine("PathName=" + dot.PathName);
			w.WriteLine("Color=" + dot.Color);
		}

		static void DotPageWriter(ResInfoDetail detail, TextWriter w)
		{
			var dot = (DotPageDetail)detail;
			w.WriteLine("PageName=" + dot.PageName);
			w.WriteLine("BBox=" + dot.BBox);
			w.WriteLine("ResX=" + dot.ResX);
			w.WriteLine("ResY=" + dot.ResY);
			w.WriteLine("Colors=" + string.Join("|", dot.Colors));
			// isInner is a constant and is written as "isInner=True" for every dot page.
			w.WriteLine("isInner=" + true);
			w.WriteLine("DisplayType=" + dot.DisplayType);
			var displayName = dot.DisplayName;
			// Each display name gets an indexed key, for example DisplayName0=...,
			// DisplayName1=...
			for (int i = 0; i < displayName.Length; ++i)
			{
				w.WriteLine("DisplayName{0}={1}", i, displayName[i]);
			}
		}

		/// <summary>
		/// Chooses a writer by the exact runtime type of a detail; a subclass or other type not
		/// listed here throws KeyNotFoundException in ResListDetail.
		/// </summary>
		static public Dictionary<Type, Action<ResInfoDetail, TextWriter>> ResDetailMap = new Dictionary<Type, Action<ResInfoDetail, TextWriter>>
		{
			{typeof(SrcFileDetail), SrcFileWriter},
			{typeof(PagePDFDetail), PagePDFWriter},
			{typeof(SurfaceDetail), SurfaceWriter},
			{typeof(DotFileDetail), DotFileWriter},
			{typeof(DotPageDetail), DotPageWriter},
		};

		/// <summary>
		/// Lazily yields body lines; nothing is read until the sequence is enumerated, and it can
		/// be enumerated only once because the stream is not rewound.
		/// </summary>
		private IEnumerable<string> ReadLines()
		{
			StreamReader read = new StreamReader(Request.InputStream);
			while (true)
			{
				string line = read.ReadLine();
				if (line == null)
					break;
				yield return line;
			}
		}

		private IEnumerable<int> ReadIntList()
		{
			// Every line must be an integer; a blank or non-numeric line throws FormatException
			// when the sequence is enumerated.
			return ReadLines().Select(s => Int32.Parse(s));
		}

		/// <summary>
		/// Writes one "[resID]" section per resource, followed by its typed fields and JobID;
		/// isReplace=true switches to the substitution log.
		/// </summary>
		private void ResListDetail(JobService job)
		{
			if (Request.Params["isReplace"] == "true")
			{
				ReplacedResListDetail(job);
				return;
			}

			// Duplicates are dropped before the request, so a body of 5, 7, 5 asks for [5, 7].
			int[] resIDs = ReadIntList().Distinct().ToArray();
			var client = ClientSession.Client();
			var detail = ClientExtension.Request<RetResDetail>(client, new GetResDetail { ResID = resIDs }).Info;
			var w = Response.Output;
			for (int i = 0; i < detail.Length; ++i)
			{
				// The i-th detail is paired with the i-th requested ID, so the result array is
				// taken to follow request order and length.
				w.WriteLine(string.Format("[{0}]", resIDs[i]));
				Type t = detail[i].GetType();
				ResDetailMap[t](detail[i], w);
				w.WriteLine("JobID=" + detail[i].JobID);
			}
		}

		private void ReplacedResListDetail(JobService job)
		{
			int[] resIDs = ReadIntList().Distinct().ToArray();
			var client = ClientSession.Client();
			var w = Response.Output;
			var log = ClientExtension.Request<RetNodeSubstituteLog>(client, new GetNodeSubstituteLog
			{
				JobID = job.JobID,
				NodeID = resIDs,
			}).Log;
			foreach (string line in log)
			{
				// Each log line holds at least ten '|' fields: node ID, path, page number,
				// original page number, type, type page number, flags, source file, part and
				// replacing name; a shorter line throws IndexOutOfRangeException.
				string[] s = line.Split('|');
				w.WriteLine(string.Format("[{0}]", s[0]));
				w.WriteLine("PathName=" + s[1]);
				w.WriteLine("PageNo=" + s[2]);
				w.WriteLine("OrgPageNo=" + s[3]);
				w.WriteLine("PageType=" + s[4]);
				w.WriteLine("TypePageNo=" + s[5]);
				w.WriteLine("PageFlags=" + s[6]);
				w.WriteLine("SrcFileName=" + s[7]);
				w.WriteLine("PartName=" + s[8]);
				w.WriteLine("ReplacedByName=" + s[9]);
				w.WriteLine("JobID=" + job.JobID);
			}
		}

		/// <summary>
		/// Reads one named property of a node and writes its value after the status line.
		/// </summary>
		private void GetProperty(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			string key = Request.Params["key"];
			string val = ClientExtension.Request<RetString>(ClientSession.Client(), new GetNodeProp
			{
				NodeID = nodeID,
				Name = key
			}).Value;
			Response.Output.WriteLine(val);
		}

		/// <summary>
		/// Writes the value of "value" under "key" on the node and writes nothing besides the
		/// status line.
		/// </summary>
		private void SetProperty(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			string key = Request.Params["key"];
			string val = Request.Params["value"];
			ClientSession.Client().Request(new SetNodeProp
			{
				NodeID = nodeID,
				Name = key,
				Value = val
			});
		}

		private void RenameSurface(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			string resID = Request.Params["resID"];
			string newName = Request.Params["newName"];
			job.Ticket.RenameSurface(nodeID, resID, newName);
		}

		private void CheckSurfaceExist(JobService job)
		{
			string newName = Request.Params["newName"];
			bool result = job.Ticket.SurfaceExist(newName);
			// Response.Clear removes the leading 0, so the response is 0 when the surface name
			// exists and -1 when it does not.
			Response.Clear();
			if (result)
				Response.Output.WriteLine(0);
			else
				Response.Output.WriteLine(-1);
		}

		private void CheckPageResExists(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			string resID = Request.Params["resID"];
			ResRename rename = ResRename.CreateCheckExistsCmd(RenameOp.CHECK_EXIST, nodeID, resID);
			ExecuteCmd(job, rename);
		}

		private void RenamePageRes(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			string resID = Request.Params["resID"];
			string newName = Request.Params["newName"];
			ResRename rename = ResRename.CreateRenameCmd(RenameOp.PAGE, nodeID, resID, newName);
			ExecuteCmd(job, rename);
		}

		/// <summary>
		/// Runs a ticket command and writes "true" or "false". A null result adds nothing after the
		/// status line. Errors are reported here rather than in Page_Load.
		/// </summary>
		private void ExecuteCmd(JobService job, TicketService cmd)
		{
			try
			{
				object retvalue;
				retvalue = job.Ticket.ProcessService(cmd);
				if (null == retvalue)
					return;
				// Compares with Boolean.TrueString ("True"), so a bool true result prints "true"
				// and any other value prints "false".
				if (Boolean.TrueString == retvalue.ToString())
					Response.Output.WriteLine("true");
				else
					Response.Output.WriteLine("false");
			}
			catch (Exception e)
			{
				Response.ClearContent();
				// Writes -1 and then the whole exception text in place of the status line.
				Response.Output.WriteLine(-1);
				Response.Output.WriteLine(e);
			}
		}

		/// <summary>
		/// One line per resource with seven '|'-separated fields; Version uses the "s" format
		/// (yyyy-MM-ddTHH:mm:ss), which sorts correctly as plain text.
		/// </summary>
		public static void WriteResInfo(IEnumerable<ResInfo> info, TextWriter w)
		{
			foreach (ResInfo inf in info)
				w.WriteLine(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}",
						inf.ResID, inf.Type, inf.Version.ToString("s"), inf.ParentID, inf.Status, inf.Prefix, inf.RefID));
		}

		private void AddSrcFile(JobService job)
		{
			// Each body line is one source file path, added to the node in one request; the
			// returned ResInfo list is written with WriteResInfo.
			int nodeID = Int32.Parse(Request.Params["nodeID"]);

			StreamReader read = new StreamReader(Request.InputStream);
			List<string> list = new List<string>(367);
			while (true)
			{
				string line = read.ReadLine();
				if (line == null)
					break;
				list.Add(line);
			}
			var client = ClientSession.Client();
			ResInfo[] info = ClientExtension.Request<RetResInfo>(client, new AddSrcFile
			{
				NodeID = nodeID,
				PathName = list.ToArray(),
			}).Info;

			TextWriter w = Response.Output;

			WriteResInfo(info, w);
		}

		private void LoadInputRes(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			var client = ClientSession.Client();
			int sortType;
			// A missing or invalid sortType or descent leaves 0, so the default is sort type 0,
			// ascending; descent "1" becomes true and "abc" becomes false.
			Int32.TryParse(Request.Params["sortType"], out sortType);
			int descent;
			Int32.TryParse(Request.Params["descent"], out descent);
			ResInfo[] info = ClientExtension.Request<RetResInfo>(client, new GetNodeInput
			{
				NodeID = nodeID,
				SortType = (ResSortType)(sortType),
				Descent = (descent != 0),
			}).Info;
			TextWriter w = Response.Output;
			WriteResInfo(info, w);
		}

		/// <summary>
		/// The adjust acts reuse the save handlers, so their body format is the same.
		/// </summary>
		private void AdjustInput(JobService job)
		{
			this.SaveInputRes(job);
		}

		private void NewImposeAdjustInput(JobService job)
		{
			this.NewImposeSaveInputRes(job);
		}

		private void AdjustOutput(JobService job)
		{
			SaveOutputRes(job);
		}

		private void SaveInputRes(JobService job)
		{
			// Body lines are "resID|prefix", for example "42|A" adds 42 and "A"; the two lists
			// stay parallel, and a line without '|' throws IndexOutOfRangeException.
			int nodeID = Int32.Parse(Request.Params["nodeID"]);

			var client = ClientSession.Client();
			StreamReader read = new StreamReader(Request.InputStream);
			List<int> list = new List<int>(367);
			List<string> resList = new List<string>();
			while (true)
			{
				string line = read.ReadLine();
				if (line == null)
					break;
				var s = line.Split('|');
				list.Add(Int32.Parse(s[0]));
				resList.Add(s[1]);
			}

			client.Request(new SetNodeInput
			{
				NodeID = nodeID,
				Input = list.ToArray(),
				Prefix = resList.ToArray(),
			});
		}

		private void NewImposeSaveInputRes(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);

			var client = ClientSession.Client();
			StreamReader read = new StreamReader(Request.InputStream);
			List<int> list = new List<int>(367);
			List<string> resList = new List<string>();
			List<string> refList = new List<string>();
			while (true)
			{
				string line = read.ReadLine();
				if (line == null)
					break;
				// Same as SaveInputRes with a third field: each line is "resID|prefix|refID".
				var s = line.Split('|');
				list.Add(Int32.Parse(s[0]));
				resList.Add(s[1]);
				refList.Add(s[2]);
			}

			client.Request(new NewImposeSetNodeInput
			{
				NodeID = nodeID,
				Input = list.ToArray(),
				Prefix = resList.ToArray(),
				RefIDs = refList.ToArray(),
			});
		}

		/// <summary>
		/// Normalized and preflight output are read with the same request as regular output.
		/// </summary>
		private void LoadNormOutputRes(JobService job)
		{
			LoadOutputRes(job);
		}

		private void LoadOutputRes(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);

			var client = ClientSession.Client();
			int sortType;
			Int32.TryParse(Request.Params["sortType"], out sortType);
			int descent;
			Int32.TryParse(Request.Params["descent"], out descent);
			ResInfo[] info = ClientExtension.Request<RetResInfo>(client, new GetNodeOutput
			{
				NodeID = nodeID,
				SortType = (ResSortType)(sortType),
				Descent = (descent != 0),
			}).Info;

			TextWriter w = Response.Output;
			WriteResInfo(info, w);
		}

		private void LoadPreflyOutRes(JobService job)
		{
			LoadOutputRes(job);
		}

		ArrayList _copyRes = new ArrayList(6);

		/// <summary>
		/// Deletes the listed resource IDs from the node; an empty body throws "no resource"
		/// through DataFromStream. The extra "0" follows the status line written by Page_Load.
		/// </summary>
		private void DeleteRes(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params.Get("nodeID"));

			int[] resID = DataFromStream();

			job.Ticket.DeleteResource(resID, nodeID);
			Response.Output.WriteLine("0");
		}

		private void DeleteDigitalRes(JobService job)
		{
			// Reads jobID again from the request, because this handler gets only the JobService.
			int jobID = Int32.Parse(Request.Params.Get("jobID"));

			string nodeID = Request.Params.Get("nodeID");
			// bool.Parse throws if bEmpty or bRemoveAll is missing or not "true"/"false" (case is
			// ignored).
			bool bEmpty = bool.Parse(Request.Params.Get("bEmpty"));
			bool bRemoveAll = bool.Parse(Request.Params.Get("bRemoveAll"));
			string jobRootPath = ElecrocSvc.JobPath(jobID);
			// Concatenated with no separator, so JobPath must return a path that ends with one.
			string fullPath = jobRootPath + "tiffs";

			if (Directory.Exists(fullPath))
			{
				DirectoryInfo info = new DirectoryInfo(fullPath);
				string fileNameHead = String.Empty;
				// bRemoveAll takes precedence over bEmpty; if neither is set, the body lists the
				// files to remove.
				if (bRemoveAll)
				{
					FileInfo[] fileInfos = info.GetFiles();
					foreach (FileInfo fileInfo in fileInfos)
					{
						fileInfo.Delete();
					}
				}
				else if (bEmpty)
				{
					// With bEmpty, only files whose names start with the node ID and '_' are
					// deleted, for example "12_..." for node 12.
					fileNameHead = nodeID + "_";
					FileInfo[] fileInfos = info.GetFiles();
					foreach (FileInfo fileInfo in fileInfos)
					{
						if (fileInfo.Name.StartsWith(fileNameHead))
						{
							fileInfo.Delete();
						}
					}
				}
				else
				{
					string[] tempFiles = DataFromStreamEx();
					foreach (string str in tempFiles)
					{
						// Each listed name loses ".jpg" and is then used as a prefix, so
						// "12_3.jpg" deletes every file whose name starts with "12_3".
						fileNameHead = str.Replace(".jpg", "");
						FileInfo[] fileInfos = info.GetFiles();
						foreach (FileInfo fileInfo in fileInfos)
						{
							if (fileInfo.Name.StartsWith(fileNameHead))
							{
								fileInfo.Delete();
							}
						}
					}
				}
			}
			// A missing tiffs directory is not an error; the response still ends with 0.
			Response.Output.WriteLine("0");
		}

		private void DeleteNormOutputRes(JobService job)
		{
			DeleteRes(job);
		}

		private void DeleteHotfolderRes(JobService job)
		{
			// Uses the service's RemoveNodeInput and writes its integer result rather than a fixed
			// 0.
			var response = ClientExtension.Request<RetInt>(new RemoveNodeInput
			{
				NodeID = int.Parse(Request.Params.Get("nodeID")),
				ResID = ReadIntList().ToArray(),
			});
			Response.Output.WriteLine(response.Value);
		}

		private void DeleteManualRes(JobService job)
		{
		}

		private void DeleteImposeRes(JobService job)
		{
			DeleteRes(job);
		}

		private void DeletePitstopPreflightRes(JobService job)
		{
			DeleteRes(job);
		}

		private void DeleteAccPreflightRes(JobService job)
		{
			DeleteRes(job);
		}

		/// <summary>
		/// Reads the whole body as one integer per line and closes the reader, which also closes
		/// the request input stream; an empty body throws so the caller reports -1.
		/// </summary>
		private int[] DataFromStream()
		{
			StreamReader sr = new StreamReader(Request.InputStream);

			List<int> ids = new List<int>();
			String line;
			while ((line = sr.ReadLine()) != null)
			{
				ids.Add(int.Parse(line));
			}
			sr.Close();

			if (ids.Count == 0)
				throw new Exception("no resource");

			return ids.ToArray();
		}

		/// <summary>
		/// Same as DataFromStream but keeps each line as a string, used for file names.
		/// </summary>
		private string[] DataFromStreamEx()
		{
			StreamReader sr = new StreamReader(Request.InputStream);

			List<string> ids = new List<string>();
			String line;
			while ((line = sr.ReadLine()) != null)
			{
				ids.Add(line);
			}
			sr.Close();

			if (ids.Count == 0)
				throw new Exception("no resource");

			return ids.ToArray();
		}

		/// <summary>
		/// Runs outside AccessJob and catches its own errors, writing only the message after the
		/// leading 0, so failures do not replace the status line.
		/// </summary>
		private void DeleteTempOfTiffPreview(int jobID)
		{
			try
			{
				string nodeID = Request.Params.Get("nodeID");
				StreamReader sr = new StreamReader(Request.InputStream);
				ArrayList list = new ArrayList();
				String line;
				while ((line = sr.ReadLine()) != null)
				{
					list.Add(line);
				}
				sr.Close();
				string[] jobInfo = (string[])(list.ToArray(typeof(string)));
				// Directories are at DEFAULT_DIR\jobID\nodeID\name; each body line names one
				// directory to remove with its contents.
				string jobRootPath = Beldevo.Brabetra.Preview.PreviewConfig.DEFAULT_DIR + "\\" + jobID;
				string basePath = jobRootPath + "\\" + nodeID;
				foreach (string job in jobInfo)
				{
					string fullPath = basePath + "\\" + job;
					// Containment is checked against the job root, not the node folder; names that
					// resolve outside it are skipped without any output.
					if (!IsInsideFolder(jobRootPath, fullPath))
						continue;
					DirectoryInfo dir = new DirectoryInfo(fullPath);
					if (dir.Exists)
					{
						Directory.Delete(fullPath, true);
					}
				}
			}
			catch (Exception e)
			{
				this.Response.Output.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// GetFullPath resolves ".." segments before the prefix test. The trailing separator keeps
		/// "C:\p\12" from matching "C:\p\123\x", and the test ignores case.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
			string target = Path.GetFullPath(path);
			return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		private void SetCustomPageType(JobService job)
		{
			int customPageType = Int32.Parse(Request.Params["customPageType"]);
			int startPageNo = Int32.Parse(Request.Params["startPageNo"]);
			// The body is read only when ToArray runs inside the request object.
			var resList = ReadIntList();
			ClientExtension.Request(new SetPageType
			{
				TypeCode = customPageType,
				StartPageNo = startPageNo,
				PageResID = resList.ToArray(),
			});
			Response.Output.WriteLine("0");
		}

		private void SetPart(JobService job)
		{
			string partName = Request.Params["partName"];
			var resList = ReadIntList();
			ClientExtension.Request(new SetPart
			{
				PartName = partName,
				PageResID = resList.ToArray(),
			});
			Response.Output.WriteLine("0");
		}

		/// <summary>
		/// Writes one preflight status per line, in the order the service returns them.
		/// </summary>
		private void GetPreflyStatus()
		{
			var resList = ReadIntList();
			var status = ClientExtension.Request<RetPagePreflyStatus>(new GetPagePreflyStatus
			{
				ResID = resList.ToArray(),
			}).Status;
			foreach (int s in status)
			{
				Response.Output.WriteLine(s);
			}
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the page's Init handlers see
			// anything it sets up.
			base.OnInit(e);
		}

		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{

		}
		#endregion
	}
}
