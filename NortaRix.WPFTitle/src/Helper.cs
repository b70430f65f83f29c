/*
 * Loads a title control from a DLL on disk. It finds the first type in the assembly that
 * implements ITitleControl and caches that type by path. Each call then returns a new instance of
 * the type as a UserControl, so repeat loads of one path skip the assembly scan.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace NortaRix.WPFTitle;

public static class Helper
{
    /// <summary>
    /// Keyed by the path string exactly as passed, so two spellings of the same file are cached as
    /// separate entries.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Type> loadedAssemblies = new();

    public static UserControl LoadTitleDll(string dllPath)
    {
        if (string.IsNullOrEmpty(dllPath)) throw new Exception("dllPath empty");

        if (!File.Exists(dllPath)) throw new Exception("dllPath don't exist");

        if (loadedAssemblies.ContainsKey(dllPath)) return CreateUserControl(loadedAssemblies[dllPath]);

        var loadedTypes = Assembly
            .LoadFile(dllPath)
            .GetTypes()
            .Where(t => t.GetInterfaces().Contains(typeof(ITitleControl)))
            .ToArray();

        if (loadedTypes == null || loadedTypes.Length == 0) throw new Exception("The type not impl ITitleControl");

        // If another thread cached this path first, TryAdd keeps that entry, but this call still
        // returns an instance of the type it just found.
        loadedAssemblies.TryAdd(dllPath, loadedTypes.First());

        var type = loadedTypes.First();
        return CreateUserControl(type);
    }

    private static UserControl CreateUserControl(Type type)
    {
        // The type needs a public parameterless constructor and must derive from UserControl, or
        // the creation or the cast throws.
        return (UserControl)Activator.CreateInstance(type);
    }
}
