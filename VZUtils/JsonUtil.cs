using System;
using System.IO;
using System.Reflection;

namespace VZUtils
{
    /// <summary>
    /// Where the JSON helpers find Newtonsoft.Json when it does not sit beside the calling program.
    /// </summary>
    public static class JsonUtil
    {
        private static string dllPath;

        /// <summary>
        /// The path of Newtonsoft.Json.dll (the launcher sets app\Newtonsoft.Json.dll). Once set, a
        /// request for Newtonsoft.Json that the usual probing cannot answer is loaded from it.
        /// </summary>
        public static string DllPath
        {
            get { return dllPath; }
            set
            {
                if (dllPath == null)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += ResolveJson;
                }
                dllPath = value;
            }
        }

        private static Assembly ResolveJson(object sender, ResolveEventArgs args)
        {
            if (!args.Name.StartsWith("Newtonsoft.Json,", StringComparison.OrdinalIgnoreCase) || !File.Exists(dllPath))
            {
                return null;
            }
            return Assembly.LoadFrom(dllPath);
        }
    }
}
