// Stand-in for the office program (Microsoft Office, a host these machines lack): LibreOffice from Debian
// (`soffice --headless --convert-to pdf`) opens and converts documents. An instance is one LibreOffice user
// profile, used by one conversion at a time; the office program's own page rendering is not stood in.
using System;
using System.Diagnostics;
using System.IO;

namespace MSOffice
{
    public sealed class OfficeApplication : IDisposable
    {
        static readonly Lazy<OfficeApplication> shared = new Lazy<OfficeApplication>(() =>
        {
            var app = new OfficeApplication();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => app.DeleteProfile();
            return app;
        });

        /// <summary>The instance kept running for the whole process.</summary>
        public static OfficeApplication Shared => shared.Value;

        /// <summary>Seconds one conversion may take (the first start of a profile is slow).</summary>
        public static int TimeoutSeconds { get; set; } = 180;

        readonly string profile = Path.Combine(Path.GetTempPath(), "msoffice-" + Guid.NewGuid().ToString("N"));
        readonly object busy = new object();

        /// <summary>Starts an instance of its own; throws when the office program is not installed.</summary>
        public OfficeApplication()
        {
            if (Program == null)
            {
                throw new FileNotFoundException("the office program (soffice) is not installed");
            }
        }

        static string Program
        {
            get
            {
                foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
                {
                    if (dir.Length > 0 && File.Exists(Path.Combine(dir, "soffice")))
                    {
                        return Path.Combine(dir, "soffice");
                    }
                }
                return null;
            }
        }

        public OfficeDocument Open(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }
            return new OfficeDocument(this, path);
        }

        internal void ConvertToPdf(string source, string pdfPath)
        {
            string outDir = Path.Combine(profile, "out-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(outDir);
            try
            {
                lock (busy)
                {
                    var info = new ProcessStartInfo(Program)
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    };
                    info.Arguments = string.Join(" ", "--headless", "--norestore", "--nologo",
                        Quote("-env:UserInstallation=" + new Uri(Path.Combine(profile, "user")).AbsoluteUri),
                        "--convert-to", "pdf", "--outdir", Quote(outDir), Quote(Path.GetFullPath(source)));
                    using (var p = Process.Start(info))
                    {
                        var output = p.StandardOutput.ReadToEndAsync();
                        var error = p.StandardError.ReadToEndAsync();
                        if (!p.WaitForExit(TimeoutSeconds * 1000))
                        {
                            p.Kill();
                            throw new TimeoutException("the office program did not convert " + source);
                        }
                        string made = Path.Combine(outDir, Path.GetFileNameWithoutExtension(source) + ".pdf");
                        if (!File.Exists(made))
                        {
                            throw new IOException("the office program could not convert " + source + ": " + output.Result + error.Result);
                        }
                        File.Copy(made, pdfPath, true);
                    }
                }
            }
            finally
            {
                Directory.Delete(outDir, true);
            }
        }

        static string Quote(string s) => "\"" + s.Replace("\"", "\\\"") + "\"";

        void DeleteProfile()
        {
            lock (busy)
            {
                if (Directory.Exists(profile))
                {
                    Directory.Delete(profile, true);
                }
            }
        }

        /// <summary>Closes an instance of its own; the shared one runs until the process ends.</summary>
        public void Dispose()
        {
            if (!(shared.IsValueCreated && shared.Value == this))
            {
                DeleteProfile();
            }
        }
    }

    public sealed class OfficeDocument : IDisposable
    {
        readonly OfficeApplication app;

        internal OfficeDocument(OfficeApplication app, string path)
        {
            this.app = app;
            FullName = path;
        }

        public string FullName { get; }

        /// <summary>Saves the document as PDF (the office program's fixed-format export).</summary>
        public void ExportAsPdf(string pdfPath) => app.ConvertToPdf(FullName, pdfPath);

        /// <summary>The office program's own page layout: LibreOffice has none to give here.</summary>
        public int PageCount => throw new NotSupportedException("the office program's page layout is not stood in");

        /// <summary>The office program's own page image export: not stood in.</summary>
        public void ExportPage(int index, string path, int resolution) => throw new NotSupportedException("the office program's page export is not stood in");

        public void Dispose()
        {
        }
    }
}
