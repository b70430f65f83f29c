/*
 * Picks a VZOffice implementation from the file extension, lowered before matching. Word-like,
 * presentation and PDF extensions each try a list of types in order, building each by reflection
 * from the path, folder, prefix and format; the first constructor that succeeds is returned and
 * any failure moves on to the next. Spreadsheet extensions go straight to one type that also takes
 * the width and height. If every candidate fails, null is returned; an unknown or empty extension
 * throws NotSupportedException.
 */
using System;
using System.IO;
using System.Collections.Concurrent;

namespace NortaRix.Office
{
	public static class VZOfficeFactory
	{
		public static VZOffice GetVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat format, int inputWidth = 1920, int inputHeight = 1080)
		{
			// "Report.PDF" yields ".pdf"; a path with no extension yields an empty string, which
			// reaches default.
			var ext = System.IO.Path.GetExtension(filePath);
			if (!string.IsNullOrEmpty(ext))
			{
				ext = ext.ToLower();
			}

			Type[] types;
			switch (ext)
			{
				case ".doc":
				case ".dot":
				case ".rtf":
				case ".xps":
				case ".txt":
				case ".docx":
				case ".docm":
				case ".dotx":
				case ".html":
				case ".epub":
					// Earlier types are preferred and later ones act as fallbacks.
					types = new Type[] { typeof(MSWordsTOPdfVZOffice2), typeof(MSWordsTOPdfVZOffice), typeof(WordsVZOffice), typeof(MSWordsVZOffice) };
					for (int i = 0; i < types.Length; i++)
					{
						try
						{
							// Construction runs init, so a document that fails to load also moves
							// on to the next type, and the exception is discarded.
							return (VZOffice)Activator.CreateInstance(types[i]
								, System.Reflection.BindingFlags.CreateInstance
								, System.Type.DefaultBinder, new object[] { filePath, folder, prefix, format }
								, System.Globalization.CultureInfo.CurrentCulture);
						}
						catch
						{ }
					}
					break;
				case ".ppt":
				case ".pps":
				case ".odp":
				case ".pptx":
				case ".ppsx":
					types = new Type[] { typeof(MSPPTToPdfVZOffice2), typeof(MSPPTToPdfVZOffice), typeof(AsposePPTVZOffice), typeof(MSPPTVZOffice) };
					for (int i = 0; i < types.Length; i++)
					{
						try
						{
							return (VZOffice)Activator.CreateInstance(types[i]
								, System.Reflection.BindingFlags.CreateInstance
								, System.Type.DefaultBinder, new object[] { filePath, folder, prefix, format }
								, System.Globalization.CultureInfo.CurrentCulture);
						}
						catch
						{ }
					}
					break;
				case ".ods":
				case ".xls":
				case ".csv":
				case ".xlsx":
				case ".xlsb":
					// No fallback here: a construction failure reaches the caller.
					return new ExcelVZOffice(filePath, folder, prefix, format, inputWidth, inputHeight);
				case ".pdf":
					types = new Type[] { typeof(PDFiumVZOffice), typeof(PDFVZOffice) };
					for (int i = 0; i < types.Length; i++)
					{
						try
						{
							return (VZOffice)Activator.CreateInstance(types[i]
								, System.Reflection.BindingFlags.CreateInstance
								, System.Type.DefaultBinder, new object[] { filePath, folder, prefix, format }
								, System.Globalization.CultureInfo.CurrentCulture);
						}
						catch
						{ }
					}
					break;
				default:
					throw new NotSupportedException(ext);
			}

			// Reached only when every candidate in the chosen list threw.
			return null;
		}
	}
}
