/*
 * Sets, replaces or removes the current user's Windows compatibility-layer registry value for one
 * executable path, based on command-line arguments. Main reads the existing value first and picks
 * a delete, set or create helper. Each helper opens the HKCU Layers key and handles its own
 * errors.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;

namespace UpdateAppCompatFlag
{
    static class Program
    {
        /// <summary>
        /// Subkey path under HKEY_CURRENT_USER; value names are executable paths and the data is
        /// the layer string.
        /// </summary>
        private const string AppCompatFlagsLayers = "Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers";

        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                var exe = args[0];
                // A missing second argument is treated like an empty one, which means removal.
                var value = args.Length > 1 ? args[1] : "";
                if (string.IsNullOrEmpty(value))
                {
                    // A failed read also yields "", so delete runs only when a non-empty value was
                    // actually read.
                    if (!string.IsNullOrEmpty(GetAppCompatFlagsValue(exe)))
                        DelAppCompatFlagsValue(exe);
                }
                else
                {
                    var oldVal = GetAppCompatFlagsValue(exe);
                    // Example: old "A" and new "B" calls Set; an absent value (old "") calls
                    // Create, which also makes the Layers key if missing; old equal to new calls
                    // Create and rewrites the same data.
                    if (!string.IsNullOrEmpty(oldVal) && oldVal != value)
                        SetAppCompatFlagsValue(exe, value);
                    else
                        CreateAppCompatFlagsValue(exe, value);
                }
            }
        }

        public static string GetAppCompatFlagsValue(string exePath)
        {
            try
            {
                // Any null link in the chain (missing key or value) becomes "", so callers cannot
                // tell absent from unreadable.
                return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default)?
                                  .OpenSubKey(AppCompatFlagsLayers)?
                                  .GetValue(exePath)?
                                  .ToString() ?? "";
            }
            catch
            {
                return "";
            }
        }

        public static void SetAppCompatFlagsValue(string exePath, string value = "~ GDIDPISCALING DPIUNAWARE")
        {
            try
            {
                var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default)?
                                     .OpenSubKey(AppCompatFlagsLayers, true);
                // If the Layers key does not exist, key is null and nothing is written.
                key?.SetValue(exePath, value);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        public static void CreateAppCompatFlagsValue(string exePath, string value = "~ GDIDPISCALING DPIUNAWARE")
        {
            try
            {
                // CreateSubKey opens the key for writing, creating it first if absent.
                var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default)?
                                     .CreateSubKey(AppCompatFlagsLayers, true);
                key?.SetValue(exePath, value);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        public static void DelAppCompatFlagsValue(string exePath, string value = "~ GDIDPISCALING DPIUNAWARE")
        {
            try
            {
                var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default)?
                                     .OpenSubKey(AppCompatFlagsLayers, true);
                // Passing false suppresses the exception when the value does not exist.
                key?.DeleteValue(exePath, false);
            }
            catch (Exception e)
            {
                // Failures are only traced; the caller and the process exit code are not affected.
                Trace.WriteLine(e);
            }
        }
    }
}
