using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace ElvoVex.Display
{
    // Display checks after the switcher connects: the switcher's video output (EDID id "BMD...", Blackmagic Design)
    // goes secondary, right of the primary display, and the touch screen (listed in display-info.json) right of it.
    public static class DisplayHelper
    {
        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int DM_POSITION = 0x00000020;
        private const int DM_PELSWIDTH = 0x00080000;
        private const int DM_PELSHEIGHT = 0x00100000;
        private const uint CDS_UPDATEREGISTRY = 0x00000001;
        private const uint CDS_SET_PRIMARY = 0x00000010;
        private const uint CDS_NORESET = 0x10000000;
        private const int DISP_CHANGE_SUCCESSFUL = 0;
        private const uint QDC_ALL_PATHS = 0x00000001;
        private const uint QDC_DATABASE_CURRENT = 0x00000004;
        private const uint DISPLAYCONFIG_TOPOLOGY_EXTEND = 0x00000004;
        private const uint SDC_TOPOLOGY_EXTEND = 0x00000004;
        private const uint SDC_APPLY = 0x00000080;

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, uint dwflags, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int ChangeDisplaySettingsEx(string lpszDeviceName, IntPtr lpDevMode, IntPtr hwnd, uint dwflags, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray, ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, out uint currentTopologyId);

        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray, ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport("user32.dll")]
        private static extern int SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeInfoArrayElements, IntPtr modeInfoArray, uint flags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        // Source info, target info and flags of one path, laid out flat (72 bytes).
        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_INFO
        {
            public uint sourceAdapterLow;
            public int sourceAdapterHigh;
            public uint sourceId;
            public uint sourceModeInfoIdx;
            public uint sourceStatusFlags;
            public uint targetAdapterLow;
            public int targetAdapterHigh;
            public uint targetId;
            public uint targetModeInfoIdx;
            public uint outputTechnology;
            public uint rotation;
            public uint scaling;
            public uint refreshRateNumerator;
            public uint refreshRateDenominator;
            public uint scanLineOrdering;
            public int targetAvailable;
            public uint targetStatusFlags;
            public uint flags;
        }

        // Only passed through to QueryDisplayConfig.
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        private struct DISPLAYCONFIG_MODE_INFO
        {
            public uint infoType;
        }

        private static bool IsBmd(DisplayDeviceInfo device)
        {
            return device.EdidId != null && device.EdidId.StartsWith("BMD", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTouch(DisplayDeviceInfo device, List<MonitorInfo> touchMonitors)
        {
            return device.EdidId != null && touchMonitors.Any(m => m.DeviceId != null && m.DeviceId.IndexOf(device.EdidId, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static DEVMODE GetCurrentMode(string deviceName)
        {
            DEVMODE dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref dm);
            return dm;
        }

        // Stages a new position (not applied until ApplyStagedChanges).
        private static bool StagePosition(string deviceName, int x, int y, uint extraFlags = 0)
        {
            DEVMODE dm = GetCurrentMode(deviceName);
            dm.dmPositionX = x;
            dm.dmPositionY = y;
            dm.dmFields = DM_POSITION;
            return ChangeDisplaySettingsEx(deviceName, ref dm, IntPtr.Zero, CDS_UPDATEREGISTRY | CDS_NORESET | extraFlags, IntPtr.Zero) == DISP_CHANGE_SUCCESSFUL;
        }

        private static bool ApplyStagedChanges()
        {
            return ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero) == DISP_CHANGE_SUCCESSFUL;
        }

        private static DISPLAYCONFIG_PATH_INFO[] QueryPaths(uint flags, out uint topologyId)
        {
            topologyId = 0;
            if (GetDisplayConfigBufferSizes(flags, out uint numPaths, out uint numModes) != 0)
                return new DISPLAYCONFIG_PATH_INFO[0];

            var paths = new DISPLAYCONFIG_PATH_INFO[numPaths];
            var modes = new DISPLAYCONFIG_MODE_INFO[numModes];
            // The topology id is filled only for QDC_DATABASE_CURRENT; other flags must pass NULL.
            int result = flags == QDC_DATABASE_CURRENT ? QueryDisplayConfig(flags, ref numPaths, paths, ref numModes, modes, out topologyId) : QueryDisplayConfig(flags, ref numPaths, paths, ref numModes, modes, IntPtr.Zero);
            if (result != 0)
                return new DISPLAYCONFIG_PATH_INFO[0];
            return paths.Take((int)numPaths).ToArray();
        }

        public static Task<bool> IsOnlyAtemConnected()
        {
            return Task.Run(() =>
            {
                var devices = DisplayUtils.GetDisplayDevicesWithEdid();
                return devices.Count > 0 && devices.All(IsBmd);
            });
        }

        // The other display becomes primary at (0,0); every display is shifted by the same offset.
        public static Task<bool> ForceBmdSecondaryAndOtherPrimaryAsync()
        {
            return Task.Run(() =>
            {
                var devices = DisplayUtils.GetDisplayDevicesWithEdid();
                var touchMonitors = DisplayUtils.LoadMonitorInfo();
                var bmd = devices.FirstOrDefault(IsBmd);
                var other = devices.Where(d => !IsBmd(d)).OrderBy(d => IsTouch(d, touchMonitors)).FirstOrDefault();
                if (bmd == null || !bmd.IsPrimary || other == null || other.IsPrimary)
                    return false;

                DEVMODE newPrimary = GetCurrentMode(other.DeviceName);
                foreach (var name in devices.Select(d => d.DeviceName).Distinct())
                {
                    DEVMODE dm = GetCurrentMode(name);
                    StagePosition(name, dm.dmPositionX - newPrimary.dmPositionX, dm.dmPositionY - newPrimary.dmPositionY, name == other.DeviceName ? CDS_SET_PRIMARY : 0);
                }
                return ApplyStagedChanges();
            });
        }

        // Switcher display right of the primary one, touch screen right of the switcher display (or of the primary one).
        public static Task<bool> RepositionBmdAndTouchIfNeededAsync()
        {
            return Task.Run(() =>
            {
                var devices = DisplayUtils.GetDisplayDevicesWithEdid();
                var touchMonitors = DisplayUtils.LoadMonitorInfo();
                var primary = devices.FirstOrDefault(d => d.IsPrimary);
                if (primary == null)
                    return false;

                int x = GetCurrentMode(primary.DeviceName).dmPelsWidth;
                bool moved = false;
                foreach (var device in new[] { devices.FirstOrDefault(d => !d.IsPrimary && IsBmd(d)), devices.FirstOrDefault(d => !d.IsPrimary && !IsBmd(d) && IsTouch(d, touchMonitors)) })
                {
                    if (device == null)
                        continue;
                    DEVMODE dm = GetCurrentMode(device.DeviceName);
                    if (dm.dmPositionX != x || dm.dmPositionY != 0)
                        moved |= StagePosition(device.DeviceName, x, 0);
                    x += dm.dmPelsWidth;
                }
                return moved && ApplyStagedChanges();
            });
        }

        // Not extended: more than one display is connected but Windows shows them cloned or only one of them.
        public static Task<bool> NeedsDisplayCorrection()
        {
            return Task.Run(() =>
            {
                int connected = QueryPaths(QDC_ALL_PATHS, out _).Where(p => p.targetAvailable != 0).Select(p => p.targetAdapterLow + ":" + p.targetAdapterHigh + ":" + p.targetId).Distinct().Count();
                QueryPaths(QDC_DATABASE_CURRENT, out uint topologyId);
                return connected > 1 && topologyId != DISPLAYCONFIG_TOPOLOGY_EXTEND;
            });
        }

        public static Task SwitchToExtendedMode()
        {
            return Task.Run(() => SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, SDC_APPLY | SDC_TOPOLOGY_EXTEND));
        }

        public static bool Force1080pOnAllDisplays()
        {
            bool changed = false;
            foreach (var name in DisplayUtils.GetDisplayDevicesWithEdid().Select(d => d.DeviceName).Distinct())
            {
                DEVMODE dm = GetCurrentMode(name);
                if (dm.dmPelsWidth <= 1920 && dm.dmPelsHeight <= 1080)
                    continue;
                dm.dmPelsWidth = 1920;
                dm.dmPelsHeight = 1080;
                dm.dmFields = DM_PELSWIDTH | DM_PELSHEIGHT;
                changed |= ChangeDisplaySettingsEx(name, ref dm, IntPtr.Zero, CDS_UPDATEREGISTRY, IntPtr.Zero) == DISP_CHANGE_SUCCESSFUL;
            }
            return changed;
        }
    }
}
