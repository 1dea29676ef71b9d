/*
 * Prints a DataGridView by handling a PrintDocument's events. DataGridViewPrinter stores the
 * settings and attaches OnBeginPrint and OnPrintPage to the document. BeginPrint resets the row
 * cursor and page counter. Each PrintPage then draws the title (first page only), a header row, as
 * many data rows as fit inside the margins and an optional page number, and asks for another page
 * while rows remain. nextRow and pageNumber carry across PrintPage calls, so DataGridViewPrinter
 * must be called before the document prints.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Configs
{
    /// <summary>
    /// Prints a DataGridView through a PrintDocument: the title, the column headers and every row,
    /// page after page.
    /// </summary>
    public class PrintClass
    {
        private DataGridView grid;
        private PrintDocument document;
        private bool centerOnPage;
        private bool withTitle;
        private string title;
        private Font titleFont;
        private Color titleColor;
        private bool withPaging;
        /// <summary>
        /// Index of the first grid row not yet printed, so each page resumes where the previous one
        /// stopped.
        /// </summary>
        private int nextRow;
        private int pageNumber;

        /// <summary>
        /// Sets up the document to print the grid as it is when the document prints.
        /// </summary>
        public void DataGridViewPrinter(DataGridView dataGridView, PrintDocument printDocument, bool CenterOnPage,
            bool WithTitle, string aTitle, Font aTitleFont, Color aTitleColor, bool WithPaging)
        {
            // Handlers move only when the document changes, so calling again with the same
            // document never attaches them twice.
            if (document != printDocument)
            {
                if (document != null)
                {
                    document.BeginPrint -= OnBeginPrint;
                    document.PrintPage -= OnPrintPage;
                }
                printDocument.BeginPrint += OnBeginPrint;
                printDocument.PrintPage += OnPrintPage;
            }
            grid = dataGridView;
            document = printDocument;
            centerOnPage = CenterOnPage;
            withTitle = WithTitle;
            title = aTitle;
            titleFont = aTitleFont;
            titleColor = aTitleColor;
            withPaging = WithPaging;
        }

        private void OnBeginPrint(object sender, PrintEventArgs e)
        {
            // Resetting here lets a second Print of the same document start again at row 0 and
            // page 1.
            nextRow = 0;
            pageNumber = 0;
        }

        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = e.MarginBounds;
            // Falls back to the grid's own font when the default cell style sets none.
            Font font = grid.DefaultCellStyle.Font ?? grid.Font;
            pageNumber++;

            float[] widths = new float[grid.Columns.Count];
            float total = 0;
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = grid.Columns[i].Width;
                total += widths[i];
            }
            // Columns wider than the page are scaled down to its width.
            float scale = total > bounds.Width ? bounds.Width / total : 1f;
            // For example, columns of 400 and 600 on a 650-wide margin give total 1000 and scale
            // 0.65, so they print 260 and 390 wide.
            total *= scale;
            float left = centerOnPage ? bounds.Left + (bounds.Width - total) / 2 : bounds.Left;
            float top = bounds.Top;

            // top moves down past the title plus 4 so the header starts below it.
            if (withTitle && pageNumber == 1 && !string.IsNullOrEmpty(title))
            {
                SizeF size = g.MeasureString(title, titleFont);
                float x = centerOnPage ? bounds.Left + (bounds.Width - size.Width) / 2 : bounds.Left;
                using (Brush brush = new SolidBrush(titleColor))
                    g.DrawString(title, titleFont, brush, x, top);
                top += size.Height + 4;
            }

            float rowHeight = font.GetHeight(g) + 6;
            // The header is repeated on every page and shows each column's Name.
            DrawRow(g, font, Brushes.Black, left, top, rowHeight, widths, scale, i => grid.Columns[i].Name, true);
            top += rowHeight;

            // A row is drawn only when all of its height fits above the bottom margin.
            while (nextRow < grid.Rows.Count && top + rowHeight <= bounds.Bottom)
            {
                DataGridViewRow row = grid.Rows[nextRow];
                DrawRow(g, font, Brushes.Black, left, top, rowHeight, widths, scale,
                    i => Convert.ToString(row.Cells[i].Value), false);
                top += rowHeight;
                nextRow++;
            }

            if (withPaging)
            {
                string page = pageNumber.ToString();
                SizeF size = g.MeasureString(page, font);
                // The number sits 4 below the bottom margin, centred on the margin width whatever
                // centerOnPage says.
                g.DrawString(page, font, Brushes.Black, bounds.Left + (bounds.Width - size.Width) / 2, bounds.Bottom + 4);
            }
            e.HasMorePages = nextRow < grid.Rows.Count;
        }

        /// <summary>
        /// Cells run left to right at their scaled widths, header cells on light grey, and text is
        /// inset 2 at the sides and 3 at the top.
        /// </summary>
        private static void DrawRow(Graphics g, Font font, Brush brush, float left, float top, float height,
            float[] widths, float scale, Func<int, string> text, bool header)
        {
            float x = left;
            for (int i = 0; i < widths.Length; i++)
            {
                RectangleF cell = new RectangleF(x, top, widths[i] * scale, height);
                if (header)
                    g.FillRectangle(Brushes.LightGray, cell);
                g.DrawRectangle(Pens.Black, cell.X, cell.Y, cell.Width, cell.Height);
                g.DrawString(text(i) ?? "", font, brush, new RectangleF(cell.X + 2, cell.Y + 3, cell.Width - 4, cell.Height - 3));
                x += cell.Width;
            }
        }
    }
}
