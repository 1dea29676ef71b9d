// Stand-in for the Elecroc workflow server (see Program.cs): the PDF tool's lookups, stamps and
// templates. The stamps are a sign-in service (named users with passwords whose stamps are
// applied), which is not rebuilt here: no stamp user is registered and no user signs in, so the
// user list is empty, a sign-in's stamp list is refused (Result 1, no stamps), StampPdfEx refuses
// (Result 1) and a file carries no stamp positions. A template is a PDF file in
// SERVER\PDFToolTemplate (named without its .pdf); SubmitJob places its first page on the page at
// StartX/StartY into a new PDF with iTextSharp.LGPLv2.Core, recorded as the others (Compose.cs).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Beldevo.Brabetra.Client;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Beldevo.Brabetra.ElecrocServer
{
    public partial class ElecrocClientService
    {
        PDFToolRetCheckExist Answer(PDFToolCheckExist r)
        {
            return new PDFToolRetCheckExist { FileExist = File.Exists(Dest(NodeJob(r.NodeID), r.FileName)) ? 1 : 0 };
        }

        #region stamps (no sign-in service)

        PDFToolResponse Answer(GetStampUsersRequest r) { return new PDFToolResponse { Message = string.Empty }; }
        PDFToolResponse Answer(GetStampListRequest r) { return new PDFToolResponse { Result = 1, Message = string.Empty }; }
        PDFToolResponse Answer(GetStampInfoRequest r) { return new PDFToolResponse { Message = string.Empty }; }
        PDFToolResponse Answer(StampPdfExRequest r) { return new PDFToolResponse { Result = 1, Message = "No stamp user signs in" }; }

        #endregion

        #region templates

        /// <summary>The folder of the workflow server's program, which runs the PDF tool.</summary>
        PDFToolResponse Answer(GetProgPathRequest r)
        {
            return new PDFToolResponse { Message = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') };
        }

        static string TplFolder
        {
            get { return ElecrocSvc.Instance.ServerRoot + @"\PDFToolTemplate"; }
        }

        /// <summary>A template's file: a name in the template folder (.pdf added when it has no extension), or a path.</summary>
        static string Tpl(string name)
        {
            if (!Path.HasExtension(name))
                name += ".pdf";
            return Path.IsPathRooted(name) ? name : TplFolder + @"\" + name;
        }

        PDFToolResponse Answer(GetTplPathRequest r) { return new PDFToolResponse { Message = TplFolder }; }

        /// <summary>The templates' names, one a line.</summary>
        PDFToolResponse Answer(GetTplListRequest r)
        {
            return new PDFToolResponse { Message = string.Join("\n", Directory.GetFiles(TplFolder, "*.pdf").Select(Path.GetFileNameWithoutExtension).OrderBy(o => o)) };
        }

        /// <summary>Deletes the template: "0" when done, "1" when there is none.</summary>
        PDFToolResponse Answer(DeleteTplRequest r)
        {
            string file = Tpl(r.TplName);
            int result = File.Exists(file) ? 0 : 1;
            File.Delete(file);
            return new PDFToolResponse { Result = result, Message = result.ToString() };
        }

        /// <summary>The size of the template's first page.</summary>
        PDFToolResponse Answer(GetTplPreviewSizeRequest r)
        {
            var reader = new PdfReader(Tpl(r.TplName));
            Rectangle box = reader.GetPageSize(1);
            reader.Close();
            return new PDFToolResponse { Message = string.Format(CultureInfo.InvariantCulture, "Width={0}\nHeight={1}", box.Width, box.Height) };
        }

        /// <summary>The page with the template's first page placed with its lower left corner at StartX/StartY, as a new file.</summary>
        PDFToolResponse Answer(SubmitJobRequest r)
        {
            int pageNo = r.PageNo;
            string src = Source(r.ResID, r.PdfFileName, ref pageNo);
            string dst = Dest(r.JobID, r.PdfDstPath);
            var reader = string.IsNullOrEmpty(r.Pwd) ? new PdfReader(src) : new PdfReader(src, Encoding.Default.GetBytes(r.Pwd));
            var tpl = new PdfReader(Tpl(r.TplName));
            using (var fs = new FileStream(dst, FileMode.Create))
            {
                var doc = new Document(reader.GetPageSize(pageNo));
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                writer.DirectContent.AddTemplate(writer.GetImportedPage(reader, pageNo), 0, 0);
                Rectangle box = tpl.GetPageSize(1);
                writer.DirectContent.AddTemplate(writer.GetImportedPage(tpl, 1), r.StartX - box.Left, r.StartY - box.Bottom);
                doc.Close();
            }
            reader.Close();
            tpl.Close();
            Output(r.NodeID, r.JobID, dst);
            return new PDFToolResponse { Result = 0, Message = string.Empty };
        }

        #endregion
    }
}
