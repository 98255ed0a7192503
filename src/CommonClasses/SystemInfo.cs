/*
 * Static helpers that read facts about the local machine and session. They use Environment for
 * user and machine names, WMI for the OS caption, graphics, sound and total memory, and the
 * registry key of processor 0 for CPU data. Free memory comes from a performance counter and the
 * IP address from DNS. The methods keep no shared state and dispose what they open. Several return
 * null, 0 or an empty string when data is missing, rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace RG.ControlIO.CommonClasses
{
    internal static class SystemInfo
    {
        public static string UserName()
        {
            return Environment.UserName;
        }

        public static string UserDomain()
        {
            return Environment.UserDomainName;
        }

        public static string OsName()
        {
            object name;
            // First throws if the query returns no operating system object. Only a null Caption
            // falls back to "Unknown".
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            using (var results = searcher.Get())
                name = results
                .OfType<ManagementObject>()
                .Select(x => x.GetPropertyValue("Caption"))
                .First();

            if (name == null)
                return "Unknown";
            return name.ToString();
        }

        public static Version OsVersion()
        {
            // Only the major and minor parts are kept, so 6.1.7601 becomes 6.1.
            return new Version(Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
        }

        public static int OsTime()
        {
            // TickCount is milliseconds since boot, so dividing by 60000 gives whole minutes:
            // 120000 ms gives 2.
            return Environment.TickCount/60000;
        }

        public static string SystemDirectory()
        {
            return Environment.SystemDirectory;
        }

        public static int AvailableRam()
        {
            // Available Bytes is divided by 1048576 and rounded to whole mebibytes, so 2147483648
            // bytes gives 2048.
            using (var availableMemory = new PerformanceCounter("Memory", "Available Bytes"))
            return Convert.ToInt32(Math.Round((availableMemory.NextValue() )/1048576));
        }

        public static List<string> RunningProcesses()
        {
            return Process.GetProcesses().Select(theprocess => theprocess.ProcessName).ToList();
        }

        public static string MachineName()
        {
            return Environment.MachineName;
        }

        public static string GraphicCardName()
        {

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DisplayConfiguration"))
            using (var results = searcher.Get())
            return (from ManagementObject mo in results
                    from property in mo.Properties.Cast<PropertyData>()
                    where property.Name == "Description"
                    select property.Value.ToString()).FirstOrDefault();    
                
        }

        public static string CpuName()
        {
            using (var processorKey =
              Registry.LocalMachine.OpenSubKey(
                "Hardware\\Description\\System\\CentralProcessor\\0",
                RegistryKeyPermissionCheck.ReadSubTree))
            {
                // Returns null when the processor key or its ProcessorNameString value is absent.
                if (processorKey == null)
                    return null;
                if (processorKey.GetValue("ProcessorNameString") == null)
                    return null;
                return processorKey.GetValue("ProcessorNameString").ToString();
            }
        }

        public static int CpuFrequency()
        {
            using (var processorKey =
              Registry.LocalMachine.OpenSubKey(
                "Hardware\\Description\\System\\CentralProcessor\\0",
                RegistryKeyPermissionCheck.ReadSubTree))
            {
                if (processorKey == null)
                    return 0;
                if (processorKey.GetValue("~MHz") == null)
                    return 0;
                // The ~MHz value is unboxed straight to int. A missing key or value gives 0.
                return (int) processorKey.GetValue("~MHz");
            }
        }

        public static int TotalRam()
        {
            // TotalPhysicalMemory in bytes is divided by 1048576 and rounded, so 8589934592 bytes
            // gives 8192. If no instance is returned, FirstOrDefault gives 0.
            using (var win32Instance = new ManagementClass("Win32_ComputerSystem"))
            using (var instances = win32Instance.GetInstances())
            return ( from ManagementObject item in instances
            select Convert.ToInt32(Math.Round(Convert.ToDouble(item.Properties["TotalPhysicalMemory"].Value)/1048576,2))).FirstOrDefault();
        }

        public static string SoundCardName()
        {
            using (var searcher = new ManagementObjectSearcher("Select ProductName from Win32_SoundDevice"))
            using (var results = searcher.Get())
            return (from ManagementObject mo in results
                from property in mo.Properties.Cast<PropertyData>()
                where property.Name == "ProductName"
                select property.Value.ToString()).FirstOrDefault();
        }

        public static string LocalIPAddress()
        {
            var localIp = string.Empty;
            var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in hostEntry.AddressList)
            {
                // IPv6 entries are skipped and the first IPv4 address wins. If the host has no
                // IPv4 address, an empty string is returned.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIp = ip.ToString();
                    break;
                }
            }
            return localIp;
        }
    }

}
