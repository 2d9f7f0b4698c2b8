// Stand-in for the AudioSwitcher.AudioApi / AudioSwitcher.AudioApi.CoreAudio library and, behind it,
// Windows' playback devices: one process-wide device list that keeps which device is the default.
// Only the members ElvoVex calls; a test says which devices exist by adding to SystemPlaybackDevices.
using System.Collections.Generic;
using System.Linq;
using AudioSwitcher.AudioApi;

namespace AudioSwitcher.AudioApi
{
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }
}

namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioController
    {
        // Windows' playback devices, the same for every controller, as the system's are.
        public static readonly List<CoreAudioDevice> SystemPlaybackDevices = new List<CoreAudioDevice>();

        public CoreAudioDevice DefaultPlaybackDevice
        {
            get { lock (SystemPlaybackDevices) return SystemPlaybackDevices.FirstOrDefault(d => d.IsDefaultDevice); }
        }

        public IEnumerable<CoreAudioDevice> GetPlaybackDevices(DeviceState state)
        {
            lock (SystemPlaybackDevices)
                return SystemPlaybackDevices.Where(d => (d.State & state) != 0).ToList();
        }
    }

    public class CoreAudioDevice
    {
        public CoreAudioDevice(string name, string interfaceName, DeviceState state)
        {
            Name = name;
            InterfaceName = interfaceName;
            State = state;
        }

        public string Name { get; }
        public string InterfaceName { get; }
        public string FullName => Name + " (" + InterfaceName + ")";
        public DeviceState State { get; set; }
        public bool IsDefaultDevice { get; private set; }

        // Windows makes only an active device the default; the previous default stops being it.
        public bool SetAsDefault()
        {
            lock (CoreAudioController.SystemPlaybackDevices)
            {
                if (State != DeviceState.Active || !CoreAudioController.SystemPlaybackDevices.Contains(this))
                    return false;
                foreach (var device in CoreAudioController.SystemPlaybackDevices)
                    device.IsDefaultDevice = device == this;
                return true;
            }
        }
    }
}
