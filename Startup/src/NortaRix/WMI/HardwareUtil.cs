/*
 * Gathers a readable hardware summary (OS, CPU, RAM, disks, GPU, sound devices, monitors) by
 * querying WMI through one shared EasyWMI.WMIData instance, plus DriveInfo for disks. Each query
 * method calls GetData for an alias and then reads that alias's entry from Properties, so every
 * read relies on the GetData call just before it on the same instance. Multi-device results are
 * read back by keys such as "Name", "Name-1", "Name-2". Every query method catches its own
 * exceptions, traces them, and returns whatever it had built. GetAllHardwareInfo joins all the
 * sections into one block of text, which the crash report writer embeds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Linq;

using EasyWMI;

namespace NortaRix.WMI
{
    /// <summary>
    /// 硬件相关工具
    /// </summary>
    internal static class HardwareUtil
    {
        /// <summary>
        /// Shared by every query method below; each GetData call refills Properties, so a method
        /// must read its alias's data right after its own GetData call.
        /// </summary>
        private static EasyWMI.WMIData wMIData = new EasyWMI.WMIData(false);

        static HardwareUtil() { }

        /// <summary>
        /// Runs every query in a fixed order and appends each result under its own Chinese section
        /// header. Because each query swallows its own failures, one failing section leaves its
        /// text empty or as placeholders without stopping the rest.
        /// </summary>
        internal static string GetAllHardwareInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("系统相关信息：").AppendLine();
            sb.Append(GetOSInfo()).AppendLine();
            sb.Append("CPU相关信息：").AppendLine();
            sb.Append(GetCpuInfo()).AppendLine();
            sb.Append("内存相关信息：").AppendLine();
            sb.Append(GetRamInfo()).AppendLine();
            sb.Append("磁盘相关信息：").AppendLine();
            // One line per drive from GetDiskInfo; the value tuple is (total size, free space,
            // percent used), and both sizes are formatted with FormatBytes after implicit widening
            // from long to double.
            foreach (KeyValuePair<string, (long TotalSpace, long UseSpace, double Percent)> kv in GetDiskInfo())
            {
                string totalSize = FormatBytes(kv.Value.TotalSpace, "F");
                string useSize = FormatBytes(kv.Value.UseSpace, "F");
                double percent = kv.Value.Percent;
                // The second figure printed is the drive's free space, labelled as available
                // space, while the percentage is the share already used.
                sb.Append("磁盘：").Append(kv.Key).Append(",").Append("容量：").Append(totalSize).Append(",").Append("可用空间：").Append(useSize).Append(",").Append("%已用:").Append(percent.ToString("f2")).Append("%").AppendLine();
            }
            sb.Append("显卡相关信息：").AppendLine();
            sb.Append(GetGPUInfo()).AppendLine();
            sb.Append("声卡相关信息：").AppendLine();
            sb.Append(GetSoundInfo()).AppendLine();
            sb.Append("显示器相关设置").AppendLine();
            sb.Append(GetMonitorInfo()).AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// 获取当前操作系统
        /// </summary>
        /// <returns></returns>
        public static string GetOSInfo()
        {
            // When the OS alias is missing from Properties, or the query throws, the same template
            // is filled with the "unknow" placeholder in all three slots.
            string data_fmt = "系统：{0},版本：{1},类型：{2}";
            try
            {
                // 操作系统通过"/caption /version /osarchitecture"调用：   
                wMIData.GetData(WMI_ALIAS.OPERATING_SYSTEM, "caption,version,osarchitecture");
                if (wMIData.Properties.TryGetValue(WMI_ALIAS.OPERATING_SYSTEM, out var pro))
                {
                    // The property names are the WMI property names with their usual casing, not
                    // the lowercase names passed to GetData.
                    return string.Format(data_fmt, pro["Caption"], pro["Version"], pro["OSArchitecture"]);
                }
                else
                {
                    return string.Format(data_fmt, "unknow", "unknow", "unknow");
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
                return string.Format(data_fmt, "unknow", "unknow", "unknow");
            }
        }

        /// <summary>
        /// Builds one line per processor from the CPU alias; each line needs all four properties,
        /// and a processor missing any of them is skipped.
        /// </summary>
        public static string GetCpuInfo()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                wMIData.GetData(WMI_ALIAS.CPU, "Name,MaxClockSpeed,NumberOfCores,NumberOfLogicalProcessors");
                if (wMIData.Properties.TryGetValue(WMI_ALIAS.CPU, out var pro) && pro.Count > 0)
                {
                    // The loop bound is half the total number of entries; indices with no matching
                    // keys add nothing, so an overshoot only costs failed lookups.
                    for (int j = 0; j < pro.Count / 2; j++)
                    {
                        // Index 0 uses the bare property name and later indices append "-j", so
                        // the second processor is read from keys like "Name-1" and
                        // "MaxClockSpeed-1".
                        string _name = "Name" + (j <= 0 ? "" : $"-{j}");
                        string _maxClockSpeed = "MaxClockSpeed" + (j <= 0 ? "" : $"-{j}");
                        string _numberOfCodes = "NumberOfCores" + (j <= 0 ? "" : $"-{j}");
                        string _numberOfLogicalProcessors = "NumberOfLogicalProcessors" + (j <= 0 ? "" : $"-{j}");
                        if (pro.TryGetValue(_name, out var name) && pro.TryGetValue(_maxClockSpeed, out var speed) && pro.TryGetValue(_numberOfCodes, out var codes) && pro.TryGetValue(_numberOfLogicalProcessors, out var logicalProcessors))
                        {
                            sb.Append("名称：").Append(name).Append("，").Append("最大睿频：").Append(speed).Append("，").Append("核心数：").Append(codes).Append("，").Append("逻辑处理器核心数：").Append(logicalProcessors).AppendLine();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            // Drops the last character of the trailing newline; the TrimEnd below then strips
            // whatever '\r' or '\n' is left, so the result never ends with a line break.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString().TrimEnd(new char[] { '\r', '\n' });
        }

        /// <summary>
        /// Reports total installed RAM (sum of every module's capacity) and free RAM. If either
        /// query yields nothing, both totals stay 0 and the text shows "0.00" with the unit for
        /// index 0.
        /// </summary>
        public static string GetRamInfo()
        {
            // 获取内存使用率
            double totalBytesOfMemoryUsed = 0;
            // Despite the name of the first accumulator, it holds the installed capacity in bytes;
            // this one holds free memory in bytes.
            double totalBytesOfMemoryFree = 0;
            try
            {
                wMIData.GetData(WMI_ALIAS.PHYSICAL_MEMORY, "Capacity");
                wMIData.GetData(WMI_ALIAS.OS_MEMORY, "AvailableMBytes");
                // Both aliases must be present and non-empty; otherwise neither total is computed.
                if (wMIData.Properties.TryGetValue(WMI_ALIAS.PHYSICAL_MEMORY, out var capacity) && capacity.Count > 0 && wMIData.Properties.TryGetValue(WMI_ALIAS.OS_MEMORY, out var availableMBytes) && availableMBytes.Count > 0)
                {                                      // 物理内存
                    if (capacity.Count > 0)
                    {
                        //增加物理内存数量
                        foreach (KeyValuePair<string, string> kv in capacity)
                        {
                            // Matches every key containing "Capacity", so per-module keys like
                            // "Capacity-1" are summed too; values that don't parse as long are
                            // ignored.
                            if (kv.Key.IndexOf("Capacity") >= 0 && long.TryParse(kv.Value, out var v))
                            {
                                totalBytesOfMemoryUsed += Math.Round(((((long)v) * 1.0)), 1);
                            }
                        }
                    }
                    // 计算可用物理内存
                    if (availableMBytes.Count > 0)
                    {
                        //增加可用物理内存
                        foreach (KeyValuePair<string, string> kv in availableMBytes)
                        {
                            if (kv.Key.IndexOf("AvailableMBytes") >= 0 && long.TryParse(kv.Value, out var v))
                            {
                                // AvailableMBytes is in megabytes, so it is scaled to bytes: 2048
                                // becomes 2,147,483,648, which FormatBytes renders as "2.00" with
                                // unit index 3.
                                totalBytesOfMemoryFree += Math.Round(((long)v) * 1024 * 1024.0, 1);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            // Uses the extension form of FormatBytes on the double totals.
            string usedSize = totalBytesOfMemoryUsed.FormatBytes("F");
            string freeSize = totalBytesOfMemoryFree.FormatBytes("F");

            return ("已安装可用的内存(RAM)：" + usedSize + ",空闲：" + freeSize).TrimEnd(new char[] { '\r', '\n' });
        }

        /// <summary>
        /// 获取磁盘信息
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, (long TotalSpace, long UseSpace, double Percent)> GetDiskInfo()
        {
            // Maps each drive's root name to (TotalSize, TotalFreeSpace, percent used). An
            // exception on any drive, such as reading sizes from a drive that isn't ready, ends
            // the loop and returns only the drives added before it.
            Dictionary<string, (long, long, double)> ret = new Dictionary<string, (long, long, double)>();
            try
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                if (allDrives != null && allDrives.Length > 0)
                {
                    foreach (DriveInfo kv in allDrives)
                    {
                        if (kv != null)
                        {
                            string driverName = kv.Name;
                            // Used percentage from total minus free: a 500 GB drive with 125 GB
                            // free gives 375 * 100 / 500 = 75.0.
                            double percent = (kv.TotalSize - kv.TotalFreeSpace) * 100.0 / kv.TotalSize;
                            ret.Add(driverName, (kv.TotalSize, kv.TotalFreeSpace, percent));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Same key scheme as GetCpuInfo, with two properties per adapter; an adapter is listed
        /// only when both its name and driver version are present.
        /// </summary>
        public static string GetGPUInfo()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                wMIData.GetData(WMI_ALIAS.GPU, "Name,DriverVersion");
                if (wMIData.Properties.TryGetValue(WMI_ALIAS.GPU, out var pro) && pro.Count > 0)
                {
                    // Two properties per device make Count / 2 equal to the device count when
                    // every device reports both values.
                    for (int j = 0; j < pro.Count / 2; j++)
                    {
                        string _name = "Name" + (j <= 0 ? "" : $"-{j}");
                        string _version = "DriverVersion" + (j <= 0 ? "" : $"-{j}");
                        if (pro.TryGetValue(_name, out var name) && pro.TryGetValue(_version, out var version))
                        {
                            sb.Append("名称：").Append(name).Append("，").Append("驱动版本：").Append(version).AppendLine();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString().TrimEnd(new char[] { '\r', '\n' });
        }

        /// <summary>
        /// Lists each sound device as name plus device ID, read with the same suffixed-key scheme
        /// and trailing-newline trimming as the GPU query.
        /// </summary>
        public static string GetSoundInfo()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                wMIData.GetData(WMI_ALIAS.SOUND_DEVICE, "Name,DeviceID");
                if (wMIData.Properties.TryGetValue(WMI_ALIAS.SOUND_DEVICE, out var pro) && pro.Count > 0)
                {
                    for (int j = 0; j < pro.Count / 2; j++)
                    {
                        string _name = "Name" + (j <= 0 ? "" : $"-{j}");
                        string _version = "DeviceID" + (j <= 0 ? "" : $"-{j}");
                        if (pro.TryGetValue(_name, out var name) && pro.TryGetValue(_version, out var version))
                        {
                            sb.Append("名称：").Append(name).Append("，").Append("设备ID：").Append(version).AppendLine();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString().TrimEnd(new char[] { '\r', '\n' });
        }

        /// <summary>
        /// Lists monitors by name with a scale factor derived from PixelsPerXLogicalInch; a monitor
        /// whose value doesn't parse as int is skipped.
        /// </summary>
        public static string GetMonitorInfo()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                wMIData.GetData(WMI_ALIAS.DESKTOP_MONITOR, "Name,PixelsPerXLogicalInch");
                if (wMIData.Properties.TryGetValue(WMI_ALIAS.DESKTOP_MONITOR, out var pro) && pro.Count > 0)
                {
                    for (int j = 0; j < pro.Count / 2; j++)
                    {
                        string _name = "Name" + (j <= 0 ? "" : $"-{j}");
                        string _pixels = "PixelsPerXLogicalInch" + (j <= 0 ? "" : $"-{j}");
                        if (pro.TryGetValue(_name, out var name) && pro.TryGetValue(_pixels, out var pixels) && int.TryParse(pixels, out int intVal))
                        {
                            // Divides by 96, the Windows baseline DPI, so 144 prints as 1.5 and 96
                            // as 1.
                            sb.Append("名称：").Append(name).Append("，").Append("DPI：").Append((float)intVal / 96).AppendLine();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString().TrimEnd(new char[] { '\r', '\n' });
        }

        /// <summary>
        /// 格式化字节数
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string FormatBytes(this double bytes, string format = "F")
        {
            // i counts how many times the value was divided by 1024 and is cast to Unit to name
            // the suffix.
            int i = 0;
            // Strictly greater than 1024, so exactly 1024 stays at index 0 as "1024.00";
            // 3,221,225,472 is divided three times to 3.00 with index 3.
            while (bytes > 1024)
            {
                bytes = bytes / 1024;
                i++;
            }
            // Default format "F" gives two decimal places under the current culture.
            return bytes.ToString(format) + " " + ((Unit)i);
        }
    }

    /// <summary>
    /// 声卡信息
    /// </summary>
    public class SoundDeviceInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 驱动版本
        /// </summary>
        public string DriverVersion { get; set; }

        /// <summary>
        /// 状态信息
        /// </summary>
        public string Status { get; set; }
    }

    /// <summary>
    /// 显卡信息
    /// </summary>
    public class VideoCardInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 占用率
        /// </summary>
        public double Load { get; set; }

        /// <summary>
        /// 温度
        /// </summary>
        public double Temperature { get; set; }

        /// <summary>
        /// Returns the name, so a list of cards displays by name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
