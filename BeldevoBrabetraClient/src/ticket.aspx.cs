/*
 * Handles ticket file requests chosen by the "act" parameter. It lists a ticket's files, exports a
 * ticket directory as XML, imports a file from the request body, and checks files against a list
 * sent in the body. Text replies begin with a "0" line, and any exception clears the output and
 * returns "-1" with the message. Names supplied in the request are joined to a base directory
 * through CombineWithin, which rejects any result that falls outside that base.
 */
using System;
using System.Text;
using Beldevo.Brabetra.Web;
using Beldevo.Brabetra.Client.Common;
using System.IO;
using System.Web.UI;
using System.Xml;
using Beldevo.Brabetra.Util;
using System.Security.Cryptography;
using Beldevo.Brabetra.Client.Archive;

namespace Beldevo.Brabetra.Client
{
	public partial class TicketManager : Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			string act = Request.Params.Get("act");
			if (act == null)
				return;

			Response.Write("0\n");
			try
			{
				if (act == "exportTicket")
				{
					this.ExportTicket();
				}
				else if (act == "listTicketFiles")
				{
					this.ListTicketFiles();
				}
				else if (act == "importTicket")
				{
					this.ImportTicket();
				}
				else if (act == "checkExists")
				{
					this.CheckExists();
				}
			}
			catch (Exception ex)
			{
				Response.ClearContent();
				Response.Write("-1\n");
				Response.Output.WriteLine(ex.Message);
				Response.Flush();
			}
		}

		private void ListTicketFiles()
		{
			var ticketName = Request.Params.Get("ticketName");
            var dirName = ElecrocSvc.Instance.ServerRoot;
            DirectoryInfo di = new DirectoryInfo(CombineWithin(dirName + "\\jt\\", ticketName));
			IOUtils.ListRecursive(di, Response.Output);
		}

		private void ExportTicket()
		{
			// Removes the "0" line written by Page_Load, so the response body holds only the XML
			// document.
			Response.ClearContent();
			var ticketName = Request.Params.Get("ticketName");
			var ticketDir = CombineWithin(InkSaveParam.INK_SAVE_DIR + "\\", ticketName);
			if (!Directory.Exists(ticketDir))
			{
				// A missing directory gives an empty 404 response rather than the "-1" text.
				Response.StatusCode = 404;
				return;
			}

			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("Ticket"));
			foreach (var path in Directory.GetFiles(ticketDir))
			{
				var ele = doc.CreateElement("File");
				ele.SetAttribute("Name", new FileInfo(path).Name);
				ele.SetAttribute("LastWriteTime", File.GetLastWriteTime(path).Ticks.ToString());
				doc.DocumentElement.AppendChild(ele);
				var data = File.ReadAllBytes(path);
				// Each file becomes a File element with its name, its last write time in ticks,
				// and its contents as base64 inside a CDATA section.
				ele.AppendChild(doc.CreateCDataSection(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)));
			}
			XmlWriterSettings setting = new XmlWriterSettings();
			setting.Encoding = Encoding.UTF8;
			setting.OmitXmlDeclaration = false;
			setting.Indent = true;
			XmlWriter writer = XmlWriter.Create(Response.OutputStream, setting);
			doc.WriteContentTo(writer);
			writer.Close();
		}

		private void ImportTicket()
		{
			var ticketName = Request.Params.Get("path");
			// With the line from Page_Load, the reply starts with two "0" lines.
			Response.Output.WriteLine("0");
			var path = CombineWithin(ArchiveAssistant.GetRefResPath("ticket"), ticketName);
			FileMode mode = FileMode.Create;
			FileInfo info = new FileInfo(path);
			DirectoryInfo dirInfo = info.Directory;
			if (!dirInfo.Exists)
			{
				dirInfo.Create();
			}
			// FileMode.Create overwrites any existing file at the same path.
			IOUtils.WriteDataFromStream(Request.InputStream, path, mode);
		}

		private static string CombineWithin(string baseDir, string relative)
		{
			string fullBase = string.IsNullOrEmpty(baseDir)
				? Path.GetFullPath(".") + Path.DirectorySeparatorChar
				: Path.GetFullPath(baseDir);
			// baseDir is joined directly to relative, so callers pass it with a trailing
			// separator. Example: the base "D:\root\jt\" with "..\x" resolves to "D:\root\x". That
			// path fails the prefix test and throws, which gives the "-1" reply.
			string full = Path.GetFullPath(baseDir + relative);
			if (!full.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
				throw new UnauthorizedAccessException("Invalid path: " + relative);
			return full;
		}

		private void CheckExists()
		{
			Response.Output.WriteLine("0");
			var baseDir = CurveConst.GetTicketDir();
			// The check reads its input from the request body and writes results after the two "0"
			// lines.
			IOUtils.CheckFileExists(baseDir, "", Request.InputStream, Response.Output);
		}
	}
}
