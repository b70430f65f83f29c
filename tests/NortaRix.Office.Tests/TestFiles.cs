/*
 * Builds the input documents for the office tests. A PDF and an xlsx are assembled from strings
 * with no document library, while docx and pptx come from flat ODF sources that LibreOffice's
 * soffice converts in headless mode. DarkPixels is the shared check that a rendered image holds
 * drawn content rather than a blank page. The positions WritePdf gives its squares are the ones
 * the PDF test probes for, so changing one means changing the other.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace NortaRix.Office.Tests
{
    /// <summary>Documents the tests make: a PDF written by hand, an xlsx zipped by hand, docx and pptx converted by LibreOffice.</summary>
    static class TestFiles
    {
        /// <summary>Pages of 200 x 200 points; page i holds a black 30-point square at x = 20 + 50 i, y = 20.</summary>
        public static void WritePdf(string path, int pages)
        {
            // Page i is object 3 + 2i and its content stream is object 4 + 2i, so for 3 pages Kids
            // reads "3 0 R 5 0 R 7 0 R".
            string kids = string.Join(" ", Enumerable.Range(0, pages).Select(i => (3 + 2 * i) + " 0 R"));
            var body = new StringBuilder("%PDF-1.4\n");
            // Holds objects 1 (catalog) and 2 (page tree) plus two per page. Slot n - 1 keeps the
            // byte offset of object n for the xref table.
            var offsets = new int[2 + 2 * pages];
            void Add(int n, string text)
            {
                // The offset is taken before appending, which is where "n 0 obj" starts. The file
                // is written as ASCII, so a character count equals a byte count.
                offsets[n - 1] = body.Length;
                body.Append(n).Append(" 0 obj\n").Append(text).Append("\nendobj\n");
            }
            Add(1, "<< /Type /Catalog /Pages 2 0 R >>");
            Add(2, "<< /Type /Pages /Kids [" + kids + "] /Count " + pages + " >>");
            for (int i = 0; i < pages; i++)
            {
                // Sets the fill colour to black, then fills a 30 x 30 rectangle at (20 + 50i, 20).
                // PDF y runs up from the bottom, so the square's centre is 35 points from the
                // bottom, which is 165 from the top.
                string content = "0 0 0 rg " + (20 + 50 * i) + " 20 30 30 re f";
                Add(3 + 2 * i, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] /Contents " + (4 + 2 * i) + " 0 R >>");
                // /Length is the byte count of the data between the stream and endstream lines.
                Add(4 + 2 * i, "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            int xref = body.Length;
            // Size also counts object 0, the free-list head that every xref table starts with. For
            // 3 pages that is 8 + 1 = 9 entries.
            body.Append("xref\n0 ").Append(offsets.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int o in offsets)
            {
                // Each entry is exactly 20 bytes: a 10-digit offset, a space, the 5-digit
                // generation, a space, the n flag and a space-newline ending, as the PDF xref
                // format requires.
                body.Append(o.ToString("D10")).Append(" 00000 n \n");
            }
            // startxref gives the byte offset of the xref keyword, which was recorded before the
            // table was appended.
            body.Append("trailer\n<< /Size ").Append(offsets.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(path, body.ToString(), Encoding.ASCII);
        }

        /// <summary>One worksheet per entry, each with the given number of rows of two text cells.</summary>
        public static void WriteXlsx(string path, params int[] rowsPerSheet)
        {
            const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Entry(string name, string xml)
                {
                    // UTF8Encoding(false) writes no byte order mark. Disposing the writer closes
                    // the entry stream before the next entry is made, which ZipArchiveMode.Create
                    // needs because it allows only one open entry at a time.
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                    {
                        w.Write(xml);
                    }
                }
                // Sheet number s ties together the content type override, the workbook's sheet
                // element, the relationship rId s and the part sheet s.xml.
                var sheets = Enumerable.Range(1, rowsPerSheet.Length).ToList();
                Entry("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                    + string.Concat(sheets.Select(s => "<Override PartName=\"/xl/worksheets/sheet" + s + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"))
                    + "</Types>");
                // The package root relationship, which points readers at xl/workbook.xml.
                Entry("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Entry("xl/workbook.xml", "<workbook xmlns=\"" + main + "\" xmlns:r=\"" + rel + "\"><sheets>"
                    + string.Concat(sheets.Select(s => "<sheet name=\"S" + s + "\" sheetId=\"" + s + "\" r:id=\"rId" + s + "\"/>")) + "</sheets></workbook>");
                Entry("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + string.Concat(sheets.Select(s => "<Relationship Id=\"rId" + s + "\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet" + s + ".xml\"/>")) + "</Relationships>");
                foreach (int s in sheets)
                {
                    // Cells are inline strings, so no shared strings part is needed. For sheet 1,
                    // row 3 the cells read "S1 row 3" and "value 3".
                    Entry("xl/worksheets/sheet" + s + ".xml", "<worksheet xmlns=\"" + main + "\"><sheetData>"
                        + string.Concat(Enumerable.Range(1, rowsPerSheet[s - 1]).Select(r => "<row r=\"" + r + "\">"
                            + "<c r=\"A" + r + "\" t=\"inlineStr\"><is><t>S" + s + " row " + r + "</t></is></c>"
                            + "<c r=\"B" + r + "\" t=\"inlineStr\"><is><t>value " + r + "</t></is></c></row>"))
                        + "</sheetData></worksheet>");
                }
            }
        }

        /// <summary>A flat ODF text of two pages, each one line.</summary>
        public const string Fodt = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:style=\"urn:oasis:names:tc:opendocument:xmlns:style:1.0\" xmlns:fo=\"urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0\" office:version=\"1.2\" office:mimetype=\"application/vnd.oasis.opendocument.text\">"
            + "<office:automatic-styles><style:style style:name=\"Big\" style:family=\"paragraph\"><style:text-properties fo:font-size=\"40pt\"/></style:style>"
            + "<style:style style:name=\"Next\" style:family=\"paragraph\"><style:paragraph-properties fo:break-before=\"page\"/><style:text-properties fo:font-size=\"40pt\"/></style:style></office:automatic-styles>"
            + "<office:body><office:text><text:p text:style-name=\"Big\">First page</text:p><text:p text:style-name=\"Next\">Second page</text:p></office:text></office:body></office:document>";

        /// <summary>A flat ODF presentation of two slides, each one text box.</summary>
        public const string Fodp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" office:version=\"1.2\" office:mimetype=\"application/vnd.oasis.opendocument.presentation\"><office:body><office:presentation>"
            + "<draw:page draw:name=\"one\"><draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"20cm\" svg:height=\"5cm\"><draw:text-box><text:p>Slide one</text:p></draw:text-box></draw:frame></draw:page>"
            + "<draw:page draw:name=\"two\"><draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"20cm\" svg:height=\"5cm\"><draw:text-box><text:p>Slide two</text:p></draw:text-box></draw:frame></draw:page>"
            + "</office:presentation></office:body></office:document>";

        /// <summary>Writes the flat ODF source into dir and has LibreOffice convert it to ext (docx, pptx).</summary>
        public static string Convert(string dir, string name, string source, string ext)
        {
            string src = Path.Combine(dir, name);
            File.WriteAllText(src, source);
            // A user profile inside dir, passed as a file URI, keeps the run apart from any other
            // LibreOffice profile and is deleted along with dir. --norestore turns off restoring
            // documents from an earlier crash.
            var info = new ProcessStartInfo("soffice", "--headless --norestore \"-env:UserInstallation=" + new Uri(Path.Combine(dir, "profile")).AbsoluteUri
                + "\" --convert-to " + ext + " --outdir \"" + dir + "\" \"" + src + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(info))
            {
                // Draining standard output keeps soffice from blocking on a full pipe. The wait
                // after it is capped at five minutes.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit(300000);
            }
            // --convert-to keeps the base name, so text.fodt becomes text.docx in the same
            // directory.
            string made = Path.ChangeExtension(src, ext);
            if (!File.Exists(made))
            {
                // Success is judged by the output file alone.
                throw new IOException("LibreOffice did not make " + made);
            }
            return made;
        }

        /// <summary>Pixels darker than mid grey.</summary>
        public static int DarkPixels(string imagePath)
        {
            // Visits every pixel with GetBrightness, the HSL lightness from 0 (black) to 1
            // (white).
            using (var bmp = new Bitmap(imagePath))
            {
                int n = 0;
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        // Mid grey itself, at 0.5, is not counted.
                        if (bmp.GetPixel(x, y).GetBrightness() < 0.5f)
                        {
                            n++;
                        }
                    }
                }
                return n;
            }
        }
    }
}
