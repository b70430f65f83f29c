/*
 * Static helpers for reading, signing and uploading crash logs. UploadFile checks that the file
 * exists, resolves a version through ReadVersion, builds a signed query string with Sign and posts
 * the file with WebClient. It then parses the JSON reply into UploadResponse and throws on an
 * empty or rejected reply. IsHidden decides from the extension whether Program uploads without a
 * window, and GetUID reads the user id from an XML config file. The static Version field is shared
 * state: Program sets it before any upload, and ReadVersion prefers it.
 */
using Microsoft.Win32;
using NortaRix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

namespace BugReport
{
    public class Utils
    {
        public static string Version = "";
        /// <summary>
        /// Keys are the numeric source codes from the command line, and Program rejects any key not
        /// listed here. ReadVersion uses the name both as a registry uninstall subkey and as an exe
        /// base name.
        /// </summary>
        public static readonly Dictionary<int, string> dataFromAppNameDict = new Dictionary<int, string>
        {
            { 2, "nortarix" },
            { 3, "NortaRix.Title.Designer" },
            { 4, "Vzanedu" },
            { 6, "zhibo" },
            { 5, "3d" },
            { 8, "NortaRixStudio" }
        };
        /// <summary>
        /// Path.GetExtension keeps the leading dot, and List.Contains compares case-sensitively, so
        /// ".DMP" is not treated as hidden.
        /// </summary>
        private static readonly List<string> hiddenExtList = new List<string>
        {
            ".dmp",
            ".txt"
        };
        public const string DOMAIN_NAME = "http://liveapi.example/live/uploaderrinfo";
        /// <summary>
        /// The upload URL: the .config's appSettings "UploadUrl" when set, else DOMAIN_NAME.
        /// </summary>
        public static string UploadUrl => System.Configuration.ConfigurationManager.AppSettings["UploadUrl"] ?? DOMAIN_NAME;

        public static bool IsHidden(string logPath)
        {
            string ext = Path.GetExtension(logPath);
            if (!string.IsNullOrEmpty(ext) && hiddenExtList.Contains(ext))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null or empty path returns "". A missing file throws from the FileStream constructor,
        /// and StreamReader detects a byte order mark, defaulting to UTF-8.
        /// </summary>
        public static string ReadTextFromFile(string logPath)
        {
            string text = "";
            if (string.IsNullOrEmpty(logPath))
            {
                return "";
            }
            using (FileStream file = new FileStream(logPath, FileMode.Open, FileAccess.Read))
            using (StreamReader read = new StreamReader(file))
            {
                text = read.ReadToEnd();
            }
            return text;
        }

        /// <summary>
        /// Parameters are URL-encoded and joined as key=value pairs. The countdown leaves no
        /// trailing "&amp;", so {a:"1", b:"x y"} becomes "a=1&amp;b=x+y". With null or empty
        /// parameters no body is written. Any exception is traced and null is returned.
        /// </summary>
        private static string HttpPostRequest(string uri, Dictionary<string, string> param)
        {
            try
            {
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                httpRequest.ReadWriteTimeout = 30000;
                httpRequest.Timeout = 30000;
                if(param != null && param.Count > 0)
                {
                    string writestr = null;
                    int remaining = param.Count;
                    foreach (var kv in param)
                    {
                        writestr += string.Format("{0}={1}", HttpUtility.UrlEncode(kv.Key), HttpUtility.UrlEncode(kv.Value));
                        remaining--;
                        if (remaining > 0)
                        {
                            writestr += "&";
                        }
                    }
                    byte[] b = Encoding.UTF8.GetBytes(writestr);
                    httpRequest.ContentLength = b.Length;
                    using (Stream s = httpRequest.GetRequestStream())
                    {
                        s.Write(b, 0, b.Length);
                        s.Close();
                    }
                }
                return new StreamReader(httpRequest.GetResponse().GetResponseStream()).ReadToEnd();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                return null;
            }
        }

        private static string ReadVersion(int dataFrom)
        {
            string defVersion = "0.0.0.0";
            string badVersion = defVersion;
            if (!string.IsNullOrEmpty(Version))
            {
                return Version;
            }
            if (!dataFromAppNameDict.ContainsKey(dataFrom))
            {
                return defVersion;
            }
            string name = dataFromAppNameDict[dataFrom];
            try
            {
                // OpenSubKey returns null for a missing key, and the null-conditional turns that
                // into a null value, which selects the else branch.
                var uninstallPathObj = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + name, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey)?.GetValue("UninstallString");
                if (uninstallPathObj != null)
                {
                    if (File.Exists(uninstallPathObj.ToString()))
                    {
                        defVersion = FileVersionInfo.GetVersionInfo(uninstallPathObj.ToString()).FileVersion;
                    }
                }
                else
                {
                    defVersion = FileVersionInfo.GetVersionInfo(name + ".exe").FileVersion;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            try
            {
                // Only key 2 gets a second attempt, using the exe beside this program, when the
                // first lookup produced nothing or the default.
                if (dataFrom == 2)
                {
                    if (string.IsNullOrEmpty(defVersion) || defVersion == badVersion)
                    {
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");
                        if (File.Exists(path))
                        {
                            defVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            return defVersion;
        }

        /// <summary>
        /// Uploads with an empty uid, device id and log type.
        /// </summary>
        public static UploadResponse UploadFile(string filePath, int dataFrom)
        {
            return UploadFile(filePath, dataFrom, "");
        }

        public static UploadResponse UploadFile(string filePath, int dataFrom, string uid, string deviceId = "", string logType = "")
        {
            if(deviceId == null)
            {
                deviceId = "";
            }
            if (logType == null)
            {
                logType = "";
            }
            try
            {
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException(filePath);
                }
                var version = ReadVersion(dataFrom);
                var format = "";
                // Sign also returns the exact parameter string it hashed through format. That
                // string is appended to the URL so the receiver sees the same fields. The secret
                // key is part of the hash but is not sent.
                var sign = Sign(version ,out format, uid);
                var requestUrl = UploadUrl + "?sign=" + sign + "&datafrom=" + dataFrom + "&deviceid=" + deviceId + "&logtype=" + logType + "&" + format;
                byte[] bytes;
                using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
                {
                    // WebClient.UploadFile posts the file as multipart/form-data and throws
                    // WebException on an HTTP error status.
                    bytes = wc.UploadFile(requestUrl, filePath);
                }
                string resultStr = Encoding.UTF8.GetString(bytes);

                if (string.IsNullOrEmpty(resultStr))
                {
                    throw new Exception("返回值为空");
                }

                // Malformed JSON makes ReadObject throw. A null result and isok false are turned
                // into exceptions below.
                UploadResponse result = JsonDeserialize<UploadResponse>(resultStr);

                if (result == null)
                {
                    throw new Exception("请求失败");
                }
                if (!result.isok)
                {
                    throw new Exception("提交失败，" + result.Msg);
                }
                return result;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
        private static string Sign(string versionCode, out string format, string uid)
        {
            format = "deviceType=3&platform=pclcps_nortarix&timestamp=" + GetCurrentTimeUnix() + "&uid=" + uid + "&versionCode=" + versionCode;
            return MD5Encrypt(format + "&key=" + "YOUR_SIGN_KEY");
        }
        /// <summary>
        /// The text is hashed as bytes in Encoding.Default, each of the 16 digest bytes is written
        /// as two hex digits, and the result is uppercased into 32 characters.
        /// </summary>
        private static string MD5Encrypt(string strText)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] newBuffer = md5.ComputeHash(Encoding.Default.GetBytes(strText));
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < newBuffer.Length; i++)
            {
                stringBuilder.Append(newBuffer[i].ToString("x2"));
            }
            return stringBuilder.ToString().ToUpper();
        }
        /// <summary>
        /// The epoch is converted to local time so both operands are local. The cast drops
        /// fractional seconds.
        /// </summary>
        private static long GetCurrentTimeUnix()
        {
            TimeSpan ts = DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (long)ts.TotalSeconds;
        }
        private static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)ser.ReadObject(stream);
        }

        private static string GetConfigDataDirectory()
        {
            return Constant.ConfigDataDirectory;
        }

        /// <summary>
        /// Returns "" when user.cfg is absent. Otherwise it streams the XML and returns the first
        /// text node found inside a uid element. The flag is set at the uid start tag and cleared
        /// at its end tag, so text in other elements is skipped. If no such text exists, "" is
        /// returned.
        /// </summary>
        public static string GetUID()
        {
            string XMLPATH = GetConfigDataDirectory() + "\\user.cfg";
            string uid = "";
            if (!File.Exists(XMLPATH))
            {
                return uid;
            }
            using (FileStream fileStream = new FileStream(XMLPATH, FileMode.Open, FileAccess.Read))
            {
                var settings = new XmlReaderSettings { Async = false };
                bool readuid = false;
                using (var reader = XmlReader.Create(fileStream, settings))
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (reader.Name == "uid")
                                {
                                    readuid = true;
                                }
                                break;
                            case XmlNodeType.Text:
                                if (readuid)
                                {
                                    uid = reader.Value;
                                    return uid;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                if (reader.Name == "uid")
                                {
                                    readuid = false;
                                }
                                break;
                        }
                    }
                }
            }
            return uid;
        }
    }
}
