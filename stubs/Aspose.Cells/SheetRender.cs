// Stand-in for Aspose.Cells.Rendering (not to be used): lays a sheet's used area out on pages (A4 without
// the options that keep it to one page) and draws the cells' text and grid with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Aspose.Cells.Rendering
{
    public enum PrintingPageType
    {
        Default,
        IgnoreBlank,
        IgnoreStyle
    }

    public class ImageOrPrintOptions
    {
        /// <summary>
        /// This stub never reads IsCellAutoFit, so column widths and row heights stay as stored,
        /// unlike Aspose.Cells, which fits cells to their contents for rendering when it is set.
        /// </summary>
        public bool IsCellAutoFit { get; set; }
        public bool OnlyArea { get; set; }
        public SmoothingMode SmoothingMode { get; set; }
        /// <summary>
        /// The stub ignores PrintingPage, so blank pages are still laid out and drawn, unlike
        /// Aspose.Cells, where IgnoreBlank leaves them out.
        /// </summary>
        public PrintingPageType PrintingPage { get; set; }
        public int HorizontalResolution { get; set; } = 96;
        public int VerticalResolution { get; set; } = 96;
        public bool OnePagePerSheet { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
        internal Size DesiredSize { get; private set; }

        /// <summary>Every page image is drawn to this size in pixels.</summary>
        public void SetDesiredSize(int desiredWidth, int desiredHeight)
        {
            DesiredSize = new Size(desiredWidth, desiredHeight);
        }
    }

    public class SheetRender
    {
        /// <summary>A4 less 0.75 inch margins, in points.</summary>
        const double PageWidth = 595 - 108, PageHeight = 842 - 108;

        readonly Worksheet sheet;
        readonly ImageOrPrintOptions options;
        readonly List<(int firstRow, int lastRow, int firstColumn, int lastColumn)> pages = new List<(int, int, int, int)>();

        public SheetRender(Worksheet sheet, ImageOrPrintOptions options)
        {
            this.sheet = sheet;
            this.options = options;
            var cells = sheet.Cells;
            var rowBreaks = Breaks(cells.MaxDataRow, r => cells.GetRowHeight(r), options.OnePagePerSheet || options.OnlyArea ? double.MaxValue : PageHeight);
            var columnBreaks = Breaks(cells.MaxDataColumn, ColumnPoints, options.OnePagePerSheet || options.AllColumnsInOnePagePerSheet ? double.MaxValue : PageWidth);
            foreach (var columns in columnBreaks)
            {
                foreach (var rows in rowBreaks)
                {
                    pages.Add((rows.Item1, rows.Item2, columns.Item1, columns.Item2));
                }
            }
        }

        /// <summary>Column width in characters to points (7 pixels a character and 5 of padding, at 96 dpi).</summary>
        double ColumnPoints(int column) => (sheet.Cells.GetColumnWidth(column) * 7 + 5) * 0.75;

        static List<Tuple<int, int>> Breaks(int last, Func<int, double> size, double limit)
        {
            var list = new List<Tuple<int, int>>();
            int first = 0;
            double acc = 0;
            for (int i = 0; i <= last; i++)
            {
                if (acc + size(i) > limit && i > first)
                {
                    list.Add(Tuple.Create(first, i - 1));
                    first = i;
                    acc = 0;
                }
                acc += size(i);
            }
            if (last >= 0)
            {
                list.Add(Tuple.Create(first, last));
            }
            return list;
        }

        public int PageCount => pages.Count;

        /// <summary>The page's size in points.</summary>
        public SizeF GetPageSize(int pageIndex)
        {
            var p = pages[pageIndex];
            double w = 0, h = 0;
            for (int c = p.firstColumn; c <= p.lastColumn; c++)
            {
                w += ColumnPoints(c);
            }
            for (int r = p.firstRow; r <= p.lastRow; r++)
            {
                h += sheet.Cells.GetRowHeight(r);
            }
            return new SizeF((float)w, (float)h);
        }

        public void ToImage(int pageIndex, string fileName)
        {
            var p = pages[pageIndex];
            var size = GetPageSize(pageIndex);
            var pixels = options.DesiredSize.IsEmpty
                ? new Size((int)Math.Ceiling(size.Width * options.HorizontalResolution / 72), (int)Math.Ceiling(size.Height * options.VerticalResolution / 72))
                : options.DesiredSize;
            using (var bitmap = new Bitmap(Math.Max(1, pixels.Width), Math.Max(1, pixels.Height)))
            using (var g = Graphics.FromImage(bitmap))
            using (var grid = new Pen(Color.LightGray, 0))
            {
                g.Clear(Color.White);
                g.SmoothingMode = options.SmoothingMode;
                g.PageUnit = GraphicsUnit.Pixel;
                g.ScaleTransform(pixels.Width / size.Width, pixels.Height / size.Height);
                float y = 0;
                for (int r = p.firstRow; r <= p.lastRow; r++)
                {
                    float h = (float)sheet.Cells.GetRowHeight(r);
                    float x = 0;
                    for (int c = p.firstColumn; c <= p.lastColumn; c++)
                    {
                        float w = (float)ColumnPoints(c);
                        g.DrawRectangle(grid, x, y, w, h);
                        var cell = sheet.Cells.GetCell(r, c);
                        if (cell != null && cell.StringValue.Length > 0)
                        {
                            var f = cell.GetStyle().Font;
                            var style = (f.IsBold ? FontStyle.Bold : 0) | (f.IsItalic ? FontStyle.Italic : 0)
                                | (f.Underline != FontUnderlineType.None ? FontStyle.Underline : 0) | (f.IsStrikeout ? FontStyle.Strikeout : 0);
                            // The page is measured in points, so a font of n units is n points high.
                            using (var font = new System.Drawing.Font(f.Name, (float)f.DoubleSize, style, GraphicsUnit.Pixel))
                            using (var format = new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Far })
                            {
                                // Text is always left-aligned at the cell's bottom and clipped to
                                // one cell, and merged areas still get inner grid lines, since
                                // this stub ignores alignment and MergedCells; Aspose.Cells draws
                                // both as the sheet defines them.
                                g.DrawString(cell.StringValue, font, Brushes.Black, new RectangleF(x + 2, y, w - 2, h), format);
                            }
                        }
                        x += w;
                    }
                    y += h;
                }
                bitmap.Save(fileName, Format(fileName));
            }
        }

        static ImageFormat Format(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".jpeg":
                case ".jpg":
                    return ImageFormat.Jpeg;
                default:
                    return ImageFormat.Png;
            }
        }
    }
}
