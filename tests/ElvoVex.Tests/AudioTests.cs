using System.Threading.Tasks;
using AudioSwitcher.AudioApi;
using AudioSwitcher.AudioApi.CoreAudio;
using ElvoVex.Audio;
using Xunit;

namespace ElvoVex.Tests
{
    /// <summary>AUDIO SET_AUDIO_OUTPUT and FIX_AUDIO_OUTPUT, as DispatchMessage calls them, on the AudioSwitcher stand-in's devices.</summary>
    public class AudioTests
    {
        private readonly CoreAudioDevice speakers = new CoreAudioDevice("Speakers", "Realtek(R) Audio", DeviceState.Active);
        private readonly CoreAudioDevice disabled = new CoreAudioDevice("Headphones", "USB Audio", DeviceState.Disabled);
        private readonly CoreAudioDevice switcher = new CoreAudioDevice("Speakers", "Blackmagic Design", DeviceState.Active);

        public AudioTests()
        {
            CoreAudioController.SystemPlaybackDevices.Clear();
            CoreAudioController.SystemPlaybackDevices.AddRange(new[] { switcher, disabled, speakers });
        }

        private static string DefaultName()
        {
            return new CoreAudioController().DefaultPlaybackDevice?.FullName;
        }

        [Fact]
        public void SetAudioOutput_MakesTheNamedActiveDeviceDefault()
        {
            switcher.SetAsDefault();

            string result = ServicesAudioHelper.SetDefaultAudioPlaybackDevice("Speakers (Realtek(R) Audio)");
            Assert.Equal("Speakers (Realtek(R) Audio)", DefaultName());
            Assert.Contains("Speakers (Realtek(R) Audio)", result);

            // An unknown name, and the name of a device that is not active, leave the default.
            foreach (string name in new[] { "Nope (Nowhere)", "Headphones (USB Audio)" })
            {
                result = ServicesAudioHelper.SetDefaultAudioPlaybackDevice(name);
                Assert.Equal("Speakers (Realtek(R) Audio)", DefaultName());
                Assert.StartsWith("No active playback device named " + name, result);
            }
        }

        [Fact]
        public async Task FixAudioOutput_MovesTheDefaultOffTheSwitcherOnly()
        {
            switcher.SetAsDefault();

            string result = await ServicesAudioHelper.FixAudioOutputIssue();
            Assert.Equal("Speakers (Realtek(R) Audio)", DefaultName());
            Assert.Contains("Speakers (Realtek(R) Audio)", result);

            // The default is already another device: nothing changes.
            CoreAudioController.SystemPlaybackDevices.Add(new CoreAudioDevice("Line Out", "Dock", DeviceState.Active));
            CoreAudioController.SystemPlaybackDevices[3].SetAsDefault();
            result = await ServicesAudioHelper.FixAudioOutputIssue();
            Assert.Equal("Line Out (Dock)", DefaultName());
            Assert.StartsWith("Default playback device unchanged", result);
        }
    }
}
