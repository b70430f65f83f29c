/*
 * Tries two sources of a per-machine id in turn, each in its own try block whose failure is
 * swallowed so the next source is tried; the registry value wins only when it is non-empty.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace VZUtils
{
    /// <summary>
    /// Facts about this computer.
    /// </summary>
    public static class ComputeUtil
    {
        /// <summary>
        /// The machine's id: HKLM\SOFTWARE\Microsoft\Cryptography MachineGuid, else (outside
        /// Windows) /etc/machine-id; "" when neither is there.
        /// </summary>
        public static string GetMachineGuid()
        {
            try
            {
                // Registry64 skips the WOW64 redirection, so a 32-bit process reads the same key
                // as a 64-bit one.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var guid = key?.GetValue("MachineGuid")?.ToString();
                    if (!string.IsNullOrEmpty(guid))
                    {
                        return guid;
                    }
                }
            }
            catch
            {
            }
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix && File.Exists("/etc/machine-id"))
                {
                    // Trim drops the newline at the end of the file.
                    return File.ReadAllText("/etc/machine-id").Trim();
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
