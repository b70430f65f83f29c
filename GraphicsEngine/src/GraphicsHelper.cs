/*
 * Static helpers for angle conversion, video format sizes, gradient endpoints, query-string
 * parsing, file type checks, image fitting and temporary directories. The methods stand alone
 * except for a few links. SplitMediaSourcePath uses GetQueryString, IsPicture uses GetImageFormat,
 * and the AngleToPoints overloads use DegreesToRadians. IsGtZipFIle reports a missing file as
 * false and GetImageFormat reports any error as null. DeleteDirectory swallows every error.
 */
using System;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace GraphicsEngine
{
    public class GraphicsHelper
    {
        /// <summary>
        /// Folder of the executing assembly, computed once at type initialization.
        /// </summary>
        static public string BaseDirectory { get { return _baseDirectory; } }
        /// <summary>
        /// 弧度转换为角度
        /// </summary>
        public static float RadiansToDegrees(float radians)
        {
            // Example: π radians gives 180.
            return (float)(radians * 180 / Math.PI);
        }
        public static float DegreesToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180);
        }
        /// <summary>
        /// Scans the enum for fmt's value and reads the size from its GraphicsFormatAttribute; when
        /// no member matches or the member has no attribute, 1920x1080 is returned.
        /// </summary>
        public static GraphicsSize GetSizeFromFormat(GraphicsFormat fmt)
        {
            Array values = Enum.GetValues(typeof(GraphicsFormat));
            foreach (Object value in values)
            {
                if (Convert.ToInt32(value) == (int)fmt)
                {
                    object[] attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(GraphicsFormatAttribute), true);
                    if (attributes.Length > 0)
                    {
                        GraphicsFormatAttribute formatAttribute = attributes[0] as GraphicsFormatAttribute;
                        return new GraphicsSize(formatAttribute.Width, formatAttribute.Height);
                    }
                }
            }
            return new GraphicsSize(1920, 1080);
        }
        /// <summary>
        /// Chooses by height alone and ignores width: 720 gives HD720, 1920 gives HD1080Portrait,
        /// and any unlisted height, 1080 included, falls to HD1080.
        /// </summary>
        public static GraphicsFormat GetFormatFromSize(GraphicsSize sz) 
        {
            switch (sz.Height) 
            {
                case 2160: case 2304:
                    return GraphicsFormat.UHD2160;
                case 405: case 432: case 480: case 720:
                    return GraphicsFormat.HD720;
                case 3840: return GraphicsFormat.UHD2160Portrait;
                case 1280: return GraphicsFormat.HD720Portrait;
                case 1920: return GraphicsFormat.HD1080Portrait;
                default: return GraphicsFormat.HD1080;
            }
        }
        /// <summary>
        /// Lower bound that also handles NaN: MinSingle(NaN, 0) and MinSingle(-1, 0) both give 0,
        /// while MinSingle(3, 0) gives 3.
        /// </summary>
        public static float MinSingle(float inp, float min)
        {
            if (float.IsNaN(inp))
            {
                return min;
            }
            if (inp < min) return min;
            return inp;
        }

        /// <summary>
        /// 将一定角度(度)变换为点坐标
        /// </summary>
        public static float[] AngleToPoints(float angle)
        {
            // Works in the unit square. A vector of length √2 at the given angle is centred on 0.5
            // by subtracting half of it and then 0.5. Any endpoint outside 0..1 is then slid along
            // the line onto the square's edge.
            float rad = DegreesToRadians(angle);

            float newx0 = (float)(Math.Cos(rad) * Math.Sqrt(2));
            float newy0 = (float)(Math.Sin(rad) * Math.Sqrt(2));

            float newx0over2 = newx0 / 2;
            float newy0over2 = newy0 / 2;
            // A component that is exactly 0 skips the 0.5 shift, so at 0 degrees y stays 0. The
            // result is (0, 0, 1, 0), with the x ends clipped from about -0.207 and 1.207.
            if (newx0over2 != 0) newx0over2 = (float)(newx0over2 - 0.5);
            if (newy0over2 != 0) newy0over2 = (float)(newy0over2 - 0.5);

            // At 45 degrees both components are 1 and the shifted halves become 0, so the result
            // is about (0, 0, 1, 1) with nothing to clip.
            float newx0gs = 0 - newx0over2; float newy0gs = 0 - newy0over2;
            float newx1gs = newx0 - newx0over2; float newy1gs = newy0 - newy0over2;
            // The clipping slope uses the angle reduced modulo 180; x is clipped before y, and
            // each end is clipped on its own.
            float remainrad = DegreesToRadians(angle % 180);
            if (newx0gs < 0)
            {
                float newys = (float)(newy0gs - Math.Tan(remainrad) * newx0gs);
                newx0gs = 0;
                newy0gs = newys;
            }
            if (newx0gs > 1)
            {
                float newys = (float)(newy0gs + Math.Tan(remainrad) * (1 - newx0gs));
                newx0gs = 1;
                newy0gs = newys;
            }
            if (newx1gs < 0)
            {
                float newys = (float)(newy1gs - Math.Tan(remainrad) * newx1gs);
                newx1gs = 0;
                newy1gs = newys;
            }
            if (newx1gs > 1)
            {
                float newys = (float)(newy1gs + Math.Tan(remainrad) * (1 - newx1gs));
                newx1gs = 1;
                newy1gs = newys;
            }
            if (newy0gs < 0)
            {
                float newxs = (float)(newx0gs - newy0gs / Math.Tan(remainrad));
                newy0gs = 0;
                newx0gs = newxs;
            }
            if (newy0gs > 1)
            {
                float newxs = (float)(newx0gs + (1 - newy0gs) / Math.Tan(remainrad));
                newy0gs = 1;
                newx0gs = newxs;
            }
            if (newy1gs < 0)
            {
                float newxs = (float)(newx1gs - newy1gs / Math.Tan(remainrad));
                newy1gs = 0;
                newx1gs = newxs;
            }
            if (newy1gs > 1)
            {
                float newxs = (float)(newx1gs + (1 - newy1gs) / Math.Tan(remainrad));
                newy1gs = 1;
                newx1gs = newxs;
            }
            return new float[] { newx0gs, newy0gs, newx1gs, newy1gs };
        }

        private static float Clamp(float input)
        {
            if (input < 0.0f)
                return 0.0f;
            if (input > 1.0f)
                return 1.0f;
            return input;
        }

        /// <summary>
        /// Same construction in pixel units for a w by h box, using the box diagonal as the length
        /// and no clipping, so ends may lie outside the box. Angle 0 with w=100 and h=50 gives
        /// about (-5.9, 0, 105.9, 0).
        /// </summary>
        public static float[] AngleToPoints(float angle, float w, float h)
        {
            float rad = DegreesToRadians(angle);

            float diagonalSquared = (float)(Math.Pow(w, 2) + Math.Pow(h, 2));

            float newx0 = (float)(Math.Cos(rad) * Math.Sqrt(diagonalSquared));
            float newy0 = (float)(Math.Sin(rad) * Math.Sqrt(diagonalSquared));

            float newx0over2 = newx0 / 2;
            float newy0over2 = newy0 / 2;
            if (newx0over2 != 0) newx0over2 -= w / 2;
            if (newy0over2 != 0) newy0over2 -= h / 2;

            float newx0gs = 0 - newx0over2;
            float newy0gs = 0 - newy0over2;
            float newx1gs = newx0 - newx0over2;
            float newy1gs = newy0 - newy0over2;

            return new float[] { newx0gs, newy0gs, newx1gs, newy1gs };
        }

        /// <summary>
        /// 将坐标点转换为角度度数
        /// </summary>
        public static float PointsToAngle(float x0, float y0, float x1, float y1)
        {
            // Angle of the line from (x0, y0) to (x1, y1) in degrees, moved into 0..360: a step of
            // (0, -1) gives -90 from Atan2, returned as 270.
            float newx = x1 - x0;
            float angle = RadiansToDegrees((float)Math.Atan2(y1 - y0, newx));
            if (angle < 0)
            {
                angle += 360;
            }
            return angle;
        }

        public static bool IsDriveLetterPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            // True when the colon is the second character, as in "C:\x"; on Linux, for an existing
            // file at an absolute path (a zip part name such as "/1.mp4" stays a part name).
            return (filePath.IndexOf(':') == 1) || (Path.DirectorySeparatorChar == '/' && filePath.StartsWith("/") && File.Exists(filePath));
        }
        /// <summary>
        /// True when pointers are 8 bytes wide.
        /// </summary>
        public static bool Is64BitProcess
        {
            get
            {
                return (IntPtr.Size == 8);
            }
        }
        /// <summary>
        /// 把query的字符串的参数提出来
        /// </summary>
        public static NameValueCollection GetQueryString(string queryString)
        {

            // Every '?' is removed, not only a leading one; a null argument throws here.
            queryString = queryString.Replace("?", "");
            // Keys compare case-insensitively, so RES=x can be read back as res.
            var dictionary = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(queryString))
            {
                int length = queryString.Length;
                // Each pass reads one '&'-separated pair: i stops on the '&' or at the end, and
                // only the first '=' splits key from value. For "a=1&b=2" the passes give a=1,
                // then b=2. "flag" with no '=' stores flag with a null value.
                for (var i = 0; i < length; i++)
                {
                    var startIndex = i;
                    var equalsIndex = -1;
                    while (i < length)
                    {
                        var ch = queryString[i];
                        if (ch == '=')
                        {
                            if (equalsIndex < 0)
                            {
                                equalsIndex = i;
                            }
                        }
                        else if (ch == '&')
                        {
                            break;
                        }
                        i++;
                    }
                    String key = null;
                    String value = null;
                    if (equalsIndex >= 0)
                    {
                        key = queryString.Substring(startIndex, equalsIndex - startIndex);
                        value = queryString.Substring(equalsIndex + 1, (i - equalsIndex) - 1);
                    }
                    else
                    {
                        key = queryString.Substring(startIndex, i - startIndex);
                    }

                    // A repeated key keeps its last value, because the indexer replaces rather
                    // than appends.
                    dictionary[key] = value;
                    if ((i == (length - 1)) && (queryString[i] == '&'))
                    {
                        dictionary[key] = string.Empty;
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Checks for the same 'P','K' start that OpenDocument uses to pick the zip reader; a
        /// missing file or one shorter than two bytes gives false.
        /// </summary>
        public static bool IsGtZipFIle(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] data = new byte[2];
                int bytesRead = fs.Read(data, 0, data.Length);
                if (bytesRead == data.Length)
                {
                    if (data[0] == 'P' && data[1] == 'K')// 是一个ZIP文件
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 拆分出真正的文件地址和RES资源名称
        /// </summary>
        public static void SplitMediaSourcePath(string fileName, out string localPath, out string resPath)
        {
            // A '?' at index 0 counts as no split, so "?res=x" comes back whole, trimmed, as the
            // local path.
            int nIndexOfSplit = fileName.IndexOf("?");
            if (nIndexOfSplit < 1)
            {
                localPath = fileName.Trim();
                resPath = string.Empty;
                return;
            }

            // Example: "movie.zip?res=1.mp4" gives the local path "movie.zip" and the resource
            // "1.mp4". Without a res key resPath is null, and this local part is not trimmed.
            localPath = fileName.Substring(0, nIndexOfSplit);
            NameValueCollection queryDict = GetQueryString(fileName.Substring(nIndexOfSplit));
            resPath = queryDict["res"];
        }
        /// <summary>
        /// 删除目录数据
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            // A null, blank or missing path is ignored. Otherwise the tree is deleted recursively,
            // and every exception, such as one from a locked file, is swallowed.
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return;
                }

                if (!Directory.Exists(path))
                {
                    return;
                }

                Directory.Delete(path, true);
            }
            catch { }
        }

        public static bool IsPicture(string filePath)
        {
            // Only the first two bytes are checked, so any file that starts with a listed
            // signature counts as a picture.
            return GetImageFormat(filePath) != null;
        }

        public static System.Drawing.Imaging.ImageFormat GetImageFormat(string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {

                        // The signature is the two bytes written as decimal text and joined: bytes
                        // 137 and 80 give "13780", which matches Png below.
                        string firstByte = r.ReadByte().ToString();
                        byte secondByte = r.ReadByte();
                        string signature = firstByte + secondByte.ToString();

                        switch (signature)
                        {
                            case "255216":
                                return System.Drawing.Imaging.ImageFormat.Jpeg;
                            case "7173":
                                return System.Drawing.Imaging.ImageFormat.Gif;
                            case "13780":
                                return System.Drawing.Imaging.ImageFormat.Png;
                            case "6677":
                                return System.Drawing.Imaging.ImageFormat.Bmp;
                            default:
                                return null;
                        }
                    }
                }
            }
            catch
            {
                // A missing file, a file under two bytes (ReadByte hits the end of the stream) or
                // any other error gives null.
                return null;
            }
        }
        /// <summary>
        /// Scales pixelWidth by pixelHeight to fit inside the container while keeping the aspect
        /// ratio, truncating to whole pixels; any size below 1 yields 0 by 0.
        /// </summary>
        static public void GetStretchImageSize(int containerWidth, int containerHeight, ref int pixelWidth, ref int pixelHeight)
        {

            if (containerWidth < 1 || containerHeight < 1 || pixelWidth < 1 || pixelHeight < 1)
            {
                pixelWidth = pixelHeight = 0;
                return;
            }

            int szw = 0;
            int szh = 0;
            // A wide or square container first fills its width and fits the height instead if that
            // overflows; a tall one does the reverse. Example: 1000x1000 in 1920x1080 first gives
            // height 1920, which is too tall, so the result is 1080x1080.
            if (containerWidth >= containerHeight)
            {
                szw = containerWidth;
                double ratio = (double)containerWidth / pixelWidth;
                szh = (int)(ratio * pixelHeight);

                if (szh > containerHeight)
                {
                    szh = containerHeight;
                    ratio = (double)containerHeight / pixelHeight;
                    szw = (int)(ratio * pixelWidth);
                }
            }

            else
            {
                szh = containerHeight;
                double ratio = (double)containerHeight / pixelHeight;
                szw = (int)(ratio * pixelWidth);

                if (szw > containerWidth)
                {
                    szw = containerWidth;
                    ratio = (double)containerWidth / pixelWidth;
                    szh = (int)(ratio * pixelHeight);
                }
            }
            pixelWidth = szw;
            pixelHeight = szh;
        }

        /// <summary>
        /// 设计器专用的临时目录
        /// (和Process.GetCurrentProcess().Id 再加一层目录隔离)
        /// </summary>
        internal static readonly string GtDesignerTempDirectory = Path.Combine(new string[] { Path.Combine(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name) });
        /// <summary>
        /// Adds the process id so each running process gets its own folder. It reads
        /// GtDesignerTempDirectory, which static initialization sets first because it is declared
        /// earlier.
        /// </summary>
        internal static readonly string TempResRootDirectory = Path.Combine(GtDesignerTempDirectory, System.Diagnostics.Process.GetCurrentProcess().Id.ToString());

        /// <summary>
        /// Directory of the loaded assembly file, exposed through BaseDirectory.
        /// </summary>
        private static readonly string _baseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }
}
