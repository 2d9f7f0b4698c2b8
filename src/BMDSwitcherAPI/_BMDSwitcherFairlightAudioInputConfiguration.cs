using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    [TypeIdentifier("8a92b919-156c-4d61-94ef-03f9be4004b0", "BMDSwitcherAPI._BMDSwitcherFairlightAudioInputConfiguration")]
    public enum _BMDSwitcherFairlightAudioInputConfiguration
    {
        bmdSwitcherFairlightAudioInputConfigurationMono = 1,
        bmdSwitcherFairlightAudioInputConfigurationStereo = 2,
        bmdSwitcherFairlightAudioInputConfigurationDualMono = 4,
    }
}
