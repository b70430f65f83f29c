/*
 * Opens a PDF from a stream or a file path with Aspose.Pdf and renders one page at a time to an
 * image file. The static constructor applies the embedded license once per process. The base
 * constructor then calls init(), which loads the document and sets pageCount. Later, GetOrAddCache
 * calls ToImage under the render lock; ToImage picks a device from Format and writes the page to
 * getPath(index). Dispose releases the document before the base disposes the source stream.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using Aspose.Pdf.Devices;

namespace NortaRix.Office
{
	/// <summary>
	/// Renders PDF pages with Aspose.Pdf; the factory falls back to it when PDFiumVZOffice cannot
	/// be created.
	/// </summary>
	public class PDFVZOffice : VZOffice
	{
		/// <summary>
		/// Assigned by init() while the base constructor runs, so it is set before any ToImage
		/// call.
		/// </summary>
		protected Aspose.Pdf.Document doc;

		/// <summary>
		/// Held in a static field, so the stream the license was read from stays referenced for the
		/// life of the process.
		/// </summary>
		static Stream pdfLicStream;

		const string PDFKey = "<ASPOSE_PDF_LICENSE_BASE64>";

		/// <summary>
		/// Runs once per process before the first instance, so the license is set before any
		/// document opens.
		/// </summary>
		static PDFVZOffice()
		{
			pdfLicStream = new MemoryStream(Convert.FromBase64String(PDFKey));
			new Aspose.Pdf.License().SetLicense(pdfLicStream);
		}

		public PDFVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat format) : base(filePath, folder, prefix, format)
		{
		}

		public PDFVZOffice(Stream stream, string folder, string prefix, VZSaveImageFormat format) : base(stream, folder, prefix, format)
		{
		}

		protected override void init()
		{
			// Each Aspose exception type is rethrown as a plain Exception with a short message and
			// the original as InnerException. The general PdfException and Exception handlers come
			// last because C# tries catch clauses in order.
			try
			{
				// A stream takes precedence whenever one was given; FilePath is then null.
				if (IsFromStream)
				{
					doc = new Aspose.Pdf.Document(Source);
				}
				else
				{
					if (!File.Exists(FilePath))
					{
						throw new FileNotFoundException(FilePath);
					}
					doc = new Aspose.Pdf.Document(FilePath);
				}
			}
			catch (Aspose.Pdf.Exceptions.InvalidPasswordException ex)
			{
				throw new Exception("用户提供无效密码时", ex);
			}
			catch (Aspose.Pdf.Exceptions.EmptyValueException ex)
			{
				throw new Exception("所需值不存在时", ex);
			}
			catch (Aspose.Pdf.Exceptions.FontNotFoundException ex)
			{
				throw new Exception("找不到字体", ex);
			}
			catch (Aspose.Pdf.Exceptions.IncorrectFontUsageException ex)
			{
				throw new Exception("字体使用不正确", ex);
			}
			catch (Aspose.Pdf.Exceptions.InvalidCgmFileFormatException ex)
			{
				throw new Exception("Cgm文件无效", ex);
			}
			catch (Aspose.Pdf.Exceptions.InvalidFormTypeOperationException ex)
			{
				throw new Exception("表单类型的操作无效", ex);
			}
			catch (Aspose.Pdf.Exceptions.InvalidPdfFileFormatException ex)
			{
				throw new Exception("pdf文件无效", ex);
			}
			catch (Aspose.Pdf.Exceptions.InvalidFileFormatException ex)
			{
				throw new Exception("文件无效", ex);
			}
			catch (Aspose.Pdf.Exceptions.InvalidValueFormatException ex)
			{
				throw new Exception("请求的值格式不正确", ex);
			}
			catch (Aspose.Pdf.Exceptions.UnsupportedFontTypeException ex)
			{
				throw new Exception("不支持文字类型", ex);
			}
			catch (Aspose.Pdf.Exceptions.PdfException ex)
			{
				throw new Exception("执行PDF应用程序期间发生错误", ex);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			if (doc == null)
			{
				throw new NullReferenceException(nameof(doc));
			}
			// Aspose page numbers start at 1, while pageCount is used with 0-based indexes.
			pageCount = doc.Pages.Count;
		}

		public override void Dispose()
		{
			doc?.Dispose();
			base.Dispose();
		}

		protected override string ToImage(int index)
		{
			ImageDevice device = null;
			string path = getPath(index);

			// Only PNG, BMP and JPEG have devices here; any other format throws
			// NotSupportedException carrying Ext.
			switch (Format)
			{
				case VZSaveImageFormat.PNG:
					// Uses the base Resoultion, which is 160 unless a caller changes it.
					device = new PngDevice(new Resolution(Resoultion));
					break;
				case VZSaveImageFormat.BMP:
					device = new BmpDevice(new Resolution(Resoultion));
					break;
				case VZSaveImageFormat.JPEG:
					device = new JpegDevice(new Resolution(Resoultion));
					break;
				default:
					throw new NotSupportedException(Ext);
			}
			// Converts the 0-based index to Aspose's 1-based page collection: index 0 is Pages[1].
			device.Process(doc.Pages[index + 1], path);
			// GetOrAddCache stores this path in its cache.
			return path;
		}
	}
}
