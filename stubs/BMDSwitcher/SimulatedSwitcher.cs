// Stand-in for the switcher device (an ATEM Mini Pro): keeps every value it is set to and gives it
// back; its inputs, mix effect block, Fairlight audio mixer, save/recall and RTMP streaming are
// reached through the SDK's interfaces, and iterators come back as IUnknown pointers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public class SimulatedSwitcher : IBMDSwitcher, IBMDSwitcherFairlightAudioMixer, IBMDSwitcherSaveRecall, IBMDSwitcherStreamRTMP
    {
        private readonly List<IBMDSwitcherCallback> callbacks = new List<IBMDSwitcherCallback>();
        private readonly List<IBMDSwitcherFairlightAudioMixerCallback> audioCallbacks = new List<IBMDSwitcherFairlightAudioMixerCallback>();

        public string ProductName = "ATEM Mini Pro";
        public _BMDSwitcherVideoMode VideoMode = _BMDSwitcherVideoMode.bmdSwitcherVideoMode1080p50;
        public readonly List<SimulatedInput> Inputs = new List<SimulatedInput>();
        public readonly SimulatedMixEffectBlock MixEffectBlock;
        public readonly List<SimulatedAudioInput> AudioInputs = new List<SimulatedAudioInput>();
        public double MasterOutFaderGain;
        public int LevelNotificationsEnabled;
        public int StartupStateSaves;
        public string StreamServiceName = "", StreamUrl = "", StreamKey = "";
        public bool IsStreaming;

        public SimulatedSwitcher()
        {
            Inputs.Add(new SimulatedInput(0, "Black", "Blk"));
            for (int i = 1; i <= 4; i++)
                Inputs.Add(new SimulatedInput(i, "Camera " + i, "Cam" + i));
            Inputs.Add(new SimulatedInput(1000, "Color Bars", "Bars"));
            Inputs.Add(new SimulatedColorInput(2001, "Color 1", "Col1"));
            Inputs.Add(new SimulatedColorInput(2002, "Color 2", "Col2"));
            Inputs.Add(new SimulatedInput(3010, "Media Player 1", "MP1"));
            Inputs.Add(new SimulatedInput(3020, "Media Player 2", "MP2"));
            MixEffectBlock = new SimulatedMixEffectBlock(Inputs);
            // Audio inputs in the switcher's order: HDMI 1 to 4, then the two microphone inputs.
            foreach (long id in new long[] { 1, 2, 3, 4, 1301, 1302 })
                AudioInputs.Add(new SimulatedAudioInput(id));
        }

        public void GetProductName(out string productName)
        {
            productName = ProductName;
        }

        public void GetVideoMode(out _BMDSwitcherVideoMode videoMode)
        {
            videoMode = VideoMode;
        }

        public void SetVideoMode(_BMDSwitcherVideoMode videoMode)
        {
            VideoMode = videoMode;
            foreach (var callback in callbacks.ToList())
                callback.Notify(_BMDSwitcherEventType.bmdSwitcherEventTypeVideoModeChanged, videoMode);
        }

        public void CreateIterator(ref Guid iid, out IntPtr ppv)
        {
            if (iid == typeof(IBMDSwitcherInputIterator).GUID)
                ppv = SimulatedIterator.Over(Inputs);
            else if (iid == typeof(IBMDSwitcherMixEffectBlockIterator).GUID)
                ppv = SimulatedIterator.Over(new[] { MixEffectBlock });
            else if (iid == typeof(IBMDSwitcherFairlightAudioInputIterator).GUID)
                ppv = SimulatedIterator.Over(AudioInputs);
            else
                ppv = SimulatedIterator.NoInterface();
        }

        public void AddCallback(IBMDSwitcherCallback callback)
        {
            callbacks.Add(callback);
        }

        public void RemoveCallback(IBMDSwitcherCallback callback)
        {
            callbacks.Remove(callback);
        }

        public void GetMasterOutFaderGain(out double gain)
        {
            gain = MasterOutFaderGain;
        }

        public void SetMasterOutFaderGain(double gain)
        {
            MasterOutFaderGain = gain;
            foreach (var callback in audioCallbacks.ToList())
                callback.Notify(_BMDSwitcherFairlightAudioMixerEventType.bmdSwitcherFairlightAudioMixerEventTypeMasterOutFaderGainChanged);
        }

        public void SetAllLevelNotificationsEnabled(int enabled)
        {
            LevelNotificationsEnabled = enabled;
        }

        public void AddCallback(IBMDSwitcherFairlightAudioMixerCallback callback)
        {
            audioCallbacks.Add(callback);
        }

        public void RemoveCallback(IBMDSwitcherFairlightAudioMixerCallback callback)
        {
            audioCallbacks.Remove(callback);
        }

        public void Save(_BMDSwitcherSaveRecallType type)
        {
            StartupStateSaves++;
        }

        public void StartStreaming()
        {
            IsStreaming = true;
        }

        public void StopStreaming()
        {
            IsStreaming = false;
        }

        public void SetServiceName(string serviceName)
        {
            StreamServiceName = serviceName;
        }

        public void SetUrl(string url)
        {
            StreamUrl = url;
        }

        public void SetKey(string key)
        {
            StreamKey = key;
        }
    }

    public class SimulatedInput : IBMDSwitcherInput
    {
        private readonly List<IBMDSwitcherInputCallback> callbacks = new List<IBMDSwitcherInputCallback>();

        public readonly long Id;
        public string LongName, ShortName;
        // The picture the input shows, one colour all over (Y, Cb, Cr from 0 to 1): what a key samples.
        public double PictureY = 0.5, PictureCb = 0.5, PictureCr = 0.5;

        public SimulatedInput(long id, string longName, string shortName)
        {
            Id = id;
            LongName = longName;
            ShortName = shortName;
        }

        public void GetShortName(out string name)
        {
            name = ShortName;
        }

        public void GetLongName(out string name)
        {
            name = LongName;
        }

        public void GetInputAvailability(out _BMDSwitcherInputAvailability availability)
        {
            availability = _BMDSwitcherInputAvailability.bmdSwitcherInputAvailabilityMixEffectBlock0 | _BMDSwitcherInputAvailability.bmdSwitcherInputAvailabilityAuxOutputs | _BMDSwitcherInputAvailability.bmdSwitcherInputAvailabilityMultiView;
        }

        public void AddCallback(IBMDSwitcherInputCallback callback)
        {
            callbacks.Add(callback);
        }
    }

    public class SimulatedColorInput : SimulatedInput, IBMDSwitcherInputColor
    {
        public double Luma;

        public SimulatedColorInput(long id, string longName, string shortName) : base(id, longName, shortName)
        {
        }

        public void SetLuma(double luma)
        {
            Luma = luma;
        }
    }

    // One iterator class for every kind: CreateIterator fills it with the items the asked interface lists.
    internal class SimulatedIterator : IBMDSwitcherInputIterator, IBMDSwitcherMixEffectBlockIterator, IBMDSwitcherKeyIterator, IBMDSwitcherFairlightAudioInputIterator, IBMDSwitcherFairlightAudioSourceIterator
    {
        private readonly Queue<object> items;

        private SimulatedIterator(IEnumerable<object> items)
        {
            this.items = new Queue<object>(items);
        }

        public static IntPtr Over(IEnumerable<object> items)
        {
            return Marshal.GetIUnknownForObject(new SimulatedIterator(items));
        }

        public static IntPtr NoInterface()
        {
            throw new COMException("No iterator for this interface", unchecked((int)0x80004002));
        }

        private T Take<T>() where T : class
        {
            return items.Count > 0 ? (T)items.Dequeue() : null;
        }

        void IBMDSwitcherInputIterator.Next(out IBMDSwitcherInput input)
        {
            input = Take<IBMDSwitcherInput>();
        }

        void IBMDSwitcherMixEffectBlockIterator.Next(out IBMDSwitcherMixEffectBlock mixEffectBlock)
        {
            mixEffectBlock = Take<IBMDSwitcherMixEffectBlock>();
        }

        void IBMDSwitcherKeyIterator.Next(out IBMDSwitcherKey key)
        {
            key = Take<IBMDSwitcherKey>();
        }

        void IBMDSwitcherFairlightAudioInputIterator.Next(out IBMDSwitcherFairlightAudioInput audioInput)
        {
            audioInput = Take<IBMDSwitcherFairlightAudioInput>();
        }

        void IBMDSwitcherFairlightAudioSourceIterator.Next(out IBMDSwitcherFairlightAudioSource audioSource)
        {
            audioSource = Take<IBMDSwitcherFairlightAudioSource>();
        }
    }
}
