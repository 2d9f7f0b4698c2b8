using AudioSwitcher.AudioApi;
using AudioSwitcher.AudioApi.CoreAudio;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ElvoVex.Audio
{
    public static class ServicesAudioHelper
    {
        // The switcher's own USB audio device (Blackmagic Design ATEM), which Windows may pick as its default output.
        private static readonly string[] switcherAudioDeviceNames = { "Blackmagic", "ATEM" };

        private static bool IsSwitcherAudioDevice(CoreAudioDevice device)
        {
            return switcherAudioDeviceNames.Any(n => device.FullName.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        // Makes the active playback device of that name (full name, or name alone) Windows' default.
        public static string SetDefaultAudioPlaybackDevice(string deviceName)
        {
            try
            {
                var controller = new CoreAudioController();
                var device = controller.GetPlaybackDevices(DeviceState.Active).FirstOrDefault(d => d.FullName == deviceName || d.Name == deviceName);
                if (device == null)
                    return "No active playback device named " + deviceName;

                if (!device.SetAsDefault())
                    return "[ERROR] Could not set " + device.FullName + " as default playback device";

                _ = ServicesLogHelper.LogAsync("Default playback device set to " + device.FullName);
                return "Default playback device: " + device.FullName;
            }
            catch (Exception ex)
            {
                _ = ServicesLogHelper.LogAsync("SetDefaultAudioPlaybackDevice error : " + ex.Message);
                return "[ERROR] " + ex.Message;
            }
        }

        // When the switcher's USB audio has become the default playback device, gives the default back to another active one.
        public static async Task<string> FixAudioOutputIssue()
        {
            try
            {
                var controller = new CoreAudioController();
                var current = controller.DefaultPlaybackDevice;
                if (current == null || !IsSwitcherAudioDevice(current))
                    return "Default playback device unchanged: " + current?.FullName;

                var other = controller.GetPlaybackDevices(DeviceState.Active).FirstOrDefault(d => !IsSwitcherAudioDevice(d));
                if (other == null)
                    return "No active playback device other than " + current.FullName;

                if (!other.SetAsDefault())
                    return "[ERROR] Could not set " + other.FullName + " as default playback device";

                await ServicesLogHelper.Log("Default playback device moved from " + current.FullName + " to " + other.FullName);
                return "Default playback device: " + other.FullName;
            }
            catch (Exception ex)
            {
                await ServicesLogHelper.Log("FixAudioOutputIssue error : " + ex.Message);
                return "[ERROR] " + ex.Message;
            }
        }
    }
}
