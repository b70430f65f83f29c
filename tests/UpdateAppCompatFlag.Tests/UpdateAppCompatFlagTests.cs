/*
 * Runs UpdateAppCompatFlag.exe's entry point with an exe path and an optional layer string, then
 * reads the HKCU AppCompatFlags Layers value named by that path. A layer string is stored, a
 * second one replaces it, and the path alone deletes it.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace UpdateAppCompatFlag.Tests
{
    public class UpdateAppCompatFlagTests
    {
        const string Layers = "Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers";

        // Mono's registry caches keys per process, so the program's Main runs in this process.
        static void Run(params string[] args) =>
            System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateAppCompatFlag.exe")).EntryPoint.Invoke(null, new object[] { args });

        static object Stored(string exe) => Registry.CurrentUser.OpenSubKey(Layers)?.GetValue(exe);

        [Fact]
        public void SetsReplacesAndDeletesTheLayerValue()
        {
            // A fresh GUID keeps runs apart; the space checks that such a path works as a value
            // name.
            var exe = "/opt/app " + Guid.NewGuid().ToString("N") + "/nortarix.exe";
            Run(exe, "~ HIGHDPIAWARE");
            Assert.Equal("~ HIGHDPIAWARE", Stored(exe));
            Run(exe, "~ DPIUNAWARE");
            Assert.Equal("~ DPIUNAWARE", Stored(exe));
            Run(exe);
            Assert.Null(Stored(exe));
        }
    }
}
