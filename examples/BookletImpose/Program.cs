// The caller of BeldevoBrabetraJTPSimpleJTPImpos's booklet imposition (BookletImpose): it registers the services for the
// database on a machine, makes a job of four A4 pages, writes the node's ticket and imposes it on
// the shipped templates. Usage: BookletImposeExample.exe [machine] [job folder]; run.sh runs it.
using System;
using System.IO;
using System.Linq;
using Beldevo.Brabetra;
using Beldevo.Brabetra.JTP.SimpleJTP.Impose;
using Beldevo.Brabetra.Stock;
using Beldevo.PDF;
using iTextSharp.text;
using iTextSharp.text.pdf;

static class Program
{
    static int Main(string[] args)
    {
        string machine = args.Length > 0 ? args[0] : "127.0.0.1,1433";
        string jobPath = Path.GetFullPath(args.Length > 1 ? args[1] : "booklet");
        Directory.CreateDirectory(jobPath);

        var booklet = new BookletImpose();
        if (!booklet.Initial(machine))
            return 1;

        // The pages: a PDF of four A4 pages, each showing its number.
        string pdf = Path.Combine(jobPath, "pages.pdf");
        using (var fs = new FileStream(pdf, FileMode.Create))
        {
            var doc = new Document(PageSize.A4);
            var writer = PdfWriter.GetInstance(doc, fs);
            doc.Open();
            for (int i = 1; i <= 4; i++)
            {
                if (i > 1) doc.NewPage();
                ColumnText.ShowTextAligned(writer.DirectContent, Element.ALIGN_CENTER, new Phrase("P" + i, new Font(Font.HELVETICA, 96)), 297, 400, 0);
            }
            doc.Close();
        }

        // The job and its page resources, through the data classes; the product names files by
        // Windows paths (MONO_IOMAP=all turns the backslashes).
        pdf = pdf.Replace('/', '\\');
        int jobID = 0;
        int[] pageIDs = null;
        DBTrans.ReadCommitted().AutoCommit(db =>
        {
            // A job as the job page makes it (its CreateJob procedure).
            string name = "booklet" + Guid.NewGuid().ToString("N").Substring(0, 8);
            db.Context.ExecuteCommand("CreateJob 1,{0},001,N'',N'',N'',N'','','1',N'example',1,0", name);
            jobID = db.Jobs().ToList().Single(o => o.JobName.Trim() == name).JobID;
            var info = new PageInfoClass(new DoPageInfoClass());
            info.OpenPDF(pdf);
            var pages = Enumerable.Range(1, info.GetPageCount())
                .Select(i => PageFileExtension.WritePDFPage(db, (byte)ResTypeID.PagePDF, pdf, i, info)).ToList();
            info.ClosePDF();
            pages.ForEach(p => p.SetJobID(jobID));
            db.SubmitChanges();
            pageIDs = pages.Select(p => p.ID).ToArray();
        });

        // The node's ticket: the booklet's parameters and its pages.
        string jdf = Path.Combine(jobPath, "booklet.jdf");
        File.WriteAllText(jdf, "<JDF ID=\"Node1\" JobID=\"Booklet\"><ResourcePool>"
            + "<FZ_AutoImpositionParams FZ_ImposeType=\"Booklet\" FZ_Binding=\"SaddleStitch\" FZ_Direction=\"Left\" FZ_DoubleFace=\"None\"/>"
            + "<RunList ID=\"in_Page\" Class=\"Parameter\">"
            + string.Concat(pageIDs.Select((id, i) => "<Run><RunSeparation><LayoutElement FZ_PageNo=\"" + (i + 1) + "\" ResID=\"" + id
                + "\"><FileSpec FileName=\"" + pdf + "\"/></LayoutElement></RunSeparation></Run>"))
            + "</RunList></ResourcePool><JDF ID=\"JTP1_1\"><ResourceLinkPool><RunListLink rRef=\"in_Page\" Usage=\"input\"/>"
            + "</ResourceLinkPool></JDF></JDF>");

        // A3 landscape: two A4 pages side by side.
        string templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates");
        int result = booklet.Run(jdf, jobPath, templates, jobID, 1, 1, 1190.55f, 841.89f);
        Console.WriteLine("result: " + result);
        Console.WriteLine("imposed PDF: " + Path.Combine(Path.Combine(jobPath, "Surfaces"), "1_Surface.pdf"));
        return result;
    }
}
