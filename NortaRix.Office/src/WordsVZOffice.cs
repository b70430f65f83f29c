/*
 * Renders word-processing documents to page images with Aspose.Words. A static constructor applies
 * a license read from an embedded Base64 string once per process. init loads the document from the
 * stream or the path and wraps load exceptions in general Exceptions that keep the original as
 * inner. It then sets every section to Legal paper and recomputes the layout to get pageCount.
 * ToImage saves one page using the base Resoultion and Scale.
 */
using System;
using Aspose.Words;
using Aspose.Words.Saving;
using System.IO;

namespace NortaRix.Office
{
	public class WordsVZOffice : VZOffice
	{
		private const string Key = "<ASPOSE_WORDS_LICENSE_BASE64>";

		/// <summary>
		/// Held in a static field and never disposed.
		/// </summary>
		static Stream lstream;

		Document doc;

		static WordsVZOffice()
		{
			lstream = new MemoryStream(Convert.FromBase64String(Key));
			new License().SetLicense(lstream);
		}

		public WordsVZOffice(Stream stream, string folder, string prefix, VZSaveImageFormat fotmat) : base(stream, folder, prefix, fotmat)
		{
		}

		public WordsVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat fotmat) : base(filePath, folder, prefix, fotmat)
		{
		}

		protected override void init()
		{
			try
			{
				if (IsFromStream)
				{
					doc = new Document(Source);
				}
				else
				{
					doc = new Document(FilePath);
				}
			}
			catch (IncorrectPasswordException ex)
			{
				throw new Exception("该文档已加密", ex);
			}
			catch (UnsupportedFileFormatException ex)
			{
				throw new Exception("无法识别或不支持该文档格式", ex);
			}
			catch (FileCorruptedException ex)
			{
				throw new Exception("该文档似乎已损坏，无法加载", ex);
			}
			catch (NotSupportedException ex)
			{
				throw new Exception("该流不支持阅读或查找", ex);
			}
			catch (ObjectDisposedException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new Exception("该文档存在问题", ex);
			}
			if (doc == null)
			{
				throw new NullReferenceException(nameof(doc));
			}

			// Paper size changes pagination, so it must be set before UpdatePageLayout and the
			// page count are taken; each page becomes 8.5 by 14 inches.
			foreach (Section section in doc)
			{
				section.PageSetup.PaperSize = PaperSize.Legal;
			}

			doc.UpdatePageLayout();
			pageCount = doc.PageCount;
		}

		protected override string ToImage(int index)
		{
			ImageSaveOptions options = null;
			switch (Format)
			{
				case VZSaveImageFormat.PNG:
					options = new ImageSaveOptions(SaveFormat.Png);
					break;
				case VZSaveImageFormat.BMP:
					options = new ImageSaveOptions(SaveFormat.Bmp);
					break;
				case VZSaveImageFormat.JPEG:
					options = new ImageSaveOptions(SaveFormat.Jpeg);
					break;
				default:
					// Any other format throws here, whereas the PDFium converter falls back to
					// PNG.
					throw new NotSupportedException(Ext);
			}

			// Zero-based, matching the range GetOrAddCache enforces.
			options.PageIndex = index;
			options.Resolution = Resoultion;
			// Scale defaults to 1.2 in the base and applies on top of the resolution.
			options.Scale = Scale;
			options.UseHighQualityRendering = true;
			string path = getPath(index);
			doc.Save(path, options);

			return path;
		}
	}
}
