/*
 * Checks the dongle licence form against a dongle faked through the static DongleOpClass.Inserted.
 * Each test sets the dongle's data or leaves it unset, builds Form1 on an STA thread whose timer
 * answers message boxes, and then inspects three results: the texts those boxes showed, the
 * private grid and print document read by reflection, and the DongleInfo.ini written to the job
 * folder. The printed page is also rendered into a bitmap and measured by pixel. Inserted is
 * static, so Dispose clears it after every test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DongleInfoCom.Interop;
using Microsoft.Win32;
using RegDongle;
using Xunit;

namespace Brabetra.Tests.RegDongle
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never overlap with other
    /// tests in the "registry" collection.
    /// </summary>
    [Collection("registry")]
    public class Form1Tests : JobPathFixture
    {
        public Form1Tests()
            : base("regdongle-")
        {
        }

        public override void Dispose()
        {
            // Inserted is static; clearing it keeps one test's dongle from reaching the next test.
            DongleOpClass.Inserted = null;
            base.Dispose();
        }

        /// <summary>Runs the action on a UI thread, answering each message box and collecting its text.</summary>
        static List<string> RunAnsweringMessages(Action action)
        {
            // Both locals are filled on the UI thread and read here only after Join, so the thread
            // has finished writing them.
            var messages = new List<string>();
            Exception error = null;
            var thread = new Thread(() =>
            {
                // A Windows Forms timer ticks on its own thread's message loop, so it also fires
                // while a modal message box pumps messages and blocks the action.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form removes it from
                    // Application.OpenForms while the loop walks it.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Only forms with a private msgbox_text field count as message boxes; any
                        // other open form, such as Form1 itself, is skipped.
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text == null) continue;
                        messages.Add((string)text.GetValue(f));
                        f.Close();
                    }
                };
                timer.Start();
                // The exception is kept and rethrown on the test thread, where xUnit can see it.
                try { action(); }
                catch (Exception ex) { error = ex; }
                timer.Stop();
            });
            // Windows Forms controls and dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // The join has a 60-second limit, so a dialog nobody closes fails the test instead of
            // hanging it.
            Assert.True(thread.Join(60000), "the form did not finish");
            if (error != null) throw new Exception("the form failed", error);
            return messages;
        }

        static T Field<T>(Form1 form, string name)
        {
            // This reads a private field of Form1; a wrong name makes GetField return null and the
            // call throws.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void WithoutDongleShowsTheErrorAndCloses()
        {
            Form1 form = null;
            List<string> messages = RunAnsweringMessages(() => form = new Form1());

            // With no dongle data, one error box is shown and the form disposes itself without
            // writing the ini.
            Assert.Equal(new[] { "Error 1: Dongle error 0x00000001" }, messages);
            Assert.True(form.IsDisposed);
            Assert.False(File.Exists(Path.Combine(jobPath, "DongleInfo.ini")));
        }

        [Fact]
        public void DongleDataFillsTheGridAndDongleInfoIni()
        {
            // JTP holds one flag per feature, and 1 switches a feature on; index 0 is set but has
            // no grid row.
            short[] jtp = new short[87];
            jtp[3] = 1;   // Normal PDF (PART2)
            jtp[4] = 1;   // Not PDF (PART2)
            jtp[14] = 1;  // F Preflight (PART3)
            jtp[0] = 1;   // Encrypt: in no section, never shown
            DongleOpClass.Inserted = new DongleData
            {
                ID = 12345,
                Time = 86400,
                NextVerifyDaysLeft = 10,
                Language = LanguageIDDef.LID_ENGLISH_US,
                Location = LocationIDDef.LocID_Europe,
                DeviceID = "DEV-9",
                JTP = jtp,
                Num = new short[] { 0, 5, 0 },                  // Client count 5 (PART2)
                NumLvl = new short[28],
            };
            // NumLvl holds pairs, here index 4 for the count and index 5 for the level, both shown
            // in one grid cell.
            DongleOpClass.Inserted.NumLvl[4] = 2;  // PDF Screen count 2 ...
            DongleOpClass.Inserted.NumLvl[5] = 3;  // ... level 3 (PART2)

            Form1 form = null;
            List<string> messages = RunAnsweringMessages(() => form = new Form1());
            // Ten days left to the next verification: the reminder, and no error.
            Assert.Equal(new[] { "10 days left to the next dongle verification." }, messages);

            // string.Join turns empty (null) cells into nothing, so a section row with four cells
            // reads "PART1|||".
            DataGridView grid = Field<DataGridView>(form, "dataGridView1");
            string[] rows = grid.Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray();
            // Time is 86400 s, one day after 1 January 1970. The expected date uses the current
            // culture's short format, as the form does.
            string deadline = new DateTime(1970, 1, 2, 8, 0, 0).ToShortDateString();
            // Each row holds two name and value pairs; sections without switched-on features keep
            // only their header.
            Assert.Equal(new[]
            {
                "PART1|||",
                "Product|Print workflow|Version|6660",
                "Language|English (US)|Location|Europe",
                "Dongle ID|12345|Device ID|DEV-9",
                "Deadline|" + deadline + "||",
                "PART2|||",
                "Normal PDF|Yes|Not PDF|Yes",
                "PDF Screen|Num 2  Level 3|Client|Num 5",
                "PART3|||",
                "F Preflight|Yes||",
                "PART4|||",
                "PART5|||",
            }, rows);

            string[] ini = File.ReadAllLines(Path.Combine(jobPath, "DongleInfo.ini"));
            Assert.Equal(new string(' ', 39) + "License Information", ini[0]);
            Assert.Equal("Name".PadRight(32) + "Content".PadRight(32) + "Name".PadRight(32) + "Content".PadRight(32), ini[1]);
            Assert.Equal("Dongle ID".PadRight(32) + "12345".PadRight(32) + "Device ID".PadRight(32) + "DEV-9".PadRight(32), ini[5]);
            Assert.Equal(2 + rows.Length, ini.Length);
        }

        [Fact]
        public void PrintPreviewPrintsTheGrid()
        {
            // All 87 flags are on, so the grid is as long as it can be for the page count to be
            // checked.
            DongleOpClass.Inserted = new DongleData { ID = 7, NextVerifyDaysLeft = 100, JTP = Enumerable.Repeat((short)1, 87).ToArray() };
            int pages = 0, rows = 0;
            Bitmap first = null;
            RunAnsweringMessages(() =>
            {
                Form1 form = new Form1();
                rows = Field<DataGridView>(form, "dataGridView1").Rows.Count;
                PrintDocument document = Field<PrintDocument>(form, "printDocument");
                // The handler the preview runs sets the document up from the grid; the dialog is
                // closed at once, then the document is printed into pictures.
                var closer = new System.Windows.Forms.Timer { Interval = 300 };
                closer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.OfType<PrintPreviewDialog>().ToList()) f.Close(); };
                closer.Start();
                typeof(Form1).GetMethod("FilePrintPreview_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { null, EventArgs.Empty });
                closer.Stop();
                // PreviewPrintController renders each page into an image instead of sending it to
                // a printer.
                var controller = new PreviewPrintController();
                document.PrintController = controller;
                document.Print();
                PreviewPageInfo[] info = controller.GetPreviewPageInfo();
                pages = info.Length;
                // The image is copied so it can be read after the UI thread ends.
                first = new Bitmap(info[0].Image);
            });

            Assert.Equal(1, pages);
            // The table: a rule across it above the grey header and under the header and each row
            // of the grid, text between the column lines of each; above it the title, in blue, centred.
            Func<int, int, bool> dark = (x, y) => first.GetPixel(x, y).GetBrightness() < 0.5f;
            // A rule is a pixel row dark across more than half the page width.
            var lines = Enumerable.Range(0, first.Height).Where(y => Enumerable.Range(0, first.Width).Count(x => dark(x, y)) > first.Width / 2).ToList();
            // Only the first row of each run of consecutive dark rows is kept, so a thick rule
            // counts once. For example, dark rows 10, 11 and 40 give rules 10 and 40.
            var rules = lines.Where((y, i) => i == 0 || lines[i - 1] != y - 1).ToList();
            // One rule sits above the header, one under it, and one under each grid row, which
            // makes rows + 2.
            Assert.Equal(rows + 2, rules.Count);
            Assert.Contains(Enumerable.Range(0, first.Width).Select(x => first.GetPixel(x, (rules[0] + rules[1]) / 2)), c => c.ToArgb() == Color.LightGray.ToArgb());
            // Column lines are pixel columns dark over the whole table height, from the first rule
            // to the last.
            var columnLines = Enumerable.Range(0, first.Width).Where(x => Enumerable.Range(rules[0], rules.Last() - rules[0]).All(y => dark(x, y))).ToList();
            // Each band skips two pixels below its upper rule and one above its lower rule. For
            // rules at 100 and 120 that checks y 102 to 118 for a dark pixel off the column lines.
            for (int i = 1; i < rules.Count; i++)
                Assert.True(Enumerable.Range(rules[i - 1] + 2, rules[i] - rules[i - 1] - 3).Any(y => Enumerable.Range(0, first.Width).Any(x => !columnLines.Contains(x) && dark(x, y))), "row " + i + " holds no text");
            // Blue pixels are looked for only above the first rule; their mean x must lie within
            // 10 pixels of the page centre.
            var title = (from y in Enumerable.Range(0, rules[0]) from x in Enumerable.Range(0, first.Width)
                         let c = first.GetPixel(x, y) where c.B > 150 && c.R < 100 && c.G < 100 select x).ToList();
            Assert.NotEmpty(title);
            Assert.InRange(title.Average(), first.Width / 2 - 10, first.Width / 2 + 10);
        }
    }
}
