using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;
using Xunit;

namespace Brabetra.Tests.Impose
{
    /// <summary>
    /// The booklet imposition as its caller runs it: the example (examples/BookletImpose) for the
    /// database's machine (the SQL Server stand-in that .ci/run starts, as the tests' App.config
    /// names it): Initial, a job's pages registered through the data classes, the node's ticket,
    /// and Run on the shipped templates. Run answers BeldevoBrabetraJTPSimpleJTPImpos's static CheckBeforeRun.ErrorCode, which
    /// the template check tests set too: they are not run side by side.
    /// </summary>
    [Collection("registry")]
    public class BookletImposeTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "booklet-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>The numbers of the pages that a merged sheet draws, from left to right.</summary>
        static string Placed(PdfReader r, int page)
        {
            PdfDictionary xobjs = r.GetPageN(page).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            return string.Join(" ", Regex.Matches(Encoding.ASCII.GetString(r.GetPageContent(page)), @"(\S+) \S+ cm /(\S+) Do").Cast<Match>()
                .OrderBy(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                .Select(m => Encoding.ASCII.GetString(PdfReader.GetStreamBytes((PrStream)xobjs.GetAsStream(new PdfName(m.Groups[2].Value)))))
                .Select(s => Regex.Match(s, @"\((P\d)\)").Groups[1].Value));
        }

        [Fact]
        public void FourPagesFoldIntoOneSheetInBookletOrder()
        {
            string machine = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Elecroc"].ConnectionString).DataSource;
            MethodInfo example = Assembly.Load("BookletImposeExample").EntryPoint;
            Assert.Equal(0, example.Invoke(null, new object[] { new[] { machine, dir } }));

            var reader = new PdfReader(Path.Combine(Path.Combine(dir, "Surfaces"), "1_Surface.pdf"));
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Equal(1190.55f, reader.GetPageSize(1).Width, 1);
            // Folded at the spine, the outside of the sheet reads 4|1 and the inside 2|3.
            Assert.Equal("P4 P1", Placed(reader, 1));
            Assert.Equal("P2 P3", Placed(reader, 2));
            reader.Close();
            // The ticket now takes the sheets as its pages.
            Assert.Contains("1_Surface.pdf", File.ReadAllText(Path.Combine(dir, "booklet.jdf")));
        }
    }
}
