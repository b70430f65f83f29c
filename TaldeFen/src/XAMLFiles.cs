/*
 * Holds the files that make up a XAML title, classed by extension as one main .xaml file, a
 * .xaml.jpg thumbnail, and resources. It is built either from URIs to package (Compress true,
 * duplicates rejected) or from an unzipped archive to extract (Compress false). ReplaceSource then
 * rewrites every Source attribute in the main file, to a bare resource name for packaging or to a
 * file written under a new temp folder for extraction. It then swaps the main file's stream for
 * the rewritten XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VZUtils;

namespace TaldeFen
{
    public class XAMLFiles : IDisposable
    {
        public class XAMLFile : IDisposable
        {
            Stream stream;
            public bool IsMainFile { get; private set; }
            public bool IsThumbnail { get; private set; }
            public bool IsResource { get; private set; }
            public string Uri { get; private set; }

            public string Name { get; private set; }
            public string Extension { get; private set; }


            public Stream Stream
            {
                get
                {
                    // Only MemoryStreams are rewound, since other streams may not support seeking;
                    // each read of a MemoryStream starts from the beginning.
                    if (stream != null && stream is MemoryStream)
                    {
                        stream.Position = 0;
                    }
                    return stream;
                }
                set { stream = value; }
            }

            private XAMLFile(string uri, Stream stream)
            {
                Uri = uri;
                Name = Path.GetFileNameWithoutExtension(uri);
                // Example: "img/logo.png" gives Name "logo" and Extension ".png", a resource,
                // while a URI containing ".xaml.jpg" after its first character is a thumbnail.
                Extension = Uri.IndexOf(".xaml.jpg") > 0 ? ".xaml.jpg" : Path.GetExtension(uri);
                // A missing or empty file fails here, as soon as the list is being built.
                if (stream == null || stream.Length == 0)
                {
                    throw new Exception(string.Format("读取{0}流失败", Uri));
                }
                this.stream = stream;
                // These comparisons are case-sensitive, so a ".XAML" file is classed as a
                // resource.
                IsMainFile = Extension == ".xaml";
                IsThumbnail = Extension == ".xaml.jpg";
                IsResource = !IsMainFile && !IsThumbnail;
            }

            internal XAMLFile(string uri) : this(uri, StreamUtil.ReadFromUri(uri))
            {
            }

            internal XAMLFile(Uri uri, Stream stream) : this(uri.ToString(), stream)
            {
            }

            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }
                // Equality and hash use only Name plus Extension, so the same file name in
                // different folders counts as the same file.
                return ToString().Equals(obj.ToString());
            }

            public override int GetHashCode()
            {
                return ToString().GetHashCode();
            }

            public override string ToString()
            {
                return (Name + Extension).ToString();
            }

            public void Dispose()
            {
                if (stream != null)
                {
                    stream.Close();
                    // Nulled so that a second Dispose does nothing.
                    stream = null;
                }
            }
        }

        #region 导入的属性
        public bool Compress { get; private set; }
        public List<XAMLFile> AllXAMLFile { get; private set; }
        /// <summary>
        /// 得到主文件
        /// </summary>
        public XAMLFile MainFile
        {
            get
            {
                // With several main files the first is used; with none, this throws.
                var mainXAMLFiles = AllXAMLFile.Where(f => f.IsMainFile);
                if (mainXAMLFiles.Count() == 0)
                {
                    throw new Exception("找不到.xaml文件");
                }
                return mainXAMLFiles.First();
            }
        }

        /// <summary>
        /// 得到缩略图文件
        /// </summary>
        public XAMLFile ThumbnailFile
        {
            get
            {
                var thumbnail = AllXAMLFile.Where(f => f.IsThumbnail);
                if (thumbnail.Count() == 0)
                {
                    throw new Exception("找不到缩略图");
                }
                return thumbnail.First();
            }
        }
        /// <summary>
        /// 得到资源文件
        /// </summary>
        public List<XAMLFile> ResourceFile { get { return AllXAMLFile.Where(f => f.IsResource).ToList(); } }
        #endregion    
        private XAMLFiles()
        {
            AllXAMLFile = new List<XAMLFile>();

        }

        /// <summary>
        /// 构建一个压缩包中字幕文件的信息类
        /// </summary>
        /// <param name="uriList"></param>
        /// <returns></returns>
        public static XAMLFiles CreateCompressPackage(List<string> uriList)
        {
            var f = new XAMLFiles();
            foreach (var uri in uriList)
            {
                var file = new XAMLFile(uri);
                f.AllXAMLFile.Add(file);
            }
            f.Compress = true;
            List<XAMLFile> repeatItem;
            // Files with the same name and extension are reported together in the exception
            // message.
            if (CollectionUtil.HasRepeat(f.AllXAMLFile, out repeatItem))
            {
                var repeat = string.Join(",", repeatItem);
                throw new Exception(string.Format("具有{0}相同文件", repeat));
            }
            return f;
        }

        /// <summary>
        /// 构建一个文件夹中字幕种子文件的信息类
        /// </summary>
        /// <param name="uriStreamDict"></param>
        /// <returns></returns>
        public static XAMLFiles CreateUnCompressPackage(Dictionary<Uri, Stream> uriStreamDict)
        {
            var f = new XAMLFiles();
            foreach (var uriStream in uriStreamDict)
            {
                var uri = uriStream.Key;
                var stream = uriStream.Value;
                // In the shown callers these entries come from ZipUtil.UnZip, and an empty entry
                // throws from the XAMLFile constructor.
                var file = new XAMLFile(uri, stream);
                f.AllXAMLFile.Add(file);
            }
            f.Compress = false;
            return f;
        }

        public void ReplaceSource()
        {
            //load到内存
            var mainXaml = XElement.Load(MainFile.Stream);
            if (Compress)
            {
                // Packaged titles keep their resources inside the archive, so Source values only
                // need reducing to names that match them.
                RecuriveReplaceSource(mainXaml);
            }
            else
            {
                var resources = ResourceFile;
                // Extraction writes every resource to a fresh GUID folder under Temp_Folder,
                // replacing any same-named file there, so the rewritten Source paths point at real
                // files.
                string guid = Guid.NewGuid().ToString();
                string folder = Path.Combine(NortaRixTitleFile.Temp_Folder, guid);
                FileUtil.CreateFolderIfNotExist(folder);
                foreach (var resource in resources)
                {
                    var fileName = resource.Name + resource.Extension;
                    var filePath = Path.Combine(folder, fileName);
                    FileUtil.Delete(filePath, false);
                    using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        resource.Stream.CopyTo(fs);
                    }

                }
                RecuriveReplaceSource(mainXaml, folder);
            }
            var stream = new MemoryStream();
            mainXaml.Save(stream);
            stream.Position = 0;
            // Callers such as XamlTitleSource read MainFile.Stream only after this call, so they
            // get the rewritten XML.
            MainFile.Stream = stream;
        }
        /// <summary>
        /// Walks the element tree depth first, and changes only an attribute named exactly Source
        /// with no namespace.
        /// </summary>
        private void RecuriveReplaceSource(XElement element, string folder = "")
        {
            if (element.HasAttributes)
            {
                var attr = element.Attribute("Source");
                if (attr != null)
                {
                    //替换xaml的资源路径
                    attr.Value = PathUtil.GetLastSubPath(attr.Value);
                    // Matching ignores case, so Source "Logo.PNG" matches resource logo.png; no
                    // match throws, so every referenced resource must be among the files.
                    var res = ResourceFile.Where(r => (r.Name + r.Extension).ToLower() == attr.Value.ToLower());
                    if (res.Count() == 0)
                    {
                        throw new Exception(string.Format("缺少{0}资源文件", attr.Value ?? ""));
                    }

                    if (!Compress)
                    {
                        var file = res.First();
                        // For extraction, the value becomes the full temp path, built from the
                        // resource's own Name and Extension rather than from the attribute text.
                        attr.Value = Path.Combine(folder, file.Name + file.Extension);
                    }
                }
            }
            if (element.HasElements)
            {
                foreach (var item in element.Elements())
                {
                    RecuriveReplaceSource(item, folder);
                }
            }
        }


        public void Dispose()
        {
            if (AllXAMLFile.Count > 0)
            {
                foreach (var file in AllXAMLFile)
                {
                    // Each file's stream is closed, but the list itself stays populated.
                    file.Dispose();
                }
            }
        }
    }
}
