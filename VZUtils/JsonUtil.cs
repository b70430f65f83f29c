using System;
using System.IO;
using System.Reflection;

namespace VZUtils
{
    /// <summary>
    /// Where the JSON helpers find Newtonsoft.Json when it is not beside the program.
    /// </summary>
    public static class JsonUtil
    {
        static string dllPath;
        static bool hooked;

        /// <summary>
        /// Path of Newtonsoft.Json.dll; a request for that assembly which the runtime cannot
        /// satisfy by itself loads this file.
        /// </summary>
        public static string DllPath
        {
            get { return dllPath; }
            set
            {
                dllPath = value;
                if (!hooked)
                {
                    hooked = true;
                    AppDomain.CurrentDomain.AssemblyResolve += ResolveNewtonsoft;
                }
            }
        }

        static Assembly ResolveNewtonsoft(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("Newtonsoft.Json,") && File.Exists(dllPath))
            {
                return Assembly.LoadFrom(dllPath);
            }
            return null;
        }
    }
}
