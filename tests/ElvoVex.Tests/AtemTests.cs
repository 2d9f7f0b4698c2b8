using System.Linq;
using System.Threading.Tasks;
using BMDSwitcherAPI;
using Windows.Foundation.Collections;
using Xunit;

namespace ElvoVex.Tests
{
    /// <summary>ATEM jobs, as DispatchMessage calls them, on the simulated switcher of the BMDSwitcher stand-in.</summary>
    public class AtemTests
    {
        private AtemManager atem;
        private SimulatedSwitcher device;

        private async Task Connect()
        {
            atem = new AtemManager();
            Assert.Equal("atem mini pro", await atem.initAsync("127.0.0.1", false, false));
            device = (SimulatedSwitcher)atem.GetSwitcher();
        }

        private string Run(string cmd, params string[] keysAndValues)
        {
            var message = new ValueSet { ["SERVICE"] = "ATEM", ["CMD"] = cmd };
            for (int i = 0; i < keysAndValues.Length; i += 2)
                message[keysAndValues[i]] = keysAndValues[i + 1];
            return atem.ExecuteAppServicesMessage(message);
        }

        private SimulatedKey Key => device.MixEffectBlock.Key;

        [Fact]
        public async Task Init_IsConnected_RefreshSignal_Disconnect()
        {
            await Connect();
            Assert.Equal("atem mini pro", atem.getSwitcherName());
            Assert.Equal("true", Run("IS_CONNECTED"));

            // INIT leaves the switcher in chroma key mode: laptop in the background, camera keyed over it.
            Assert.Equal(4, device.MixEffectBlock.ProgramInput);
            Assert.Equal(2, Key.InputFill);
            Assert.Equal(_BMDSwitcherKeyType.bmdSwitcherKeyTypeChroma, Key.Type);
            Assert.Equal(1, Key.OnAir);
            Assert.Equal(100.0, ((SimulatedColorInput)device.Inputs.Single(i => i.LongName == "Color 1")).Luma);
            Assert.Equal(6, device.AudioInputs[4].Sources[0].DelayFrames);

            Run("REFRESH_SIGNAL", "VALUE", "30");
            Assert.Equal(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p30, device.VideoMode);
            Run("REFRESH_SIGNAL", "VALUE", "60");
            Assert.Equal(_BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p60, device.VideoMode);

            Run("DISCONNECT");
            Assert.Equal("false", Run("IS_CONNECTED"));
            Assert.Equal(1, device.StartupStateSaves);
        }

        [Fact]
        public async Task Init_WhereNoSwitcherAnswers_ReturnsTheReasonAndStaysDisconnected()
        {
            atem = new AtemManager();
            Assert.Equal("bmdSwitcherConnectToFailureNoResponse", await atem.initAsync("192.0.2.10", false, false));
            Assert.False(atem.isConnected());
            Assert.Equal("false", Run("IS_CONNECTED"));
        }

        [Fact]
        public async Task Modes_Fade_Keying_Sources_Laptop_CameraScene()
        {
            await Connect();
            var meb = device.MixEffectBlock;

            Assert.StartsWith("SAVED:False", Run("CHANGE_MODE", "VALUE", "camera"));
            Assert.Equal(2, meb.ProgramInput);
            Assert.Equal(4, meb.PreviewInput);
            Assert.Equal(0, Key.OnAir);

            Assert.Equal("FADE_OK", Run("FADE"));
            Assert.Equal(4, meb.ProgramInput);
            Assert.Equal(2, meb.PreviewInput);

            Run("CHANGE_MODE", "VALUE", "richmedia");
            Assert.Equal(4, meb.ProgramInput);
            Assert.Equal(_BMDSwitcherKeyType.bmdSwitcherKeyTypeDVE, Key.Type);
            Assert.Equal(1, Key.OnAir);
            Assert.Equal(0.33, Key.SizeX);
            Assert.Equal(-10.68, Key.PositionX);

            Run("KEYING_OFF");
            Assert.Equal(0, Key.OnAir);
            Run("KEYING_ON");
            Assert.Equal(1, Key.OnAir);

            Run("SET_BACKGROUND_SOURCE", "VALUE", "camera");
            Assert.Equal(2, meb.ProgramInput);
            Run("SET_FOREGROUND_SOURCE", "VALUE", "color");
            Assert.Equal(2001, Key.InputFill);

            // The laptop moves to input 1: the current mode is applied again with it.
            try
            {
                Run("SET_LAPTOP_ON_INPUT_1");
                Assert.Equal(1, meb.ProgramInput);
                Assert.Equal(2, Key.InputFill);
            }
            finally
            {
                Run("SET_LAPTOP_ON_INPUT_4");
            }
            Assert.Equal(4, meb.ProgramInput);

            Run("SET_CAMERA_SCENE", "OVERLAY_SHAPE", "landscape", "OVERLAY_POSITION_X", "960", "OVERLAY_POSITION_Y", "540",
                "OVERLAY_SIZE_WIDTH", "960", "OVERLAY_SIZE_HEIGHT", "540", "LEFT_CROP", "10", "RIGHT_CROP", "90", "TOP_CROP", "0", "BOTTOM_CROP", "100");
            Assert.Equal(_BMDSwitcherKeyType.bmdSwitcherKeyTypeDVE, Key.Type);
            Assert.Equal(0.5, Key.SizeX, 4);
            Assert.Equal(8.0, Key.PositionX, 4);
            Assert.Equal(-4.5, Key.PositionY, 4);
            Assert.Equal(1, Key.Fly);
            Assert.Equal(1, Key.Masked);
            Assert.Equal(-12.8, Key.MaskLeft, 4);
            Assert.Equal(12.8, Key.MaskRight, 4);
        }

        [Fact]
        public async Task Overlay_PositionSizeShapeAndCrop()
        {
            await Connect();

            Assert.Equal("", Run("SET_OVERLAY_POSITION", "X", "1920", "Y", "0"));
            Assert.Equal(16.0, Key.PositionX, 4);
            Assert.Equal(9.0, Key.PositionY, 4);
            Assert.Equal(1, Key.Fly);

            Assert.Equal("", Run("SET_OVERLAY_POSITION_AND_SIZE", "X", "960", "Y", "540", "WIDTH", "960", "HEIGHT", "540"));
            Assert.Equal(0.5, Key.SizeY, 4);
            Assert.Equal(8.0, Key.PositionX, 4);
            Assert.Equal(-4.5, Key.PositionY, 4);

            Run("SET_OVERLAY_FULLSCREEN");
            Assert.Equal(0, Key.Fly);

            Run("SET_OVERLAY_SIZE_PERCENT", "VALUE", "40");
            Assert.Equal(1, Key.Fly);
            Assert.Equal("40", Run("GET_OVERLAY_SIZE_PERCENT"));
            Run("SET_SPEAKER_SIZE_PERCENT", "VALUE", "100");
            Assert.Equal(0, Key.Fly);
            Assert.Equal("100", Run("GET_OVERLAY_SIZE_PERCENT"));

            Run("SET_OVERLAY_SHAPE", "VALUE", "circle");
            Assert.Equal(_BMDSwitcherKeyType.bmdSwitcherKeyTypePattern, Key.Type);
            Assert.Equal(_BMDSwitcherPatternStyle.bmdSwitcherPatternStyleCircleIris, Key.Pattern);
            Assert.Equal(0.3, Key.PatternSize);

            Run("SET_CROP", "LEFT", "25", "RIGHT", "75", "TOP", "10", "BOTTOM", "90");
            Assert.Equal(1, Key.Masked);
            Assert.Equal(-8.0, Key.MaskLeft, 4);
            Assert.Equal(8.0, Key.MaskRight, 4);
            Assert.Equal(7.2, Key.MaskTop, 4);
            Assert.Equal(-7.2, Key.MaskBottom, 4);

            // A crop out of 0-100 is refused.
            Run("SET_CROP", "LEFT", "120", "RIGHT", "75", "TOP", "10", "BOTTOM", "90");
            Assert.Equal(-8.0, Key.MaskLeft, 4);

            Run("CLEAR_CROP");
            Assert.Equal(0, Key.Masked);
            Assert.Equal(-16.0, Key.MaskLeft);
        }

        [Fact]
        public async Task ChromaKey_Levels_AutoConfig_BlackAndWhite()
        {
            await Connect();

            Run("SET_CHROMAKEY_FOREGROUND", "VALUE", "57");
            Run("SET_CHROMAKEY_BACKGROUND", "VALUE", "40");
            Run("SET_CHROMAKEY_EDGE", "VALUE", "70");
            Assert.Equal(0.57, Key.ForegroundLevel);
            Assert.Equal("57", Run("GET_CHROMAKEY_FOREGROUND", "VALUE", "foreground"));
            Assert.Equal("40", Run("GET_CHROMAKEY_BACKGROUND", "VALUE", "background"));
            Assert.Equal("70", Run("GET_CHROMAKEY_EDGE", "VALUE", "edge"));

            // The camera (the key's fill) shows a green backdrop; auto config samples it.
            var camera = device.Inputs.Single(i => i.Id == 2);
            camera.PictureY = 0.5468;
            camera.PictureCb = 0.2501;
            camera.PictureCr = 0.1847;
            Run("START_CHROMAKEY_AUTO_CONFIG");
            Assert.Equal(1, Key.SamplingModeEnabled);
            Assert.Equal(0, Key.OnAir);
            Assert.Equal("26;219;25", Run("STOP_CHROMAKEY_AUTO_CONFIG"));
            Assert.Equal(0, Key.SamplingModeEnabled);
            Assert.Equal(1, Key.OnAir);
            Assert.Equal("57,40,70,26,219,25", Run("GET_CHROMAKEY_PARAMETERS"));

            // An over-bright green lies outside RGB: each channel is clamped, not wrapped.
            camera.PictureY = 151 / 255.0;
            camera.PictureCb = 43 / 255.0;
            camera.PictureCr = 21 / 255.0;
            Run("START_CHROMAKEY_AUTO_CONFIG");
            Assert.Equal("0;255;0", Run("STOP_CHROMAKEY_AUTO_CONFIG"));
            Assert.Equal("57,40,70,0,255,0", Run("GET_CHROMAKEY_PARAMETERS"));

            Run("SET_CAMERA_BACKANDWHITE_ON");
            Assert.Equal(0.0, Key.Saturation);
            Run("SET_CAMERA_BACKANDWHITE_OFF");
            Assert.Equal(1.0, Key.Saturation);
        }

        [Fact]
        public async Task Audio_OnOff_Gains_SplitMerge()
        {
            await Connect();
            var mic1 = device.AudioInputs[4];

            Run("SET_AUDIO_SOURCE_OFF", "VALUE", "5");
            Assert.Equal("off", Run("IS_AUDIO_SOURCE_ON", "VALUE", "5"));
            Assert.Equal("on", Run("IS_AUDIO_SOURCE_ON", "VALUE", "6"));
            Run("SET_AUDIO_SOURCE_ON", "VALUE", "5");
            Assert.Equal("on", Run("IS_AUDIO_SOURCE_ON", "VALUE", "5"));

            Run("SET_AUDIO_INPUT_GAIN", "VALUE", "5", "GAIN", "50");
            Assert.Equal(-12.635, mic1.Sources[0].InputGain, 3);
            Assert.Equal("50", Run("GET_AUDIO_INPUT_GAIN", "VALUE", "5"));
            Run("SET_AUDIO_FADER_GAIN", "VALUE", "6", "GAIN", "70");
            Assert.Equal("70", Run("GET_AUDIO_FADER_GAIN", "VALUE", "6"));
            Run("SET_MASTER_OUT_FADER_GAIN", "VALUE", "60");
            Assert.Equal(-7.734, device.MasterOutFaderGain, 3);
            Assert.Equal("60", Run("GET_MASTER_OUT_FADER_GAIN"));

            Run("SPLIT_AUDIO_INPUTS");
            Assert.Equal(_BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationDualMono, device.AudioInputs[5].Configuration);
            Run("SET_AUDIO_SOURCE_OFF", "VALUE", "5");
            Assert.All(mic1.Sources, s => Assert.Equal(_BMDSwitcherFairlightAudioMixOption.bmdSwitcherFairlightAudioMixOptionOff, s.MixOption));
            Assert.Equal(2, mic1.Sources.Count);
            Run("MERGE_AUDIO_INPUTS");
            Assert.Equal(_BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationStereo, mic1.Configuration);
            Assert.Single(mic1.Sources);
        }

        [Fact]
        public async Task LiveStreaming_StartAndStop()
        {
            await Connect();

            // Without a key nothing starts.
            Run("START_LIVE_STREAMING", "STREAMING_URL", "rtmp://127.0.0.1/live", "STREAMING_KEY", "");
            Assert.False(device.IsStreaming);

            Run("START_LIVE_STREAMING", "STREAMING_URL", "rtmp://127.0.0.1/live", "STREAMING_KEY", "k3y");
            Assert.True(device.IsStreaming);
            Assert.Equal("rtmp://127.0.0.1/live", device.StreamUrl);
            Assert.Equal("k3y", device.StreamKey);
            Assert.Equal("VELMEVEXLIVE", device.StreamServiceName);

            Run("STOP_LIVE_STREAMING");
            Assert.False(device.IsStreaming);
        }
    }
}
