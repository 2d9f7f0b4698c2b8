// Stand-in for the switcher device's Fairlight audio inputs and their sources: keeps every value it
// is set to and gives it back; a dual mono input has two sources, a stereo or mono one has one.
using System;
using System.Collections.Generic;

namespace BMDSwitcherAPI
{
    public class SimulatedAudioInput : IBMDSwitcherFairlightAudioInput
    {
        public readonly long Id;
        public _BMDSwitcherFairlightAudioInputConfiguration Configuration = _BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationStereo;
        public readonly List<SimulatedAudioSource> Sources = new List<SimulatedAudioSource> { new SimulatedAudioSource() };

        public SimulatedAudioInput(long id)
        {
            Id = id;
        }

        public void SetConfiguration(_BMDSwitcherFairlightAudioInputConfiguration configuration)
        {
            Configuration = configuration;
            SimulatedAudioSource first = Sources[0];
            Sources.Clear();
            Sources.Add(first);
            if (configuration == _BMDSwitcherFairlightAudioInputConfiguration.bmdSwitcherFairlightAudioInputConfigurationDualMono)
                Sources.Add(first.Copy());
        }

        public void CreateIterator(ref Guid iid, out IntPtr ppv)
        {
            if (iid == typeof(IBMDSwitcherFairlightAudioSourceIterator).GUID)
                ppv = SimulatedIterator.Over(Sources);
            else
                ppv = SimulatedIterator.NoInterface();
        }
    }

    public class SimulatedAudioSource : IBMDSwitcherFairlightAudioSource
    {
        public double InputGain, FaderGain;
        public _BMDSwitcherFairlightAudioMixOption MixOption = _BMDSwitcherFairlightAudioMixOption.bmdSwitcherFairlightAudioMixOptionOn;
        public ushort DelayFrames;

        public SimulatedAudioSource Copy()
        {
            return (SimulatedAudioSource)MemberwiseClone();
        }

        public void GetInputGain(out double gain)
        {
            gain = InputGain;
        }

        public void SetInputGain(double gain)
        {
            InputGain = gain;
        }

        public void GetFaderGain(out double gain)
        {
            gain = FaderGain;
        }

        public void SetFaderGain(double gain)
        {
            FaderGain = gain;
        }

        public void GetMixOption(out _BMDSwitcherFairlightAudioMixOption mixOption)
        {
            mixOption = MixOption;
        }

        public void SetMixOption(_BMDSwitcherFairlightAudioMixOption mixOption)
        {
            MixOption = mixOption;
        }

        public void SetDelayFrames(ushort delay)
        {
            DelayFrames = delay;
        }
    }
}
