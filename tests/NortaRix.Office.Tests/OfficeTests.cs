/*
 * Drives VZOfficeFactory.GetVZOffice end to end on documents that TestFiles builds in a temporary
 * directory for each test. It checks which renderer class comes back, the page count, the page
 * image paths and formats, and what is drawn on each page. Page images land in the pages
 * subfolder, named as prefix, then page index, then the format's extension. PDF, docx, pptx, csv
 * and xlsx each go through their own renderer, and the docx and pptx test needs soffice to make
 * its inputs. Missing and unsupported inputs are checked without making any file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace NortaRix.Office.Tests
{
    /// <summary>VZOfficeFactory.GetVZOffice and the renderers it picks, on files the tests make.</summary>
    public class OfficeTests : IDisposable
    {
        /// <summary>
        /// A fresh directory for each instance. xUnit makes one instance per test, so tests never
        /// share files. The N format gives a GUID with no dashes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "office-" + Guid.NewGuid().ToString("N"));
        readonly string pages;

        public OfficeTests()
        {
            Directory.CreateDirectory(dir);
            // Only a path. Nothing in these tests creates it before the renderers write page
            // images into it.
            pages = Path.Combine(dir, "pages");
        }

        public void Dispose()
        {
            // The recursive delete removes the inputs, the rendered pages and the LibreOffice
            // profile that TestFiles.Convert leaves in dir.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PdfPagesRenderEachToItsOwnImageInTheChosenFormat()
        {
            string pdf = Path.Combine(dir, "three.pdf");
            TestFiles.WritePdf(pdf, 3);

            // Three pages come from TestFiles.WritePdf, and page i carries one black square at its
            // own x, so the loop below can tell which page each image came from.
            using (var office = VZOfficeFactory.GetVZOffice(pdf, pages, "p", VZSaveImageFormat.JPEG))
            {
                Assert.IsType<PDFiumVZOffice>(office);
                Assert.Equal(3, office.PageCount);
                for (int i = 0; i < 3; i++)
                {
                    string path = office.GetPage(i);
                    Assert.Equal(Path.Combine(pages, "p" + i + ".jpeg"), path);
                    // A JPEG file begins with the start-of-image marker FF D8, so this checks the
                    // real format and not just the extension.
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(path).Take(2).ToArray());
                    using (var bmp = new Bitmap(path))
                    {
                        // 200 points at 160 dpi; the square of page k is centred at x = 35 + 50 k, y = 165 points from the top.
                        Assert.Equal(444, bmp.Width);
                        // 444 / 200 = 2.22 pixels per point. For k = 1 the probe is ((35 + 50) *
                        // 2.22, 165 * 2.22), which truncates to (188, 366).
                        float scale = bmp.Width / 200f;
                        for (int k = 0; k < 3; k++)
                        {
                            var pixel = bmp.GetPixel((int)((35 + 50 * k) * scale), (int)(165 * scale));
                            // Each image may be dark only at its own page's square: on page 1 the
                            // probes for k = 0 and k = 2 must be light, which shows each page was
                            // rendered on its own.
                            Assert.Equal(k == i, pixel.GetBrightness() < 0.5f);
                        }
                    }
                }
                // GetAllPageFullPath must list the same paths GetPage returned, in page order.
                Assert.Equal(Enumerable.Range(0, 3).Select(i => Path.Combine(pages, "p" + i + ".jpeg")), office.GetAllPageFullPath());
            }
        }

        [Fact]
        public void CachedPageIsReusedUntilItsFileGoesAndNearbyPagesRenderInTheBackground()
        {
            string pdf = Path.Combine(dir, "five.pdf");
            TestFiles.WritePdf(pdf, 5);

            using (var office = VZOfficeFactory.GetVZOffice(pdf, pages, "n", VZSaveImageFormat.PNG))
            {
                // With true as the second argument, pages 0, 1, 3 and 4 are expected to appear on
                // disk without ever being asked for.
                string page = office.GetPage(2, true);
                var nearby = new[] { 0, 1, 3, 4 }.Select(i => Path.Combine(pages, "n" + i + ".png")).ToList();
                var end = DateTime.Now.AddSeconds(60);
                // Polls every 100 ms for up to 60 s. The assertion after the loop names whichever
                // page never came.
                while (!nearby.All(File.Exists) && DateTime.Now < end)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.All(nearby, p => Assert.True(File.Exists(p), p));

                // The image is overwritten with text. If GetPage rendered again the content would
                // change, so finding "cached" afterwards proves the existing file is handed back
                // as it is.
                File.WriteAllText(page, "cached");
                Assert.Equal(page, office.GetPage(2));
                Assert.Equal("cached", File.ReadAllText(page));
                // Once the file is gone, the same call must render the page again, and DarkPixels
                // confirms the square is back.
                File.Delete(page);
                Assert.Equal(page, office.GetPage(2));
                Assert.True(TestFiles.DarkPixels(page) > 0);
                // Page indices start at 0, so index 5 of five pages is out of range.
                Assert.Throws<IndexOutOfRangeException>(() => office.GetPage(5));
            }
        }

        [Fact]
        public void DocxAndPptxRenderPageByPageThroughTheOfficeProgramsPdf()
        {
            // Convert throws IOException if LibreOffice makes no docx or pptx, so a missing
            // soffice fails the test here.
            string docx = TestFiles.Convert(dir, "text.fodt", TestFiles.Fodt, "docx");
            string pptx = TestFiles.Convert(dir, "slides.fodp", TestFiles.Fodp, "pptx");

            using (var words = VZOfficeFactory.GetVZOffice(docx, pages, "d", VZSaveImageFormat.PNG))
            using (var slides = VZOfficeFactory.GetVZOffice(pptx, pages, "s", VZSaveImageFormat.BMP))
            {
                Assert.IsType<MSWordsTOPdfVZOffice2>(words);
                Assert.IsType<MSPPTToPdfVZOffice2>(slides);
                Assert.Equal(2, words.PageCount);
                Assert.Equal(2, slides.PageCount);
                for (int i = 0; i < 2; i++)
                {
                    string page = words.GetPage(i);
                    Assert.Equal(Path.Combine(pages, "d" + i + ".png"), page);
                    // More than 100 dark pixels means the 40-point text of that page was drawn,
                    // not a blank page.
                    Assert.True(TestFiles.DarkPixels(page) > 100, "no text on page " + i);
                    string slide = slides.GetPage(i);
                    Assert.Equal(Path.Combine(pages, "s" + i + ".bmp"), slide);
                    // BMP files begin with the signature "BM".
                    Assert.Equal((byte)'B', File.ReadAllBytes(slide)[0]);
                    Assert.True(TestFiles.DarkPixels(slide) > 100, "no text on slide " + i);
                }
            }
        }

        [Fact]
        public void CsvIsSplitIntoPagesOfTheInputHeight()
        {
            string csv = Path.Combine(dir, "list.csv");
            // Writes lines "row 1,1" through "row 100,100", a text column and a number column.
            File.WriteAllLines(csv, Enumerable.Range(1, 100).Select(r => "row " + r + "," + r));

            using (var office = VZOfficeFactory.GetVZOffice(csv, pages, "c", VZSaveImageFormat.PNG))
            {
                Assert.IsType<ExcelVZOffice>(office);
                // 100 rows of 15 points: the rows up to 1080 points on the first page, the rest on the second.
                Assert.Equal(2, office.PageCount);
                string first = office.GetPage(0), second = office.GetPage(1);
                using (Image a = Image.FromFile(first), b = Image.FromFile(second))
                {
                    Assert.Equal(a.Width, b.Width);
                    // At 15 points a row, 1080 / 15 = 72 rows fill the first page and 28 are left,
                    // so the first image is more than twice as tall (72 > 2 × 28 = 56).
                    Assert.True(a.Height > 2 * b.Height);
                }
                Assert.True(TestFiles.DarkPixels(second) > 100);
            }
            // A taller input size holds all rows on one page.
            using (var office = VZOfficeFactory.GetVZOffice(csv, pages, "t", VZSaveImageFormat.PNG, 1920, 2000))
            {
                // 2000 / 15 is about 133 rows, more than the 100 in the file.
                Assert.Equal(1, office.PageCount);
            }
        }

        [Fact]
        public void XlsxSheetsAreEachSplitOntoPagesOfTheirOwn()
        {
            string xlsx = Path.Combine(dir, "book.xlsx");
            // Two sheets of 100 rows each.
            TestFiles.WriteXlsx(xlsx, 100, 100);

            using (var office = VZOfficeFactory.GetVZOffice(xlsx, pages, "x", VZSaveImageFormat.PNG))
            {
                // Each sheet splits like the csv above into 2 pages, and no page mixes rows from
                // both sheets.
                Assert.Equal(4, office.PageCount);
                var heights = Enumerable.Range(0, 4).Select(i => { using (var img = Image.FromFile(office.GetPage(i))) return img.Height; }).ToList();
                // Each sheet gives a full first page and then a shorter remainder, and both first
                // pages have the same height. The heights are joined into the failure message.
                Assert.True(heights[0] > heights[1] && heights[2] > heights[3] && heights[0] == heights[2], string.Join(",", heights));
            }
        }

        [Fact]
        public void UnknownExtensionThrowsAndMissingFilesGiveNullOrTheSpreadsheetsException()
        {
            // The extension is judged before the file is looked for: neither a.abc nor noext
            // exists, yet both throw NotSupportedException rather than returning null.
            Assert.Throws<NotSupportedException>(() => VZOfficeFactory.GetVZOffice(Path.Combine(dir, "a.abc"), pages, "p", VZSaveImageFormat.PNG));
            Assert.Throws<NotSupportedException>(() => VZOfficeFactory.GetVZOffice(Path.Combine(dir, "noext"), pages, "p", VZSaveImageFormat.PNG));
            // A missing pdf, docx or pptx gives null, while a missing xlsx lets
            // FileNotFoundException out.
            Assert.Null(VZOfficeFactory.GetVZOffice(Path.Combine(dir, "none.pdf"), pages, "p", VZSaveImageFormat.PNG));
            Assert.Null(VZOfficeFactory.GetVZOffice(Path.Combine(dir, "none.docx"), pages, "p", VZSaveImageFormat.PNG));
            Assert.Null(VZOfficeFactory.GetVZOffice(Path.Combine(dir, "none.pptx"), pages, "p", VZSaveImageFormat.PNG));
            Assert.Throws<FileNotFoundException>(() => VZOfficeFactory.GetVZOffice(Path.Combine(dir, "none.xlsx"), pages, "p", VZSaveImageFormat.PNG));
        }
    }
}
