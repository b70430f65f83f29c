/*
 * Gathers the files of a XAML package and rewrites the main XAML's Source attributes to match its
 * resources. Each file is classed by extension: '.xaml' is the main file, '.xaml.jpg' the
 * thumbnail, and anything else a resource. A compressed package is built from URIs and rejects
 * duplicate names, while an uncompressed one is built from ready streams. ReplaceSource either
 * replaces each Source with a resource name, or writes the resources to a new temporary folder and
 * points Source at those files. It then swaps the edited XML into the main file's stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class XAMLFiles : IDisposable
    {
        public bool Compress { get; private set; }
        public List<XAMLFile> AllXAMLFile { get; private set; }
        public XAMLFile MainFile
        {
            get
            {
                // Matching uses the exact, case-sensitive extension, so 'A.XAML' counts as a
                // resource; if there are several main files, the first in list order wins.
                var firsts = AllXAMLFile.Where(f => f.IsMainFile);
                if (firsts.Count() == 0)
                    throw new Exception("找不到.xaml文件");
                return firsts.First();
            }
        }
        public XAMLFile ThumbnailFile
        {
            get
            {
                var firsts = AllXAMLFile.Where(f => f.IsThumbnail);
                if (firsts.Count() == 0)
                    throw new Exception("找不到缩略图");
                return firsts.First();
            }
        }
        /// <summary>
        /// Builds a new list on every access, so changing it does not touch AllXAMLFile.
        /// </summary>
        public List<XAMLFile> ResourceFile { get { return AllXAMLFile.Where(f => f.IsResource).ToList(); } }
        private XAMLFiles()
        {                       
            AllXAMLFile = new List<XAMLFile>();
        }

        public static XAMLFiles CreateCompressPackage(List<string> uriList)
        {
            var package = new XAMLFiles();
            foreach (var uriStr in uriList)
            {
                // Each URI is read into a stream at once; an empty or null stream throws from the
                // XAMLFile constructor.
                var xaml = new XAMLFile(uriStr);
                package.AllXAMLFile.Add(xaml);
            }
            package.Compress = true;
            List<XAMLFile> repeatFiles;
            // Duplicates are judged by XAMLFile equality, which compares name plus extension, so
            // the same file name coming from two folders is rejected.
            if (CollectionUtil.HasRepeat(package.AllXAMLFile, out repeatFiles))
            {
                var str = string.Join(",", repeatFiles);
                throw new Exception(string.Format("具有{0}相同文件", str));
            }
            return package;
        }

        public static XAMLFiles CreateUnCompressPackage(Dictionary<Uri,Stream> uriStreamDict)
        {
            var package = new XAMLFiles();
            foreach (var kv in uriStreamDict)
            {
                var uri = kv.Key;
                var stream = kv.Value;
                var xaml = new XAMLFile(uri, stream);
                package.AllXAMLFile.Add(xaml);
            }
            package.Compress = false;
            return package;
        }

        public void ReplaceSource()
        {
            // MainFile throws if there is no '.xaml' file; its stream is rewound before parsing
            // when it is a MemoryStream.
            var root = XElement.Load(MainFile.Stream);

            if (Compress)
            {
                RecuriveReplaceSource(root);
            }
            else
            {
                var resources = ResourceFile;
                // Each call writes into a new GUID-named folder; the delete only clears a
                // same-named file already written in this folder by an earlier resource.
                var guid = System.Guid.NewGuid().ToString();
                var temp_dir = Path.Combine(VZMPKGFile.Temp_Folder, guid);
                FileUtil.CreateFolderIfNotExist(temp_dir);
                foreach (var res in resources)
                {
                    var resFileName = res.Name + res.Extension;
                    var resFilePath = Path.Combine(temp_dir, resFileName);
                    FileUtil.Delete(resFilePath, false);
                    using (var stream = new FileStream(resFilePath, FileMode.Create,FileAccess.Write))
                    { 
                        res.Stream.CopyTo(stream);
                    }
                }
                RecuriveReplaceSource(root, temp_dir);
            }
            var newContentStream = new MemoryStream();
            // The edited tree replaces the main file's stream, so later reads of MainFile.Stream
            // see the rewritten Source values.
            root.Save(newContentStream);
            newContentStream.Position = 0;
            MainFile.Stream = newContentStream;
        }

        private void RecuriveReplaceSource(XElement element,string folder="")
        {
            if (element.HasAttributes)
            {
                var attr = element.Attribute(XName.Get("Source"));
                if (attr != null)
                {
                    // Only an attribute named exactly 'Source' with no namespace is handled. Its
                    // value is replaced by PathUtil.GetLastSubPath of itself, then matched
                    // case-insensitively against each resource's name plus extension; no match
                    // throws.
                    attr.Value = PathUtil.GetLastSubPath(attr.Value);
                    var firsts = ResourceFile.Where(r => (r.Name + r.Extension).ToLower() == attr.Value.ToLower());
                    if(firsts.Count() == 0)
                        throw new Exception(string.Format("缺少{0}资源文件",attr.Value ?? ""));
                    if(!Compress)
                    {
                        var res = firsts.First();                        
                        // In uncompressed mode, the value becomes the temporary folder joined with
                        // the resource's own name and extension, using the resource's casing.
                        attr.Value = Path.Combine(folder,res.Name+res.Extension);
                    }
                }
            }
            if(element.HasElements)
            { 
                // Recurses into every child element, so Source attributes at any depth are
                // handled.
                foreach (var subElement in element.Elements())
                {
                    RecuriveReplaceSource(subElement, folder);
                }
            }
        }

        public void Dispose()
        {
            if (AllXAMLFile.Count > 0)
            {
                foreach (var f in AllXAMLFile)
                {
                   f.Dispose();
                }
            }

        }

        public class XAMLFile : IDisposable
        {
            private Stream stream;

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
                    // Only MemoryStreams are rewound on each get; any other stream is returned at
                    // whatever position it was left.
                    if(stream != null && stream is MemoryStream)
                    {
                        stream.Position = 0;
                    }
                    return stream;
                }
                set { stream = value; }
            }
            private XAMLFile(string uri,Stream stream)
            {
                Uri = uri;
                Name = Path.GetFileNameWithoutExtension(uri);
                // A URI containing '.xaml.jpg' after its first character gets that double
                // extension, but Name drops only the last one. So 'dir/t.xaml.jpg' gives Name
                // 't.xaml', Extension '.xaml.jpg' and ToString 't.xaml.xaml.jpg'.
                Extension = Uri.IndexOf(".xaml.jpg") > 0 ? ".xaml.jpg" : Path.GetExtension(uri);
                if (stream == null || stream.Length == 0)
                    throw new Exception(string.Format("读取{0}流失败",this.Uri));
                this.stream = stream;
                this.IsMainFile = Extension == ".xaml";
                this.IsThumbnail = Extension == ".xaml.jpg";
                this.IsResource = !IsMainFile && !IsThumbnail;
            }
            internal XAMLFile(string uri):this(uri,StreamUtil.ReadFromUri(uri))
            {
            }
            internal XAMLFile(Uri uri,Stream stream) : this(uri.ToString(),stream)
            {
            }
            public override bool Equals(object obj)
            {
                // Equality and hash both use ToString, the name plus extension compared ordinally
                // and case-sensitively; the URI and stream play no part.
                if (obj == null || GetType() != obj.GetType())
                    return false;
                return ToString().Equals(obj.ToString());                
            }

            public override int GetHashCode()
            {
                return ToString().GetHashCode();
            }

            public override string ToString()
            {
                var name = this.Name + this.Extension;
                return name.ToString();
            }

            public void Dispose()
            {
                // The stream is set to null after closing, so a later Stream get returns null.
                if (stream != null)
                    stream.Close();
                stream = null;
            }
        }
    }
}
