/*
 * Loads a presentation into an Aspose.Slides Presentation, from the stream or the file path the
 * base class holds, and renders one slide at a time to an image file. The base class drives it:
 * init opens the deck and sets pageCount to the slide count, ToImage(index) draws that zero-based
 * slide as a thumbnail scaled by Scale and saves it to the path from getPath, and Dispose releases
 * the presentation. Loader errors from Aspose.Slides are rethrown as plain Exceptions with Chinese
 * messages, each keeping the original as InnerException.
 */
using System;
using System.IO;
using Aspose.Slides;
using Aspose.Slides.Export;

namespace NortaRix.Office
{
    public class AsposePPTVZOffice : VZOffice, IDisposable
	{
        /// <summary>
        /// AsposeVZOffice
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="folder"></param>
        /// <param name="prefix"></param>
        /// <param name="format"></param>
        public AsposePPTVZOffice(string filePath, string folder, string prefix, VZSaveImageFormat format) 
            : base(filePath, folder, prefix, format)
        {
            
        }

        /// <summary>
        /// AsposeVZOffice
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="folder"></param>
        /// <param name="prefix"></param>
        /// <param name="format"></param>
        public AsposePPTVZOffice(Stream stream, string folder, string prefix, VZSaveImageFormat format)
            : base(stream, folder, prefix, format)
        {

        }

        /// <summary>
        /// Set only by init. ToImage and Dispose both depend on it, and it stays null if loading
        /// threw.
        /// </summary>
        private Presentation p;

        protected override void init()
        {
            try
            {
                // A stream source goes straight to Aspose.Slides. A path is checked first, so a
                // missing file surfaces as FileNotFoundException instead of a loader error.
                if (this.IsFromStream)
                {
                    this.p = new Presentation(Source);
                }
                else
                {
                    //CI -filepath outside N/A - check
                    if (!File.Exists(this.FilePath))
                    {
                        throw new FileNotFoundException(this.FilePath);
                    }
                    var ext =  Path.GetExtension(this.FilePath).ToLower();
                    this.p = new Presentation(FilePath);
                }
            }
            catch (InvalidPasswordException ipEx)
            {
                // Each Aspose.Slides exception type gets its own message. The narrower catch
                // clauses come before PptException and Exception, so each error is matched by the
                // first clause that fits it.
                throw new Exception("密码错误", ipEx);
            }
            catch (PptCorruptFileException pcEx)
            {
                throw new Exception("演示文稿文件可能损坏", pcEx);
            }
            catch (OdpException odpEx)
            {
                throw new Exception("标准的内部异常类型", odpEx);
            }
            catch (OOXMLException oxEx)
            {
                throw new Exception("Office Open XML文件格式有关的标准内部异常", oxEx);
            }
            catch (PptUnsupportedFormatException uEx)
            {
                throw new Exception("不支持演示文稿文件格式", uEx);
            }
            catch (PptReadException rEx)
            {
                throw new Exception("演示文稿读取错误", rEx);
            }
            catch (PptException pEx)
            {
                throw new Exception("标准的内部异常类型", pEx);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (this.p == null)
            {
                throw new NullReferenceException(nameof(p));
            }
            // The slide count becomes the page count, so valid ToImage indexes run from 0 to Count
            // - 1.
            this.pageCount = this.p.Slides.Count;
        }

        protected override string ToImage(int index)
        {
            var path = this.getPath(index);
            if (this.p != null)
            {
                // The same Scale is used for both axes, so the slide's aspect ratio is kept. For
                // example, Scale 2 gives a thumbnail twice the slide size in each direction.
                this.p.Slides[index].GetThumbnail(this.Scale, this.Scale).Save(path, this.getOptFormat());
                return path;
            }
            throw new Exception("The Presentation is null");
            
        }

        public override void Dispose()
        {
            // The null check lets Dispose run even when init failed before p was set.
            this.p?.Dispose();
        }
    }
}
