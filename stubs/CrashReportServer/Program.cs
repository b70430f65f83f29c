// Stand-in for the crash-report upload server, which cannot be had here: accepts BugReport's
// multipart POST on 127.0.0.1, stores the uploaded file and answers {isok,Msg,code,dataObj}
// from what it received (an error reply when the sign or the file, or its content, is missing). Start: CrashReportServer.exe <port> <storeFolder>; runs until killed.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace CrashReportServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var store = args.Length > 1 ? args[1] : "uploads";
            Directory.CreateDirectory(store);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                var context = listener.GetContext();
                string reply;
                try
                {
                    reply = Handle(context.Request, store);
                }
                catch (Exception ex)
                {
                    reply = Reply(false, ex.Message, "500");
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static string Handle(HttpListenerRequest request, string store)
        {
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            if (string.IsNullOrEmpty(query["sign"]))
            {
                return Reply(false, "sign missing", "401");
            }
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            var boundary = request.ContentType?.Split(new[] { "boundary=" }, StringSplitOptions.None);
            if (boundary == null || boundary.Length < 2)
            {
                return Reply(false, "file missing", "400");
            }
            // One part: headers, a blank line, the file's bytes, then CRLF--boundary.
            var text = Encoding.GetEncoding(28591).GetString(body);
            var marker = "--" + boundary[1].Trim('"');
            var start = text.IndexOf(marker, StringComparison.Ordinal);
            var headersEnd = start < 0 ? -1 : text.IndexOf("\r\n\r\n", start, StringComparison.Ordinal);
            var end = headersEnd < 0 ? -1 : text.IndexOf("\r\n" + marker, headersEnd, StringComparison.Ordinal);
            if (end < 0 || end == headersEnd + 4)
            {
                return Reply(false, "file missing", "400");
            }
            var headers = text.Substring(start, headersEnd - start);
            var nameAt = headers.IndexOf("filename=\"", StringComparison.Ordinal);
            var name = nameAt < 0 ? "upload.bin" : Path.GetFileName(headers.Substring(nameAt + 10, headers.IndexOf('"', nameAt + 10) - nameAt - 10));
            var path = Path.Combine(store, name);
            var data = new byte[end - headersEnd - 4];
            Array.Copy(body, headersEnd + 4, data, 0, data.Length);
            File.WriteAllBytes(path, data);
            File.WriteAllText(path + ".query", request.Url.Query);
            return Reply(true, "stored " + name, "0", data.Length.ToString());
        }

        static string Reply(bool ok, string msg, string code, string data = "")
        {
            return "{\"isok\":" + (ok ? "true" : "false") + ",\"Msg\":\"" + HttpUtility.JavaScriptStringEncode(msg) + "\",\"code\":\"" + code + "\",\"dataObj\":\"" + data + "\"}";
        }
    }
}
