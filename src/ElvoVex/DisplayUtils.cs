/*
 * Lists the active monitors by joining two Windows sources: WMI WmiMonitorID records, which give
 * each monitor's model name, and user32 EnumDisplayDevices, which gives adapters and the monitors
 * attached to them. Both sides are keyed by the second backslash-separated segment of a device
 * path, upper-cased. When a monitor has no WMI match, the driver's device string is used as its
 * name. LoadMonitorInfo separately reads a saved JSON list of monitors from the app's local
 * folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace ElvoVex
{
    public class DisplayDeviceInfo
    {
        public string DeviceName { get; set; }
        public string DeviceID { get; set; }
        public string EdidId { get; set; }
        public string FriendlyName { get; set; }
        public bool IsPrimary { get; set; }
    }
    public class MonitorInfo
    {
        public string DeviceId { get; set; }
        public string FriendlyName { get; set; }
    }
    public static class DisplayUtils
    {
        private const int DISPLAY_DEVICE_ACTIVE = 0x00000001;
        private const int DISPLAY_DEVICE_PRIMARY_DEVICE = 0x00000004;

        /// <summary>
        /// ANSI marshalling matches the Ansi layout of DISPLAY_DEVICE below, so the fixed string
        /// sizes line up with the native buffers.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
        }

        public static List<DisplayDeviceInfo> GetDisplayDevicesWithEdid()
        {
            var edidMap = new Dictionary<string, string>();

            using (var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM WmiMonitorID"))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    string instanceName = mo["InstanceName"] as string;
                    // UserFriendlyName is an array of character codes padded with zeros. Each code
                    // becomes a char and trailing NULs are trimmed. A missing array gives an empty
                    // name.
                    string model = string.Join("", ((ushort[])mo["UserFriendlyName"] ?? new ushort[0]).Select(c => (char)c)).Trim('\0');

                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        // Extract EDID portion after backslash, e.g. GSM5BC1_0123456_01_...
                        var parts = instanceName.Split('\\');
                        // An instance name with no backslash is used whole as the key. If two
                        // records share a key, the later one overwrites the earlier.
                        var edid = parts.Length > 1 ? parts[1] : instanceName;
                        edidMap[edid.ToUpperInvariant()] = model;
                    }
                }
            }

            // Step 2: enumerate active display devices
            var results = new List<DisplayDeviceInfo>();
            // Only adapter indexes 0 to 9 are tried, with monitor indexes 0 to 9 under each. A
            // failed call only skips that index, so later indexes are still tried.
            for (uint iDevNum = 0; iDevNum < 10; iDevNum++)
            {
                DISPLAY_DEVICE dd = new DISPLAY_DEVICE();
                // The native call reads cb to learn the struct size, so it is set before every
                // call.
                dd.cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE));

                // A null device name enumerates adapters. Passing an adapter's name at the inner
                // call instead enumerates the monitors attached to that adapter.
                if (EnumDisplayDevices(null, iDevNum, ref dd, 0) && (dd.StateFlags & DISPLAY_DEVICE_ACTIVE) != 0)
                {
                    // For each active device, check its monitor
                    for (uint iMonitor = 0; iMonitor < 10; iMonitor++)
                    {
                        DISPLAY_DEVICE dm = new DISPLAY_DEVICE();
                        dm.cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE));

                        if (EnumDisplayDevices(dd.DeviceName, iMonitor, ref dm, 0) &&
                            !string.IsNullOrWhiteSpace(dm.DeviceID))
                        {
                            // Extract the EDID id from the monitor's device path
                            string deviceIdKey = dm.DeviceID?.Split('\\').Length >= 2 ? dm.DeviceID.Split('\\')[1] : null;

                            // IsPrimary comes from the adapter's flags, so every monitor listed
                            // under the primary adapter is marked primary.
                            results.Add(new DisplayDeviceInfo
                            {
                                DeviceName = dd.DeviceName,
                                DeviceID = dm.DeviceID,
                                EdidId = deviceIdKey,
                                FriendlyName = deviceIdKey != null && edidMap.TryGetValue(deviceIdKey.ToUpperInvariant(), out string model) ? model : dm.DeviceString,
                                IsPrimary = (dd.StateFlags & DISPLAY_DEVICE_PRIMARY_DEVICE) != 0
                            });
                        }
                    }
                }
            }

            return results;
        }
        public static List<MonitorInfo> LoadMonitorInfo()
        {
            try
            {
                // Any failure, including a missing local app folder or malformed JSON, falls
                // through to the catch and returns an empty list.
                string path = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "display-info.json");
                if (!File.Exists(path))
                {
                    return new List<MonitorInfo>();
                }

                var json = File.ReadAllText(path);
                // A file whose content is just the JSON literal null deserializes to null, and
                // that null is returned as is.
                return JsonConvert.DeserializeObject<List<MonitorInfo>>(json);
            }
            catch
            {
                return new List<MonitorInfo>();
            }
        }
    }
}
