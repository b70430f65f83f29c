// Stand-in for Aspose.Cells (not to be used): a workbook of sheets holding cell text, row heights and merged
// areas, read by ExcelDataReader (xls, xlsx, xlsb, csv). Every cell has the default style.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace Aspose.Cells
{
    public enum ExceptionType
    {
        FileFormat = 4
    }

    public class CellsException : Exception
    {
        public CellsException(ExceptionType code, string message, Exception inner) : base(message, inner)
        {
            Code = code;
        }

        public ExceptionType Code { get; }
    }

    public static class CellsHelper
    {
        /// <summary>
        /// This stub only stores the folder and loads no fonts from it, unlike Aspose.Cells, which
        /// looks for fonts there when rendering.
        /// </summary>
        public static string FontDir { get; set; }
    }

    public class Workbook
    {
        public Workbook()
        {
            Worksheets.Add();
        }

        /// <summary>An xls, xlsx or xlsb file (told by its first bytes), otherwise comma separated text.</summary>
        public Workbook(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            byte[] head = ms.ToArray().Take(4).ToArray();
            bool binary = (head.Length == 4 && head[0] == 'P' && head[1] == 'K') || (head.Length == 4 && head[0] == 0xD0 && head[1] == 0xCF);
            try
            {
                using (var reader = binary ? ExcelReaderFactory.CreateReader(ms) : ExcelReaderFactory.CreateCsvReader(ms))
                {
                    do
                    {
                        var cells = Worksheets[Worksheets.Add()].Cells;
                        for (int r = 0; reader.Read(); r++)
                        {
                            if (reader.RowHeight > 0)
                            {
                                cells.SetRowHeight(r, reader.RowHeight);
                            }
                            for (int c = 0; c < reader.FieldCount; c++)
                            {
                                object value = reader.GetValue(c);
                                if (value != null)
                                {
                                    // The value is formatted with the current culture whatever
                                    // number format the file gives the cell, unlike Aspose.Cells,
                                    // whose StringValue follows the cell's display format.
                                    cells.GetOrAdd(r, c).StringValue = Convert.ToString(value, CultureInfo.CurrentCulture);
                                }
                            }
                        }
                        foreach (var m in reader.MergeCells ?? new CellRange[0])
                        {
                            cells.MergedCells.Add(new CellArea { StartRow = m.FromRow, EndRow = m.ToRow, StartColumn = m.FromColumn, EndColumn = m.ToColumn });
                        }
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception ex) when (!(ex is CellsException))
            {
                throw new CellsException(ExceptionType.FileFormat, ex.Message, ex);
            }
        }

        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        /// <summary>The stand-in draws every sheet in one plain look: there is no theme to copy.</summary>
        public void CopyTheme(Workbook source)
        {
        }
    }

    public class WorksheetCollection : IEnumerable
    {
        readonly List<Worksheet> sheets = new List<Worksheet>();

        public int Count => sheets.Count;

        public Worksheet this[int index] => sheets[index];

        /// <summary>Adds an empty sheet and gives its index.</summary>
        public int Add()
        {
            sheets.Add(new Worksheet());
            return sheets.Count - 1;
        }

        public IEnumerator GetEnumerator() => sheets.GetEnumerator();
    }

    public class Worksheet
    {
        public Cells Cells { get; } = new Cells();
    }

    public struct CellArea
    {
        public int StartRow { get; set; }
        public int EndRow { get; set; }
        public int StartColumn { get; set; }
        public int EndColumn { get; set; }

        public override string ToString() => $"CellArea {StartRow},{StartColumn} - {EndRow},{EndColumn}";
    }

    public enum FontUnderlineType
    {
        None,
        Single
    }

    public class Font
    {
        public string Name { get; set; } = "Arial";
        public double DoubleSize { get; set; } = 11;
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public FontUnderlineType Underline { get; set; }
        public bool IsStrikeout { get; set; }
    }

    public class Style
    {
        public Font Font { get; } = new Font();
    }

    public class Cell
    {
        readonly Style style = new Style();

        public string StringValue { get; internal set; } = "";

        /// <summary>
        /// Gives the cell's own Style object, so changes to it apply at once; Aspose.Cells returns
        /// a copy that takes effect only through SetStyle.
        /// </summary>
        public Style GetStyle() => style;
    }

    public class Cells
    {
        /// <summary>Row height in points and column width in characters, as a new sheet has them.</summary>
        internal const double DefaultRowHeight = 15, DefaultColumnWidth = 8.43;

        SortedDictionary<int, SortedDictionary<int, Cell>> rows = new SortedDictionary<int, SortedDictionary<int, Cell>>();
        Dictionary<int, double> rowHeights = new Dictionary<int, double>();
        readonly Dictionary<int, double> columnWidths = new Dictionary<int, double>();

        public ArrayList MergedCells { get; } = new ArrayList();

        /// <summary>The last row holding a cell, -1 for an empty sheet.</summary>
        public int MaxDataRow => rows.Count == 0 ? -1 : rows.Keys.Last();

        public int MaxDataColumn => rows.Count == 0 ? -1 : rows.Values.Max(r => r.Keys.Last());

        public int MaxColumn => Math.Max(MaxDataColumn, columnWidths.Count == 0 ? -1 : columnWidths.Keys.Max());

        public double GetRowHeight(int row) => rowHeights.TryGetValue(row, out double h) ? h : DefaultRowHeight;

        public void SetRowHeight(int row, double height) => rowHeights[row] = height;

        public double GetColumnWidth(int column) => columnWidths.TryGetValue(column, out double w) ? w : DefaultColumnWidth;

        public Cell GetCell(int row, int column) => rows.TryGetValue(row, out var r) && r.TryGetValue(column, out var c) ? c : null;

        internal Cell GetOrAdd(int row, int column)
        {
            if (!rows.TryGetValue(row, out var r))
            {
                rows[row] = r = new SortedDictionary<int, Cell>();
            }
            if (!r.TryGetValue(column, out var c))
            {
                r[column] = c = new Cell();
            }
            return c;
        }

        /// <summary>Copies whole columns (every row's cells, the row heights and the merged areas in them).</summary>
        public void CopyColumns(Cells source, int sourceColumnIndex, int destinationColumnIndex, int columnNumber)
        {
            int shift = destinationColumnIndex - sourceColumnIndex;
            foreach (var row in source.rows)
            {
                foreach (var cell in row.Value.Where(c => c.Key >= sourceColumnIndex && c.Key < sourceColumnIndex + columnNumber))
                {
                    GetOrAdd(row.Key, cell.Key + shift).StringValue = cell.Value.StringValue;
                }
            }
            foreach (var h in source.rowHeights)
            {
                rowHeights[h.Key] = h.Value;
            }
            for (int c = sourceColumnIndex; c < sourceColumnIndex + columnNumber; c++)
            {
                if (source.columnWidths.TryGetValue(c, out double w))
                {
                    columnWidths[c + shift] = w;
                }
            }
            foreach (CellArea a in source.MergedCells)
            {
                if (a.StartColumn >= sourceColumnIndex && a.EndColumn < sourceColumnIndex + columnNumber)
                {
                    MergedCells.Add(new CellArea { StartRow = a.StartRow, EndRow = a.EndRow, StartColumn = a.StartColumn + shift, EndColumn = a.EndColumn + shift });
                }
            }
        }

        /// <summary>Removes the rows and moves the ones below up.</summary>
        public void DeleteRows(int rowIndex, int totalRows)
        {
            Func<int, int> move = r => r < rowIndex ? r : r >= rowIndex + totalRows ? r - totalRows : -1;
            rows = new SortedDictionary<int, SortedDictionary<int, Cell>>(rows.Where(r => move(r.Key) >= 0).ToDictionary(r => move(r.Key), r => r.Value));
            rowHeights = rowHeights.Where(h => move(h.Key) >= 0).ToDictionary(h => move(h.Key), h => h.Value);
            var areas = MergedCells.Cast<CellArea>().Where(a => move(a.StartRow) >= 0 && move(a.EndRow) >= 0).ToList();
            MergedCells.Clear();
            foreach (var a in areas)
            {
                MergedCells.Add(new CellArea { StartRow = move(a.StartRow), EndRow = move(a.EndRow), StartColumn = a.StartColumn, EndColumn = a.EndColumn });
            }
        }
    }
}
