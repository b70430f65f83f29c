/*
 * Finds plugin types by scanning a folder for NortaRix.*.dll files, loading each assembly and
 * keeping every concrete type that passes the Is check against the requested type. It then creates
 * those types with the Agent as the only constructor argument. LoadAssemblyFile feeds Create, and
 * Create feeds FirstProxy, which caches one instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NortaRix.ThirdStreamPlugin2.Interface
{
    public class PluginHelper<T> where T : class
    {
        private T? _firstProxy;
        public string PluginFolder { get; private set; }
        public string TempFolder { get; private set; }
        public Agent Agent { get; private set; }

        public PluginHelper(string pluginFolder, string tmpFolder, Agent agent)
        {
            PluginFolder = pluginFolder;
            TempFolder = tmpFolder;
            this.Agent = agent;
        }

        public T? FirstProxy
        {
            get
            {
                // While nothing is cached, every read rescans the folder and reloads its
                // assemblies. Once an instance is stored, later reads return it without scanning.
                if (_firstProxy == null)
                {
                    // An empty list, from a missing folder or no matching types, leaves the field
                    // null, so the getter returns null.
                    if (Create<T>(PluginFolder, this.Agent) is List<T> proxyList && proxyList.Any())
                    {
                        _firstProxy = proxyList.First();
                    }
                }
                return _firstProxy;
            }
        }

        private static List<T2> Create<T2>(string assemblyPath, params object[] args)
        {
            var list = LoadAssemblyFile(assemblyPath, typeof(T2));
            var proxyList = new List<T2>();
            foreach (PluginAssemblyInfo item in list)
            {
                // Every matched type is created, though FirstProxy keeps only the first. Each
                // plugin type needs a public constructor that matches args, here a single Agent.
                // Otherwise the CreateInstance exception propagates out of FirstProxy.
                proxyList.Add((T2)Activator.CreateInstance(item.PluginType, args));
            }
            return proxyList;
        }

        private static List<PluginAssemblyInfo> LoadAssemblyFile(string assemblyPlugs, Type typeOfInterface)
        {
            List<PluginAssemblyInfo> list = [];
            var directoryInfo = new DirectoryInfo(assemblyPlugs);
            // A missing folder gives an empty list rather than an exception.
            if (!directoryInfo.Exists)
            {
                return list;
            }
            // Only the top directory is searched, because GetFiles with a pattern does not look in
            // subfolders.
            var files = directoryInfo.GetFiles("NortaRix.*.dll");
            foreach (FileInfo fileInfo in files)
            {
                // If a file fails to load or its types cannot be listed, it is skipped silently
                // and the scan goes on with the next file.
                try
                {
                    Assembly assembly = Assembly.LoadFile(fileInfo.FullName);
                    foreach (var type in assembly.GetTypes())
                    {
                        // Interfaces and abstract classes are excluded.
                        if (type != null && !type.IsInterface && !type.IsAbstract && type.Is(typeOfInterface))
                        {
                            list.Add(new PluginAssemblyInfo
                            {
                                FilePath = fileInfo.FullName,
                                PluginType = type
                            });
                        }
                    }
                }
                catch { }
            }
            return list;
        }
    }

    internal class PluginAssemblyInfo
    {
        public string? FilePath { get; set; }
        public Type? PluginType { get; set; }
    }
}
