using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;
using Beldevo.Brabetra.Client;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Web
{
    /// <summary>PDFRotate's rotation of a plain PDF, run by the page class itself.</summary>
    public class PdfRotateTests
    {
        /// <summary>A two-page A4 PDF with the preview and thumbnail of its page 2 beside it.</summary>
        internal static void TwoPagesWithPreviews(string pdf)
        {
            using (var fs = File.Create(pdf))
            {
                var doc = new Document(PageSize.A4);
                PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new Paragraph("one"));
                doc.NewPage();
                doc.Add(new Paragraph("two"));
                doc.Close();
            }
            foreach (string kind in new[] { "Pre", "Tmb" })
                using (var bmp = new Bitmap(20, 10))
                    bmp.Save(Path.Combine(Path.GetDirectoryName(pdf), Path.GetFileNameWithoutExtension(pdf) + "_p0002_" + kind + ".jpg"));
        }

        [Fact]
        public void ThePageOfAFileIsTurnedWithItsPreviews()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pdfrotate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string pdf = Path.Combine(dir, "doc.pdf");
            TwoPagesWithPreviews(pdf);

            // The page runs in its own application domain: System.Web's response objects turn a
            // domain's configuration into System.Web's, which would hide the tests' App.config.
            AppDomain domain = AppDomain.CreateDomain("pdfrotate", null, AppDomain.CurrentDomain.SetupInformation);
            string output;
            try
            {
                var runner = (Rotator)domain.CreateInstanceAndUnwrap(typeof(Rotator).Assembly.FullName, typeof(Rotator).FullName);
                output = runner.Rotate(pdf, 2, 90);
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.Equal("Rotate Success", output.Trim());
            var reader = new PdfReader(pdf);
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Equal(0, reader.GetPageRotation(1));
            Assert.Equal(270, reader.GetPageRotation(2));
            reader.Close();
            using (var pre = new Bitmap(Path.Combine(dir, "doc_p0002_Pre.jpg")))
                Assert.Equal(new Size(10, 20), pre.Size);
            Assert.Equal(3, Directory.GetFiles(dir).Length);
            Directory.Delete(dir, true);
        }

        /// <summary>Runs PDFRotate.startRotate on one page of a file, with the response that
        /// Page.ProcessRequest would give the page; returns what the page wrote.</summary>
        public class Rotator : MarshalByRefObject
        {
            public string Rotate(string pdf, int pageNo, int rotate)
            {
                var page = (PDFRotate)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(PDFRotate));
                var output = new StringWriter();
                foreach (FieldInfo f in typeof(System.Web.UI.Page).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                    if (f.FieldType == typeof(HttpResponse))
                        f.SetValue(page, new HttpResponse(output));
                var info = new RotateInfo { m_nRotate = rotate, m_nPageCount = 1, m_nPageList = new System.Collections.Generic.List<RotatePageInfo>() };
                info.m_nPageList.Add(new RotatePageInfo { m_nPageNo = pageNo, m_nResType = 3, m_strPath = pdf });
                typeof(PDFRotate).GetField("rotateInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, info);
                page.startRotate();
                return output.ToString();
            }
        }
    }
}
