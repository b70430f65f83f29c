/*
 * Loads a workbook with Aspose.Cells and renders its printed pages to image files one at a time.
 * init loads the workbook, copying a file into memory first. When no sheet has merged cells and
 * some sheet is tall, init splits every sheet into new sheets whose rows add up to about
 * InputHeight. It then raises row heights to fit measured text and sums the page count of each
 * sheet's SheetRender. ToImage maps a global page index onto a sheet and a page within it, walking
 * sheets in the same order as init and caching one renderer per sheet.
 */
using Aspose.Cells;
using Aspose.Cells.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace NortaRix.Office
{
    public class ExcelVZOffice : VZOffice
	{
        /// <summary>
        /// AsposeVZOffice
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="folder"></param>
        /// <param name="prefix"></param>
        /// <param name="format"></param>
        public ExcelVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat format) 
            : base(filePath, folder, prefix, format)
        {
            
        }

        public ExcelVZOffice(Stream stream, string folder, string prefix, VZSaveImageFormat format) : base(stream, folder, prefix, format)
        {
            
        }

        /// <summary>
        /// 输出图片宽度
        /// </summary>
        public int InputWidth { get; private set; } = 794;

        /// <summary>
        /// 输出图片高度
        /// </summary>
        public int InputHeight { get; private set; } = 1123;

        /// <summary>
        /// Holds the file's bytes for a Workbook read from a path. It lives until Dispose, and the
        /// six-argument constructor disposes it before loading again.
        /// </summary>
        private MemoryStream ms;

        private Workbook wb;

        /// <summary>
        /// Holds renderers cached by sheet index for ToImage. init builds its own renderers only to
        /// count pages and does not fill this.
        /// </summary>
        private Dictionary<int, SheetRender> srDict = new Dictionary<int, SheetRender>();

        public ExcelVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat format, int inputWidth, int inputHeight)
            : this(filePath, folder, prefix, format)
        {
            // The sizes can only grow. An inputHeight of 800 leaves InputHeight at 1123, while
            // 1500 raises it to 1500.
            this.InputWidth = Math.Max(this.InputWidth, inputWidth);
            this.InputHeight = Math.Max(this.InputHeight, inputHeight);
            // The base constructor ran init() with the default size: run it again with this one.
            this.ms?.Dispose();
            init();
        }

        #region Override method
            protected override void init()
            {
                
            try
            {
                //CI -filePath outside N/A - check
                if (this.IsFromStream)
                {
                    this.wb = new Workbook(this.Source);
                }
                else
                {
                    if (!File.Exists(this.FilePath))
                    {
                        throw new FileNotFoundException(this.FilePath);
                    }
                    // The file stream is closed at the end of the using block, so the workbook is
                    // read from the memory copy.
                    using (var source = new FileStream(this.FilePath, FileMode.Open, FileAccess.Read))
                    {
                        //CI -disposal N/A - externl dispose
                        this.ms = new MemoryStream();
                        source.CopyTo(ms);
                        // Rewinding after CopyTo is needed, because otherwise the Workbook would
                        // start reading at the end of the stream.
                        ms.Position = 0;
                        this.wb = new Workbook(this.ms);
                    }
                }
            }
            catch (CellsException ce)
            {
                // The error code's integer value selects a message from ExceptionDict. Codes
                // without an entry are rethrown as they are.
                int code = (int)ce.Code;
                if (ExceptionDict.ContainsKey(code))
                {
                    throw new Exception(ExceptionDict[code], ce);
                }
                else
                {
                    throw ce;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // This is reached only when loading did not throw, and the check guards the sheet
            // loops below.
            if (this.wb == null)
            {
                throw new NullReferenceException(nameof(wb));
            }
            // This is a process-wide Aspose.Cells setting. It is pointed at the system fonts
            // folder before any row height or page is measured.
            CellsHelper.FontDir = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            //判断是否有合并单元格，没有则拆分
            if (!hasMerge(wb) && canSplit(wb))
            {
                // A new Workbook starts with one empty sheet, and splitSheet fills it with the
                // first chunk of the first source sheet.
                Workbook workbook = new Workbook();
                for (int i = 0; i < wb.Worksheets.Count; i++)
                {
                    Worksheet srcSheet = wb.Worksheets[i];

                    //计算拆分后的行索引
                    splitSheet(srcSheet, workbook);
                }
                // The theme of the loaded workbook is copied across before that workbook is
                // replaced by the split one.
                workbook.CopyTheme(wb);
                this.wb = workbook;
            }
            // Row heights are raised before the renderers are built, so the page count reflects
            // the taller rows.
            for (int i = 0; i < this.wb.Worksheets.Count; i++)
            {
                Worksheet sheet = this.wb.Worksheets[i];
                calcFontHeight(sheet);
            }
            // Each sheet adds its page count in sheet order, which is the same order ToImage walks
            // to turn an index into a page.
            this.pageCount = 0;
            for (int i = 0; i < this.wb.Worksheets.Count; i++)
            {
                SheetRender sr = createSheetRender(i);
                this.pageCount = this.pageCount + sr.PageCount;
            }
        }

        /// <summary>
        /// Returns true as soon as any sheet has a merged area. In that case init skips splitting
        /// for the whole workbook.
        /// </summary>
        private bool hasMerge(Workbook wb)
        {
            bool ret = false;
            foreach (Worksheet sheet in wb.Worksheets)
            {

                if (sheet.Cells.MergedCells.Count > 0)
                {
                    return true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true when at least one sheet's summed row height exceeds InputHeight. Once it is
        /// true, init splits every sheet, and a short sheet becomes a single chunk.
        /// </summary>
        private bool canSplit(Workbook wb)
        {
            bool ret = false;
            foreach (Worksheet sheet in wb.Worksheets)
            {
                if (getSheetHeight(sheet) > InputHeight)
                {
                    return true;
                }
            }
            return ret;
        }

        /// <summary>
        /// One entry per source row: the new sheet the row lands in, its row index in the source,
        /// and its row index within that new sheet.
        /// </summary>
        private struct SheetSegment
        {
            public int childSheetIndex;
            public int srcIndex;
            public int dstIndex;
        }

        /// <summary>
        /// Walks the rows, adding up their heights. When the total reaches InputHeight, the current
        /// row opens a new sheet and the total restarts at zero, not at that row's height. With
        /// rows 15 high and InputHeight 1123, rows 0-73 fill the first sheet. Row 74 brings the
        /// total to 1125 and opens the second sheet, which then holds rows 74-148.
        /// </summary>
        private void splitSheet(Worksheet sheet, Workbook newWb)
        {
            double acc = 0;
            Cells cells = sheet.Cells;
            int rowCount = cells.MaxDataRow + 1;
            int columnCount = cells.MaxDataColumn;
            // The first chunk goes into the new workbook's first sheet while that is still empty;
            // a later source sheet begins on a sheet of its own.
            Worksheet destSheet = newWb.Worksheets[0];
            List<SheetSegment> se = new List<SheetSegment>();
            SheetSegment tmp = new SheetSegment() ;
            tmp.childSheetIndex = destSheet.Cells.MaxDataRow < 0 ? 0 : newWb.Worksheets.Add();
            int dstIndex = 0;
            for (int r = 0; r < rowCount; r++)
            {
                double rh = cells.GetRowHeight(r);
                acc = acc + rh;
                if (acc >= InputHeight)
                {
                    acc = 0;
                    // Add returns the index of the new sheet, which becomes the target for this
                    // row and the rows after it.
                    int si = newWb.Worksheets.Add();
                    tmp.childSheetIndex = si;
                    dstIndex = 0;
                }
                tmp.srcIndex = r;
                tmp.dstIndex = dstIndex;
                se.Add(tmp);
                dstIndex++;
            }
            // Each group is one new sheet. Its first and last source rows are found through the
            // smallest and largest dstIndex.
            foreach (IGrouping<int, SheetSegment> grp in se.GroupBy(k => k.childSheetIndex))
            {
                int childSheetIndex = grp.Key;
                int dstStartIndex = grp.Min(s => s.dstIndex);
                int dstEndIndex = grp.Max(s => s.dstIndex);
                int sheetStartIndex = grp.Where(s => s.dstIndex == dstStartIndex).First().srcIndex;
                int sheetEndIndex = grp.Where(s => s.dstIndex == dstEndIndex).First().srcIndex;
                Worksheet dstSheet = newWb.Worksheets[childSheetIndex];
                // The source columns are copied in full, and then the rows outside the chunk are
                // deleted.
                dstSheet.Cells.CopyColumns(sheet.Cells, 0, 0, sheet.Cells.MaxColumn + 1);
                // Trailing rows are deleted before leading ones, so sheetStartIndex still points
                // at the right row when the top is cut. For chunk 74-148, rows from 149 on go
                // first, then rows 0-73, which leaves source row 74 at row 0.
                int count = dstSheet.Cells.MaxDataRow - sheetEndIndex;
                if (count > 0)
                    dstSheet.Cells.DeleteRows(sheetEndIndex + 1, count);
                count = sheetStartIndex;
                if (count > 0)
                    dstSheet.Cells.DeleteRows(0, count);
            }
        }

        /// <summary>
        /// Maps each merged area of the source onto the new sheets its rows fall in, keyed by new
        /// sheet index. On the first of those sheets the area keeps the source StartRow and runs to
        /// that sheet's last dstIndex. Each later sheet starts at row 0 and runs to its last
        /// dstIndex, except the sheet holding EndRow, where it ends at that row's dstIndex. Columns
        /// are unchanged, and First() throws if a merged row has no entry in seList.
        /// </summary>
        private Dictionary<int, List<CellArea>> convertMergeCells(Worksheet sheet, List<SheetSegment> seList)
        {
            var destDict = new Dictionary<int, List<CellArea>>();
            var list = sheet.Cells.MergedCells;
            Action<int, CellArea> add = (index, ca) =>
            {
                if (!destDict.ContainsKey(index))
                {
                    destDict.Add(index, new List<CellArea>());
                }
                destDict[index].Add(ca); ;
            };
            foreach (CellArea ca in list)
            {
                int startRow = ca.StartRow;
                int endRow = ca.EndRow;
                SheetSegment startSe = seList.Where(se => se.srcIndex == startRow).First();
                SheetSegment endSe = seList.Where(se => se.srcIndex == endRow).First();
                bool firstTime = true;
                for(int sheetIndex = startSe.childSheetIndex; sheetIndex <= endSe.childSheetIndex; sheetIndex++)
                {
                    CellArea newCa = Copy(ca);
                    int csri = 0;
                    int cerd = 0;
                    if (firstTime)
                    {
                        csri = startRow;
                        cerd = seList.Where(se => se.childSheetIndex == sheetIndex).Max(v => v.dstIndex);
                        firstTime = false;
                    }
                    else
                    {
                        csri = 0;
                        if (endSe.childSheetIndex == sheetIndex)
                        {
                            cerd = seList.Where(se => se.srcIndex == endRow).First().dstIndex;
                        }
                        else
                        {
                            cerd = seList.Where(se => se.childSheetIndex == sheetIndex).Max(v => v.dstIndex);
                        }
                    }
                    newCa.StartRow = csri;
                    newCa.EndRow = cerd;
                    Console.WriteLine(newCa);
                    add(sheetIndex, newCa);
                }
            }
            return destDict;
        }

        private CellArea Copy(CellArea ca)
        {
            // Copies only the row and column bounds into a fresh CellArea.
            return new CellArea() { StartRow = ca.StartRow, EndRow = ca.EndRow, StartColumn = ca.StartColumn, EndColumn = ca.EndColumn };
        }

        private double getSheetHeight(Worksheet sheet)
        {
            double ret = 0;
            // Sums row heights from row 0 through MaxDataRow. An empty sheet, with MaxDataRow -1,
            // gives 0.
            int rc = sheet.Cells.MaxDataRow + 1;
            for (int r = 0; r < rc; r++)
            {
                ret = ret + sheet.Cells.GetRowHeight(r);
            }
            return ret;
        }

        private double getSheetWidth(Worksheet sheet)
        {
            double ret = 0;
            // Sums column widths from column 0 through MaxDataColumn. createSheetRender compares
            // the result with InputWidth.
            int cc = sheet.Cells.MaxDataColumn + 1;
            for (int r = 0; r < cc; r++)
            {
                ret = ret + sheet.Cells.GetColumnWidth(r);
            }
            return ret;
        }

        /// <summary>
        /// For each row, measures every non-empty cell's text with a GDI+ font built from the
        /// cell's style, takes the tallest height plus 2, and raises the row to it. Rows are never
        /// lowered, and a height of 409 or more is skipped, since 409 points is Excel's row height
        /// limit.
        /// </summary>
        private void calcFontHeight(Worksheet sheet)
        {
            Cells cells = sheet.Cells;
            int rowCount = cells.MaxDataRow + 1;
            int columnCount = cells.MaxDataColumn + 1;
            for (int r = 0; r < rowCount; r++)
            {
                float maxH = 0;
                for (int c = 0; c < columnCount; c++)
                {
                    Cell cell = cells.GetCell(r, c);
                    if (cell != null)
                    {
                        Aspose.Cells.Style style = cell.GetStyle();
                        Aspose.Cells.Font cmf = style.Font;
                        System.Drawing.Font font = getFont(cmf);
                        var val = cell.StringValue;
                        if (!string.IsNullOrEmpty(val))
                        {
                            var size = this.getTextSize(val, font);
                            var h = size.Height + 2;
                            if (h > maxH)
                            {
                                maxH = h;
                            }
                        }
                    }
                }
                double curH = cells.GetRowHeight(r);
                if (maxH > curH && maxH > 0 && maxH < 409f)
                {
                    cells.SetRowHeight(r, maxH);
                }
            }
        }

        private SizeF getTextSize(string text, System.Drawing.Font f)
        {
            // Graphics.FromHwnd(IntPtr.Zero) gives a screen graphics context, which is disposed
            // after each measurement.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return g.MeasureString(text, f);
            }
        }

        private System.Drawing.Font getFont(Aspose.Cells.Font f)
        {
            // Only one style flag is kept, in the order bold, italic, underline, strikeout. A bold
            // italic cell is therefore measured as bold only.
            return new System.Drawing.Font(f.Name, (float)f.DoubleSize,
                    f.IsBold ? FontStyle.Bold : f.IsItalic ? FontStyle.Italic :
                    f.Underline != FontUnderlineType.None ? FontStyle.Underline :
                    f.IsStrikeout ? FontStyle.Strikeout :
                    FontStyle.Regular);
        }

        /// <summary>
        /// Builds the renderer twice. The first pass gives the size of page 0; the options are then
        /// set to that size times Scale and the renderer is rebuilt. For example, a 600 by 800 page
        /// with Scale 1.5 is rendered at 900 by 1200. A sheet with no pages keeps the first
        /// renderer.
        /// </summary>
        private SheetRender createSheetRender(int i)
        {
            Worksheet ws = wb.Worksheets[i];
            double width = getSheetWidth(ws);
            ImageOrPrintOptions option = new ImageOrPrintOptions();
            option.IsCellAutoFit = false;
            option.OnlyArea = true;
            option.SmoothingMode = SmoothingMode.HighQuality;
            option.PrintingPage = PrintingPageType.Default;
            option.HorizontalResolution = this.Resoultion;
            option.VerticalResolution = this.Resoultion;
            option.OnePagePerSheet = false;
            // Sheets narrower than InputWidth print all their columns across one page. Wider
            // sheets break across pages.
            if (width < InputWidth)
            {
                option.AllColumnsInOnePagePerSheet = true;
            }
            else
            {
                option.AllColumnsInOnePagePerSheet = false;
            }
            SheetRender sr = new SheetRender(ws, option);
            if (sr.PageCount > 0)
            {
                var size = sr.GetPageSize(0);
                option.SetDesiredSize((int)(size.Width * this.Scale), (int)(size.Height * this.Scale));
                sr = new SheetRender(ws, option);
            }
            return sr;
        }


        /// <summary>
        /// Counts pages across the sheets in order until the running count equals index. With
        /// sheets of 2 and 3 pages, index 3 is page 1 of the second sheet. An index at or past the
        /// total throws IndexOutOfRangeException.
        /// </summary>
        protected override string ToImage(int index)
        {
            int ix = 0;
            SheetRender sr = null;
            for (int i = 0; i < this.wb.Worksheets.Count; i++)
            {
                // Renderers are built on first use and reused by later calls.
                if (!srDict.ContainsKey(i))
                {
                    sr = createSheetRender(i);
                    srDict.Add(i, sr);
                }
                else
                {
                    sr = srDict[i];
                }
                for (int k = 0; k < sr.PageCount; k++)
                {
                    if (index == ix)
                    {
                        //CI -client path N/A - internal call
                        var path = this.getPath(index); 
                        sr.ToImage(k, path);
                        return path;
                    }
                    ix++;
                }
            }
            throw new IndexOutOfRangeException(nameof(index));
        }

        #endregion

        #region IDispose
        public override void Dispose()
        {
            // The base object is disposed first, then the memory copy the workbook was read from.
            base.Dispose();
            ms?.Dispose();
        }
        #endregion

        /// <summary>
        /// Holds Chinese messages keyed by the integer value of CellsException.Code. init uses it
        /// to wrap load errors.
        /// </summary>
        private static readonly Dictionary<int, string> ExceptionDict;

        static ExcelVZOffice()
        {
            ExceptionDict = new Dictionary<int, string>();
            ExceptionDict.Add(0, "无效的图表设置");
            ExceptionDict.Add(1, "无效的数据类型设置");
            ExceptionDict.Add(2, "无效的数据验证设置");
            ExceptionDict.Add(3, "无效的数据验证设置");
            ExceptionDict.Add(4, "无效的文件格式");
            ExceptionDict.Add(5, "无效的公式");
            ExceptionDict.Add(6, "无效数据");
            ExceptionDict.Add(7, "无效的运算子");
            ExceptionDict.Add(8, "密码错误");
            ExceptionDict.Add(9, "与许可证相关的错误");
            ExceptionDict.Add(10, "超出MS Excel限制错误");
            ExceptionDict.Add(11, "无效的页面设置设置");
            ExceptionDict.Add(12, "无效的数据透视表设置");
            ExceptionDict.Add(13, "无效的图形对象设置");
            ExceptionDict.Add(14, "无效的迷你图对象设置");
            ExceptionDict.Add(15, "无效的工作表名称");
            ExceptionDict.Add(16, "无效的工作表类型");
            ExceptionDict.Add(17, "无效的工作表类型");
            ExceptionDict.Add(18, "该文件无效");
            ExceptionDict.Add(19, "不支持的功能");
            ExceptionDict.Add(20, "不支持的功能");
            ExceptionDict.Add(21, "文件包含一些未公开的信息");
            /**
                    更多信息请查看Aspose.Cells.CellsException类
            **/

        }
    }
}
